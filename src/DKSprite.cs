using UnityEngine;
using System.Collections.Generic;

public class DKSprite : MonoBehaviour {

	public float m_Width;					// Width
	public float m_Height;					// Height
	public Vector3 m_MasterScale;
	public Vector3 m_Scale;					// Scale
	public Color m_Color;					// Sprite RGBA Color. Use Alpha(a) to control the opacity.
	public float m_Rotation;				// Sprite Rotation Angle
	public bool m_Animating = false;		// True if animated is Playing Now
	public bool m_Moving = false;  			// True if sprite is moving
	public bool m_Fading = false;			// True if sprite is fading
	public bool m_Scaling = false;			// True if sprite is scaling
	public bool m_Rotating = false;			// True if sprite is rotating
	public SpriteRenderer m_SR;				// Sprite Renderer
	public Album m_Album = null;			// Sprite Album
	public string m_SpriteName;				// Sprite Name
	public string m_TexName;      			// Sprite Texture Atlas Name
	public Vector2 m_Pivot;					// Pivot for easy positioning of the sprite to be used in SetPos

//	MSDSR Animate
	string m_AnimBaseName; 					// base name ex ) 'motion_walk_0000.png'(X) -> 'motion_walk_', '.png' is excluded
	int m_AnimNumDigits;					// number of digits to the suffix
	int m_AnimStart;						// start frame number
	int m_AnimEnd;							// end frame number
	int m_AnimTotalFrames;					// total number of frames
	float m_AnimDuration;					// anim duration
	float m_AnimCurTime;					// current time for animate
	int m_AnimCurFrame;						// current frame number
	int m_AnimDeltaFrame;					// +1 or -1
	ENUM.SAEB m_AnimSAEB;					// animation end behavior

//	MSDSR Move
	Vector3 m_MoveStart;					// move start point
	Vector3 m_MoveEnd;						// move end point
	float m_MoveDuration;					// move duration
	float m_MoveDX;							// move velocity at X axis
	float m_MoveDY;							// move velocity at Y axis
	float m_MoveCurTime;					// current time
	bool m_movinglist;
	int m_movelistcurind;
	ENUM.SAEB m_MoveSAEB;					// move end behavior
	List<MSWP> m_MoveList = new List<MSWP>();

//	MSDSR Scale
	Vector3 m_ScaleStart;					// scale start value
	Vector3 m_ScaleEnd;						// scale end value
	Vector3 m_ScaleDS;						// scale velocity
	float m_ScaleDuration;					// scale duration
	float m_ScaleCurTime;					// current time
	bool m_scalinglist;
	int m_scalelistcurind;
	ENUM.SAEB m_ScaleSAEB;					// scale end behavior
	List<MSWP> m_ScaleList = new List<MSWP>();

//	MSDSR Fade
	float m_FadeStart;						// fade start value
	float m_FadeEnd;						// fade end value
	float m_FadeDuration;					// fade duration
	float m_FadeDA;							// fade velocity for alpha
	float m_FadeCurTime;					// current time
	float m_FadeCurAlpha;					// current alpha
	ENUM.SAEB m_FadeSAEB;					// fade end behavior

//	MSDSR Rotate
	float m_RotStart;						// rotation start value
	float m_RotEnd;							// rotation end value
	float m_RotDuration;					// rotation duration
	float m_RotDR;							// rotation velocity
	float m_RotCurTime;						// current time
	ENUM.SAEB m_RotSAEB;					// rotation end behavior

	public struct MSWP {
		public Vector3 value;
		public float dur;
		public MSWP (Vector3 v, float d) { value = v; dur = d; }
	};

	public Vector3 MoveStart { get { return m_MoveStart; } }
	public Vector3 MoveEnd { get { return m_MoveEnd; } }
	public float MoveCurTime { get { return m_MoveCurTime; } }
	public float MoveDuration { get { return m_MoveDuration; } }
	public float MoveDX { get { return m_MoveDX; } }
	public float MoveDY { get { return m_MoveDY; } }

