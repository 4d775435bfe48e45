/*
 * Holds the content of one board cell: a flower code plus spawner, feeder direction, jelly, bug,
 * greenhouse and cobweb state, with a copy constructor that duplicates every field.
 */
using UnityEngine;

public class Field {
	public int I;
	public int J;
	
	// Content:
	
	// ... Flowers and specials
	public int Flower;
	
	// ... Spawner
	public bool Spawner;
	
	// ... Feeder direction
	public int FeederDir;
    public int SpawnerDist;
    public int Jelly;

	public int Bug;
	public bool Greenhouse;

	public bool Cobweb;
	
	
	/// <summary>
	/// A new cell holds FLW_RANDOM, no feeder (-1) and no other content.
	/// </summary>
	public Field() {
		I = 0;
		J = 0;
		// The copy constructor also copies SpawnerDist, which the other constructors leave at 0.
		Flower = (int)ENUM.FLOWERTYPE.FLW_RANDOM;
		Spawner = false;
		FeederDir = -1;
        this.Jelly = 0;
        Bug = 0;
		Greenhouse = false;
		Cobweb = false;
	}
	
	public Field(Field f) {
		I = f.I;
		J = f.J;
		Flower = f.Flower;
		Spawner = f.Spawner;
		FeederDir = f.FeederDir;
        SpawnerDist = f.SpawnerDist;
        this.Jelly = f.Jelly;
        Bug = f.Bug;
		Greenhouse = f.Greenhouse;
		Cobweb = f.Cobweb;
	}
	
	public Field(int i, int j, int flw) {
		I = i;
		J = j;
		Flower = flw;
		Spawner = false;
		FeederDir = -1;
        this.Jelly = 0;
		Bug = 0;
		Greenhouse = false;
		Cobweb = false;
	}
}
