using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns every sound it starts, keyed by sound id; one Sound object per id, reused by later Play
/// calls until it is closed.
/// </summary>
public class SoundController : MonoBehaviour
{
    // dictionary containing all sounds
    private Dictionary<int, Sound> Sounds;

    // list containing sounds to be destroyed
    private List<int> killlist;

    // list containing sounds paused
    private List<int> pausedlist;

    // list containing sounds paused one by one
    private List<int> pausedonelist;

    // used when loading sounds from file
    public String formatstring;

    // priority of the sound in the game
    public int priority;

    // volume
    public float Volume;

    void Awake()
    {
        Sounds = new Dictionary<int, Sound>();
        killlist = new List<int>();
        pausedlist = new List<int>();
        pausedonelist = new List<int>();
    }

    // Plays a sound
    // snd  -   sound id
    // loop -   plays in loop or not
    // volume - volume
    // destroy - destroy when sound has finished playing
    public void Play(int snd, bool loop, float volume, bool destroy = true)
    {
        // An existing id is restarted in place rather than duplicated, so a second Play of the
        // same id cuts off the first.
        if (Sounds.ContainsKey(snd))
        {
            if (Sounds[snd].audio.isPlaying) Sounds[snd].audio.Stop();
            Sounds[snd].destroyonfinish = destroy;
            Sounds[snd].audio.volume = volume;
            Sounds[snd].audio.priority = priority;
            Sounds[snd].audio.loop = loop;
            Sounds[snd].audio.Play();
        }
        else
        {
            // On first use the clip is loaded by name from Resources; formatstring must contain a
            // {0} slot for the id, or every id maps to the same name.
            Sound newsound = new GameObject().AddComponent<Sound>();
            if (newsound != null)
            {
                newsound.gameObject.AddComponent<AudioSource>();
                string sndname = String.Format(formatstring, snd);
                newsound.name = sndname;
                newsound.audio.clip = Resources.Load<AudioClip>(sndname);
                newsound.audio.priority = priority;
                newsound.audio.volume = volume;
                newsound.audio.loop = loop;
                newsound.destroyonfinish = destroy;
                Sounds.Add(snd, newsound);
                // Stop before Play makes sure the new source starts from the beginning.
                newsound.audio.Stop();
                newsound.audio.Play();
            }
        }
    }

    // A sound paused here is kept on pausedonelist, so Update does not close it as finished.
    public void Pause(int snd, bool pause)
    {
        if (Sounds.ContainsKey(snd))
            if (pause)
            {
                Sounds[snd].audio.Pause();
                pausedonelist.Add(snd);
            }
            else
            {
                Sounds[snd].audio.Play();
                pausedonelist.Remove(snd);
            }
    }

    public void Stop(int snd)
    {
        if (Sounds.ContainsKey(snd)) Sounds[snd].audio.Stop();
    }

    public void SetVolume(int snd, float volume)
    {
        if (Sounds.ContainsKey(snd)) Sounds[snd].audio.volume = volume;
    }

    public void SetVolumeAll(float volume)
    {
        foreach (var s in Sounds)
        {
            s.Value.audio.volume = volume;
        }
    }

    /// <summary>
    /// Returns -1 for an unknown id so callers can tell it apart from a valid volume of 0.
    /// </summary>
    public float GetVolume(int snd)
    {
        if (Sounds.ContainsKey(snd))
            return Sounds[snd].audio.volume;
        else
            return -1.0f;
    }

    public void Close(int snd)
    {
        if (Sounds.ContainsKey(snd))
        {
            Sounds[snd].audio.Stop();
            GameObject go = Sounds[snd].gameObject;                       
            Sounds.Remove(snd);
            pausedlist.Remove(snd);
            pausedonelist.Remove(snd);
            Destroy(go);
        }
    }

    /// <summary>
    /// Keys are copied to killlist first because Close removes entries, and removing from a
    /// dictionary while enumerating it throws.
    /// </summary>
    public void CloseAll()
    {
        foreach (var s in Sounds)
        {
            killlist.Add(s.Key);
        }
        
        foreach (var s in killlist)
        {
            Close(s);
        }

        killlist.Clear();
    }

    public bool isPlaying(int snd)
    {
        if (Sounds.ContainsKey(snd))
            return Sounds[snd].audio.isPlaying;
        else
            return false;
    }

    public void Fade(int snd, float start, float end, float dur, bool stop)
    {
        if (Sounds.ContainsKey(snd))
        {
            Sounds[snd].Fade(start, end, dur, stop);
        }
    }

    public void FadeIn(int snd, float dur)
    {
        if (Sounds.ContainsKey(snd))
        {
            // Fades toward the controller-wide Volume field, not the volume passed to Play.
            Sounds[snd].Fade(Sounds[snd].audio.volume, Volume, dur, false);
        }
    }

    public void FadeOut(int snd, float dur, bool stop = true)
    {
        if (Sounds.ContainsKey(snd))
        {
            Sounds[snd].Fade(Sounds[snd].audio.volume, 0f, dur, stop);
        }
    }

    /// <summary>
    /// Only sounds playing at pause time are recorded, so resuming does not start sounds that were
    /// already stopped. Close takes an id off pausedlist, so a sound closed between pause and
    /// resume is not looked up on resume.
    /// </summary>
    public void PauseAll(bool pause)
    {
        if (pause)
        {
            foreach (var s in Sounds)
            {
                if (s.Value.audio.isPlaying)
                {
                    s.Value.audio.Pause();
                    pausedlist.Add(s.Key);
                }
            }
        }
        else
        {
            foreach (var s in pausedlist)
            {
                Sounds[s].audio.Play();
            }
            pausedlist.Clear();
        }
    }

    /// <summary>
    /// Skipped while the game is paused, and sounds paused one by one are passed over, because
    /// paused sources report not playing and would otherwise be freed as finished.
    /// </summary>
    void Update()
    {
        if (GameController.gamepaused)
            return;

        foreach (var s in Sounds)
        {
            // Collected first and closed afterwards, for the same enumeration reason as CloseAll.
            if (s.Value.destroyonfinish && !s.Value.audio.isPlaying && !pausedonelist.Contains(s.Key)) killlist.Add(s.Key);
        }

        foreach (var s in killlist)
        {
            Close(s);
        }

        killlist.Clear();
    } 
}