	public Vector3 ScaleStart { get { return m_ScaleStart; } }
	public Vector3 ScaleEnd { get { return m_ScaleEnd; } }

	public float ScaleCurTime { get { return m_ScaleCurTime; } set { m_ScaleCurTime = value; } }
	public float ScaleDuration { get { return m_ScaleDuration; } }
	public Vector3 ScaleDS { get { return m_ScaleDS; } }

	// Sprite on/off
	public void Enable() {
		renderer.enabled = true;
	}

	// Sprite on/off
	public void Disable() {
		renderer.enabled = false;
	}

	// Toggles sprite on off
	public void Toggle() {
		renderer.enabled = !renderer.enabled;
	}

	// Ask if the sprite is enabled or disabled
	public bool isEnabled() {
		return renderer.enabled;
	}

	// Sets Sprite Position in 3 dimensions.
	// sprites scope is calculated from the pivot of the object, not the center of the received sprite. If you set the pivot of the object to 0.5 equals the center of the sprite.
	public void SetPos(float x, float y, float z = 0) {
		SetPosVec(new Vector3(x, y, z));
	}

	// Sets the sprite position in Vector3.
	// sprites scope is calculated from the pivot of the object, not the center of the received sprite. If you set the pivot of the object to 0.5 equals the center of the sprite.
	public void SetPosVec(Vector3 pos) {
		transform.localPosition = pos;
	}

	// Scale up or down percision
	public void UpdateScale() {
		Vector3 s;
		// The shown scale is the per-axis product of the effect scale and the master scale, so the
		// master scale applies on top of any scale animation.
		s.x = m_Scale.x*m_MasterScale.x;
		s.y = m_Scale.y*m_MasterScale.y;
		s.z = m_Scale.z*m_MasterScale.z;
		transform.localScale = s;
	}

	public void SetMasterScale(Vector3 scale) {
		m_MasterScale = scale;
		UpdateScale();
	}

	public void SetScale(Vector3 scale) {
		m_Scale = scale;
		UpdateScale();
	}

	// Sets the sprite Material
	public void SetMaterial(Material mat) {
		m_SR.sharedMaterial = mat;
	}

	// Sets the sprite color to input value
	public void SetColor(Color color){
		m_Color = color;
		m_SR.color = color;
	}

	// Sets the sprite Alpha. 1.0 is opaque, 0.0 is transparent
	public void SetAlpha(float alpha){
		m_Color.a = alpha;
		SetColor(m_Color);
	}

	// Resets Alpha to 1.0
	public void ResetAlpha() {
		m_Color.a = 1.0f;
		SetColor(m_Color);
	}

	// Gets current alpha value
	public float GetAlpha() {
		return m_Color.a;
	}

	// Sets Sprite Rotation Angle
	public void SetRotation(float rotation) {
		m_Rotation = rotation;
		transform.localEulerAngles = new Vector3(0,0,rotation);
	}
	
	// Sets sprite name
	public bool SetSprite(string sname) {
		// A rejected name leaves the sprite and its count as they were. The old sprite's count is
		// lowered only for an atlas sprite; one made from a texture has no name and no count.
		if(!SM.Sprites.ContainsKey(sname) && !SM.SpriteDefs.ContainsKey(sname)) {
			Debug.Log("DKSprite.SetSprite called with false parameter "+sname);
			return false;
		}
		if(!string.IsNullOrEmpty(m_SpriteName)) SM.SprRefCnt[m_SpriteName]--;
		m_SpriteName = sname;
		if(!SM.Sprites.ContainsKey(sname)) {
			// A sprite not yet loaded is loaded from its atlas definition; only an already loaded
			// sprite gets its count raised here.
			SM.LoadSpriteFromAtlas(this, SM.SpriteDefs[sname]);
		}
		else {
			SM.SprRefCnt[m_SpriteName]++;
		}
		m_SR.sprite = SM.Sprites[sname];
		m_Width = SM.SpriteDefs[sname].rcFrame.width;
		m_Height = SM.SpriteDefs[sname].rcFrame.height;
		return true;
	}
	
	// Initializes animation sprites from start.
	// Recommended to be used when composing sprites only once
	public void Animate(string basename, int numdigits, int startframe, int endframe, float duration, ENUM.SAEB saeb) {
		AnimInit(basename, numdigits, startframe, endframe, duration, saeb);
		AnimPlay();
	}

	public void AnimInit(string basename, int numdigits, int startframe, int endframe, float duration, ENUM.SAEB saeb) {
		m_AnimBaseName = basename;
		m_AnimNumDigits = numdigits;
		m_AnimStart = startframe;
		m_AnimEnd = endframe;
		m_AnimDuration = duration;
		m_AnimSAEB = saeb;
		// A reversed range plays backwards; the frame count includes both ends, so frames 3 to 7
		// or 7 to 3 give 5 frames.
		if(endframe >= startframe) {
			m_AnimDeltaFrame=1;
			m_AnimTotalFrames = m_AnimEnd - m_AnimStart+1;
		} else {
			m_AnimDeltaFrame=-1;
			m_AnimTotalFrames = m_AnimStart - m_AnimEnd+1;
		}
		AnimSetFrame(m_AnimStart);
	}

	public void AnimPlay() {
		m_AnimCurFrame = m_AnimStart;
		m_AnimCurTime = 0.0f;
		m_Animating = true;
	}

	public void AnimSetFrame(int frame) {
		m_AnimCurFrame = frame;
		// Builds a format such as "{0}{1:d4}", so frame 7 with 4 digits and base "walk_" names the
		// sprite "walk_0007".
		string f = "{0}{1:d"+m_AnimNumDigits+"}";
		SetSprite(string.Format(f,m_AnimBaseName,frame));
	}

	// Stops Animation.
	public void StopAnim() {
		if(m_Animating) {
			m_Animating = false;
			AnimSetFrame(m_AnimStart);
		}
	}

	// Sprite move. Usually used after initialization. Calling Move again in m_Moving = true state will start the new move at the new position.
	public void Move(Vector3 start, Vector3 end, float duration, ENUM.SAEB saeb = ENUM.SAEB.SAEB_STOP) {
		m_MoveStart = start;
		m_MoveEnd = end;
		m_MoveDuration = duration;
		m_MoveSAEB = saeb;
		// Velocity is distance per second; a zero duration gives infinite or NaN speed, so
		// durations must be positive. Only x and y move.
		m_MoveDX = ((end.x-start.x)/duration);
		m_MoveDY = ((end.y-start.y)/duration);
		m_MoveCurTime = 0.0f;
		m_Moving = true;

		SetPosVec(start);
		// Move clears any waypoint list, so a plain move and a list move never run together.
		MoveListClear();
	}

	public void MoveListClear() {
		m_MoveList.Clear();
		m_movinglist = false;
	}
	
	public void MoveListSet(List<MSWP> list) {
		m_MoveList.Clear();
		if(list.Count>0) {
			for(int i=0;i<list.Count;i++) {
				m_MoveList.Add(list[i]);
			}
		}
	}
	
	// Add the move path. Used to set the path for various routes.
	// Do not use this function with Move function, since it automatically sets the starting point of the position and the beginning of the move. Use MoveListAdd after setting the starting point with SetPos.
	public void MoveListAdd(Vector3 pos, float dur) {
		m_MoveList.Add(new MSWP(pos, dur));
	}

	// Starts the movement of the path path set in MoveListAdd.
	public void MoveListExecute(ENUM.SAEB saeb = ENUM.SAEB.SAEB_STOP) {
		m_movinglist = true;
		m_movelistcurind = 0;
		
		m_MoveStart = transform.localPosition;
		// The list must hold at least one waypoint, or indexing it throws.
		m_MoveEnd = m_MoveList[m_movelistcurind].value;
		m_MoveDuration = m_MoveList[m_movelistcurind].dur;
		m_MoveSAEB = saeb;
		m_MoveDX = ((m_MoveEnd.x-m_MoveStart.x)/m_MoveDuration);
		m_MoveDY = ((m_MoveEnd.y-m_MoveStart.y)/m_MoveDuration);
		m_MoveCurTime = 0.0f;
		m_Moving = true;
		
		SetPosVec(m_MoveStart);
	}

	// Stops the sprite movement.
	public void StopMove() {
		if(m_Moving) {
			m_Moving = false;
			// Stopping a move returns the sprite to the start point instead of leaving it where it
			// is.
			SetPosVec(m_MoveStart);
		}
	}

	// Sprite scale change. Used with the rest of the initialization process.
	public void Scale(Vector3 start, Vector3 end, float duration, ENUM.SAEB saeb) {
		m_scalinglist = false;
		m_ScaleStart = start;
		m_ScaleEnd = end;
		m_ScaleDuration = duration;
		m_ScaleSAEB = saeb;
		m_ScaleDS.x = ((end.x-start.x)/duration);
		m_ScaleDS.y = ((end.y-start.y)/duration);
		m_ScaleCurTime = 0.0f;
		m_Scaling = true;
		
		SetScale(start);
	}

	public void ScaleListClear() {
		m_ScaleList.Clear();
		m_scalinglist = false;
	}

	public void ScaleListSet(List<MSWP> list) {
		m_ScaleList.Clear();
		if(list.Count>0) {
			for(int i=0;i<list.Count;i++) {
				m_ScaleList.Add(list[i]);
			}
		}
	}
	
	// Set the scale change path. Used to set the path for various scale paths.
	// Do not use this function with Scale function, Scale functions configured to automatically set the starting position and movement from the beginning. Use ScaleListAdd after setting the starting point with SetScale.
	public void ScaleListAdd(Vector3 scale, float dur) {
		m_ScaleList.Add(new MSWP(scale, dur));
	}

	// Runs the scale change of the path set in ScaleListAdd.
	public void ScaleListExecute(ENUM.SAEB saeb = ENUM.SAEB.SAEB_STOP) {
		m_scalinglist = true;
		m_scalelistcurind = 0;
		
		m_ScaleStart = m_Scale;
		m_ScaleEnd = m_ScaleList[m_scalelistcurind].value;
		m_ScaleDuration = m_ScaleList[m_scalelistcurind].dur;
		m_ScaleSAEB = saeb;
		m_ScaleDS.x = ((m_ScaleEnd.x-m_ScaleStart.x)/m_ScaleDuration);
		m_ScaleDS.y = ((m_ScaleEnd.y-m_ScaleStart.y)/m_ScaleDuration);
		m_ScaleCurTime = 0.0f;
		m_Scaling = true;
	}

	// Stop the execution of scale change
	public void StopScale() {
		if(m_Scaling) {
			m_Scaling = false;
			SetScale(m_ScaleStart);
		}
	}

	// Specifies the start, end, duration and SAEB for the alpha value and changes from the start alpha value to the end alpha value. It starts with this function when fading Sprit
	public void Fade(float start, float end, float duration, ENUM.SAEB saeb = ENUM.SAEB.SAEB_STOP) {
		m_FadeStart = start;
		m_FadeEnd = end;
		m_FadeDuration = duration;
		m_FadeSAEB = saeb;
		m_FadeDA = ((end-start)/duration);
		m_FadeCurTime = 0.0f;
		m_FadeCurAlpha = start;
		m_Fading = true;
		
		SetAlpha(start);
	}

	// Stops the fade operation and changes the alpha value to 1.0f
	public void StopFade() {
		// Unlike the other stop methods, this runs even when no fade is active and always forces
		// alpha back to 1.
		m_Fading = false;
		ResetAlpha();
	}

	// Sprite rotate start.
	public void Rotate(float start, float end, float duration, ENUM.SAEB saeb) {
		m_RotStart = start;
		m_RotEnd = end;
		m_RotDuration = duration;
		m_RotSAEB = saeb;
		m_RotDR = ((end-start)/duration);
		m_RotCurTime = 0.0f;
		m_Rotating = true;
		
		SetRotation(start);
	}

	// Stop rotation.
	public void StopRotation() {
		if(m_Rotating) {
			m_Rotating = false;
			SetRotation(0.0f);
		}
	}

	// Run the operation on every frame of the received deltaTime is called.
	// Or when animating, move, move list, fading, scale, scale list, rotate, repeat the sprite changes that are happening and stop.
	private void Update() {
		float dt = GameController.Instance.dt;
		bool isFinished;
		
		if(m_Animating) {
			isFinished = false;
			m_AnimCurTime+=dt;
			
			if(m_AnimCurTime >= m_AnimDuration) {
				isFinished = true;
				if(m_AnimSAEB == ENUM.SAEB.SAEB_LOOP) {
					AnimSetFrame(m_AnimStart);
					// Looping subtracts the duration instead of zeroing the timer, so time
					// overshooting the end of one pass carries into the next.
					m_AnimCurTime-=m_AnimDuration;
					isFinished = false;
				} else if(m_AnimSAEB == ENUM.SAEB.SAEB_PINGPONG) {
					//swap
					int tmp = m_AnimStart;
					// Ping-pong swaps start and end and flips the step so the next pass plays the
					// same frames in reverse; the timer restarts at zero rather than carrying over
					// the overshoot.
					m_AnimStart = m_AnimEnd;
					m_AnimEnd = tmp;
					m_AnimDeltaFrame = -m_AnimDeltaFrame;
					AnimSetFrame(m_AnimStart);
					m_AnimCurTime = 0.0f;
					isFinished = false;
				} else if(m_AnimSAEB == ENUM.SAEB.SAEB_PINGPONG1) {
					//swap
					int tmp = m_AnimStart;
					m_AnimStart = m_AnimEnd;
					m_AnimEnd = tmp;
					m_AnimDeltaFrame = -m_AnimDeltaFrame;
					// PINGPONG1 plays one return pass only: the behaviour becomes STOP, so the
					// next time the duration elapses the animation ends on the frame it reached.
					m_AnimSAEB = ENUM.SAEB.SAEB_STOP;
					AnimSetFrame(m_AnimStart);
					m_AnimCurTime = 0.0f;
					isFinished = false;
				}
				if(isFinished) {
					switch(m_AnimSAEB) {
					case ENUM.SAEB.SAEB_RESET:
						AnimSetFrame(m_AnimStart);
						break;
					case ENUM.SAEB.SAEB_DISABLE:
						Disable();
						break;
					case ENUM.SAEB.SAEB_DESTROY:
						SM.DestroySprite(this);
						// Returns at once after destroying, so no later effect in this Update
						// touches the destroyed sprite.
						return;
					}
					m_Animating = false;
				}
			} else {
				// The frame index is the elapsed fraction of the duration times the frame count,
				// stepped from the start frame. Example: 10 frames over 1.0s at 0.35s gives
				// floor(3.5)=3, so frame start+3 (or start-3 when playing backwards); the clamp
				// below keeps a fraction that rounds to the total from going one past the end
				// frame.
				int frame = m_AnimStart + m_AnimDeltaFrame*Mathf.FloorToInt(m_AnimCurTime/m_AnimDuration*m_AnimTotalFrames);
				if(m_AnimDeltaFrame>=0) {
					if(frame>m_AnimEnd) {
						frame = m_AnimEnd;
					}
				} else {
					if(frame <m_AnimEnd) {
						frame = m_AnimEnd;
					}
				}
				if(frame!= m_AnimCurFrame) {
					m_AnimCurFrame = frame;
					AnimSetFrame(m_AnimCurFrame);
				}
			}
		}
		
		if(m_Moving) {
			isFinished = false;
			m_MoveCurTime+=dt;
			if(m_MoveCurTime >= m_MoveDuration) {
				isFinished = true;
				// The end point is set before any end behaviour, so each waypoint is reached
				// exactly before the next leg starts from the current position.
				SetPosVec(m_MoveEnd);
				if(m_movinglist) {
					m_movelistcurind++;
					// Past the last waypoint, LOOP restarts at waypoint 0 from wherever the sprite
					// now is; any other behaviour ends the list, and PINGPONG is not handled for
					// lists.
					if(m_movelistcurind==m_MoveList.Count) {
						if(m_MoveSAEB == ENUM.SAEB.SAEB_LOOP) {
							m_movelistcurind = 0;
							m_MoveStart = transform.localPosition;
							m_MoveEnd = m_MoveList[m_movelistcurind].value;
							m_MoveDuration = m_MoveList[m_movelistcurind].dur;
							m_MoveDX = ((m_MoveEnd.x-m_MoveStart.x)/m_MoveDuration);
							m_MoveDY = ((m_MoveEnd.y-m_MoveStart.y)/m_MoveDuration);
							m_MoveCurTime = 0.0f;
							SetPosVec(m_MoveStart);
							isFinished = false;
						}
						
						if(isFinished) {
							switch(m_MoveSAEB) {
							case ENUM.SAEB.SAEB_RESET:
								// RESET on a list returns to the first waypoint, not to the
								// position the list started from.
								SetPosVec(m_MoveList[0].value);
								break;
							case ENUM.SAEB.SAEB_DISABLE:
								Disable();
								break;
							case ENUM.SAEB.SAEB_DESTROY:
								SM.DestroySprite(this);
								return;
							}
							m_Moving = false;
							m_MoveList.Clear();
						}
					} else {
						// The next leg starts from the current position, with velocity recomputed
						// for that leg's own duration.
						m_MoveStart = transform.localPosition;
						m_MoveEnd = m_MoveList[m_movelistcurind].value;
						m_MoveDuration = m_MoveList[m_movelistcurind].dur;
						m_MoveDX = ((m_MoveEnd.x-m_MoveStart.x)/m_MoveDuration);
						m_MoveDY = ((m_MoveEnd.y-m_MoveStart.y)/m_MoveDuration);
						m_MoveCurTime = 0.0f;
					}
				} else {
					if(m_MoveSAEB == ENUM.SAEB.SAEB_PINGPONG) {
						//Swap
						Vector3 tmp = m_MoveEnd;
						m_MoveEnd = m_MoveStart;
						m_MoveStart = tmp;
						m_MoveCurTime = 0.0f;
						m_MoveDX = -m_MoveDX;
						m_MoveDY = -m_MoveDY;
						isFinished = false;
					} else if(m_MoveSAEB == ENUM.SAEB.SAEB_PINGPONG1) {
						//Swap
						Vector3 tmp = m_MoveEnd;
						m_MoveEnd = m_MoveStart;
						m_MoveStart = tmp;
						m_MoveCurTime = 0.0f;
						m_MoveDX = -m_MoveDX;
						m_MoveDY = -m_MoveDY;
						m_MoveSAEB = ENUM.SAEB.SAEB_STOP;
						isFinished = false;
					} else if(m_MoveSAEB == ENUM.SAEB.SAEB_LOOP) {
						SetPosVec(m_MoveStart);
						m_MoveCurTime = 0.0f;
						isFinished = false;
					}
					
					if(isFinished) {
						switch(m_MoveSAEB) {
						case ENUM.SAEB.SAEB_RESET:
							SetPosVec(m_MoveStart);
							break;
						case ENUM.SAEB.SAEB_DISABLE:
							Disable();
							break;
						case ENUM.SAEB.SAEB_DESTROY:
							SM.DestroySprite(this);
							return;
						}
						m_Moving = false;
					}
				}
			} else {
				// Position advances by velocity times dt each frame instead of being interpolated
				// from the start, so the sprite can stop short of or pass the end point; it is
				// snapped to m_MoveEnd once the duration elapses.
				SetPosVec(transform.localPosition+new Vector3(m_MoveDX*dt, m_MoveDY*dt));
			}
		}
		
		if(m_Scaling) {
			isFinished = false;
			m_ScaleCurTime+=dt;
			if(m_ScaleCurTime >= m_ScaleDuration) {
				isFinished = true;
				SetScale(m_ScaleEnd);
				
				if(m_scalinglist) {
					m_scalelistcurind++;
					if(m_scalelistcurind == m_ScaleList.Count) {
						if(m_ScaleSAEB == ENUM.SAEB.SAEB_LOOP) {
							m_scalelistcurind = 0;
							// Each list leg starts from the present m_Scale, which was just set to
							// the previous waypoint.
							m_ScaleStart = m_Scale;
							m_ScaleEnd = m_ScaleList[m_scalelistcurind].value;
							m_ScaleDuration = m_ScaleList[m_scalelistcurind].dur;
							m_ScaleDS.x = ((m_ScaleEnd.x-m_ScaleStart.x)/m_ScaleDuration);
							m_ScaleDS.y = ((m_ScaleEnd.y-m_ScaleStart.y)/m_ScaleDuration);
							m_ScaleCurTime = 0.0f;
							isFinished = false;
						}
						
						if(isFinished) {
							switch(m_ScaleSAEB) {
							case ENUM.SAEB.SAEB_RESET:
								SetScale(m_ScaleList[0].value);
								break;
							case ENUM.SAEB.SAEB_DISABLE:
								Disable();
								break;
							case ENUM.SAEB.SAEB_DESTROY:
								SM.DestroySprite(this);
								return;
							}
							m_Scaling = false;
							m_ScaleList.Clear();
						}
					} else {
						m_ScaleStart = m_Scale;
						m_ScaleEnd = m_ScaleList[m_scalelistcurind].value;
						m_ScaleDuration = m_ScaleList[m_scalelistcurind].dur;
						m_ScaleDS.x = ((m_ScaleEnd.x-m_ScaleStart.x)/m_ScaleDuration);
						m_ScaleDS.y = ((m_ScaleEnd.y-m_ScaleStart.y)/m_ScaleDuration);
						m_ScaleCurTime = 0.0f;
					}
				} else {
					if(m_ScaleSAEB == ENUM.SAEB.SAEB_LOOP) {
						SetScale(m_ScaleStart);
						m_ScaleCurTime = 0.0f;
						isFinished = false;
					} else if(m_ScaleSAEB == ENUM.SAEB.SAEB_PINGPONG) {
						Vector3 tmp = m_ScaleStart;
						m_ScaleStart = m_ScaleEnd;
						m_ScaleEnd = tmp;
						m_ScaleDS = -m_ScaleDS;
						m_ScaleCurTime = 0.0f;
						isFinished = false;
					} else if(m_ScaleSAEB == ENUM.SAEB.SAEB_PINGPONG1) {
						Vector3 tmp = m_ScaleStart;
						m_ScaleStart = m_ScaleEnd;
						m_ScaleEnd = tmp;
						m_ScaleDS = -m_ScaleDS;
						m_ScaleCurTime = 0.0f;
						m_ScaleSAEB = ENUM.SAEB.SAEB_STOP;
						isFinished = false;
					}
					if(isFinished) {
						switch(m_ScaleSAEB) {
						case ENUM.SAEB.SAEB_RESET:
							SetScale(m_ScaleStart);
							break;
						case ENUM.SAEB.SAEB_DISABLE:
							Disable();
							break;
						case ENUM.SAEB.SAEB_DESTROY:
							SM.DestroySprite(this);
							return;
						}
						m_Scaling = false;
					}
				}
			} else {
				// Scale grows by velocity times dt and is snapped to m_ScaleEnd when the duration
				// elapses; only x and y of m_ScaleDS are ever set by the methods shown.
				m_Scale += m_ScaleDS*dt;
				SetScale(m_Scale);
			}
		}
		
		if(m_Fading) {
			isFinished = false;
			m_FadeCurTime+=dt;
			if(m_FadeCurTime >= m_FadeDuration) {
				isFinished = true;
				// The end alpha is applied before any end behaviour, so each pass finishes at its
				// exact target.
				SetAlpha(m_FadeEnd);
				if(m_FadeSAEB == ENUM.SAEB.SAEB_LOOP) {
					m_FadeCurAlpha = m_FadeStart;
					m_FadeCurTime = 0.0f;
					isFinished = false;
				} else if(m_FadeSAEB == ENUM.SAEB.SAEB_PINGPONG) {
					float tmp = m_FadeStart;
					m_FadeStart = m_FadeEnd;
					m_FadeEnd = tmp;
					m_FadeCurAlpha = m_FadeStart;
					// The velocity is recomputed from the swapped values instead of being negated;
					// the result is the same for a fixed duration.
					m_FadeDA = ((m_FadeEnd-m_FadeStart)/m_FadeDuration);
					m_FadeCurTime = 0.0f;
					isFinished = false;
				} else if(m_FadeSAEB == ENUM.SAEB.SAEB_PINGPONG1) {
					float tmp = m_FadeStart;
					m_FadeStart = m_FadeEnd;
					m_FadeEnd = tmp;
					m_FadeCurAlpha = m_FadeStart;
					m_FadeCurTime = 0.0f;
					// This fade PINGPONG1 ends by disabling the sprite after the return pass;
					// PINGPONG1STAY below ends with STOP and leaves it visible.
					m_FadeSAEB = ENUM.SAEB.SAEB_DISABLE;
					if(m_FadeStart == m_FadeEnd) {
						m_FadeDA = 0.0f;
					} else {
						m_FadeDA = ((m_FadeEnd-m_FadeStart)/m_FadeDuration);
					}
					isFinished = false;
				} else if(m_FadeSAEB == ENUM.SAEB.SAEB_PINGPONG1STAY) {
					float tmp = m_FadeStart;
					m_FadeStart = m_FadeEnd;
					m_FadeEnd = tmp;
					m_FadeCurAlpha = m_FadeStart;
					m_FadeCurTime = 0.0f;
					m_FadeSAEB = ENUM.SAEB.SAEB_STOP;
					if(m_FadeStart == m_FadeEnd) {
						m_FadeDA = 0.0f;
					} else {
						m_FadeDA = ((m_FadeEnd-m_FadeStart)/m_FadeDuration);
					}
					isFinished = false;
				}
				if(isFinished) {
					switch(m_FadeSAEB) {
					case ENUM.SAEB.SAEB_RESET:
						// RESET for fade always restores full opacity, not the start alpha.
						SetAlpha(1.0f);
						break;
					case ENUM.SAEB.SAEB_DISABLE:
						Disable();
						break;
					case ENUM.SAEB.SAEB_DESTROY:
						SM.DestroySprite(this);
						return;
					}
					m_Fading = false;
				}
			} else {
				m_FadeCurAlpha += m_FadeDA*dt;
				SetAlpha(m_FadeCurAlpha);
			}
		}
		
		if(m_Rotating) {
			// INF rotates forever at m_RotDR degrees per second and ignores the duration and end
			// value.
			if(m_RotSAEB == ENUM.SAEB.SAEB_INF) {
				m_Rotation += m_RotDR*dt;
				SetRotation(m_Rotation);
				isFinished = false;
			} else {
				isFinished = false;
				m_RotCurTime+=dt;
				if(m_RotCurTime >= m_RotDuration) {
					isFinished = true;
					SetRotation(m_RotEnd);
					if(m_RotSAEB == ENUM.SAEB.SAEB_PINGPONG1) {
						// Only PINGPONG1 is handled for rotation; the return pass heads back to
						// the start angle and then stops.
						m_RotEnd = m_RotStart;
						m_RotCurTime = 0.0f;
						m_RotSAEB = ENUM.SAEB.SAEB_STOP;
						m_RotDR = -m_RotDR;
						isFinished = false;
					}
					if(isFinished) {
						switch(m_RotSAEB) {
						case ENUM.SAEB.SAEB_RESET:
							// RESET and StopRotation both return to angle 0, not to the start
							// angle.
							SetRotation(0.0f);
							break;
						case ENUM.SAEB.SAEB_DISABLE:
							Disable();
							break;
						case ENUM.SAEB.SAEB_DESTROY:
							SM.DestroySprite(this);
							return;
						}
						m_Rotating = false;
					}
				} else {
					m_Rotation += m_RotDR*dt;
					SetRotation(m_Rotation);
				}
			}
		}
	}
}
