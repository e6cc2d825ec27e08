/*
 * Runs a dashboard scene: UI elements send text messages to OnClickReciver, which plays sounds,
 * switches between day and night, starts the gauge drop, and lets touch or mouse drags turn the
 * flasher and wiper knobs. Update then plays out the results frame by frame. It makes the stars
 * twinkle, turns released knobs, detects when a knob passes its trigger angle, and runs the
 * blinker or wiper cycle that follows. The two methods share state through the public flags and
 * timers, mainly IgnoreHold, BlinkR, BlinkL, Wipe and AddDegreTimmer.
 */
using UnityEngine;


public class MusicMesageReceiver : MonoBehaviour
{
	//Well hardcode the lights behind the car thats getting the light blinking on it
	public GameObject Carbehind1;
	public GameObject Carbehind2;

	public Sprite PianoDaySprite;
	public Sprite PianoNigthSprite;
	public GameObject PianoBG;

	/// <summary>
	/// Blink phase: true while blinkTimmer counts up toward the lit point, false while it counts
	/// back down below zero.
	/// </summary>
	public bool Ligth = true;
	/// <summary>
	/// Switched by the "Star" message; true means the day sprites are shown and ClipChanger clip 0
	/// is selected.
	/// </summary>
	public bool Day = true;


	public Sprite DaySky;
	public Sprite NigthSky;

	public float[] ToneDone;

	public GameObject[] ToneList;
	public GameObject NewMenu;

	public GameObject[] CLoudList; 

	public GameObject SpeedMeter1BG;
	public GameObject SpeedMeter2BG;

	public GameObject Star;

	public Sprite StarSprite;
	public Sprite SunSprite;

	public SpriteRenderer SkyTexture;

	public GameObject ParticelEmiiter;

	public GameObject BLinkerRTexture;
	public GameObject BLinkerLTexture;

	public Camera MainCamera;

	public Transform ToneHolder;
	public Transform PanelButtons;

	public GameObject SpeedMeter1;
	public GameObject SpeedMeter2;
	public GameObject Horn;

	public Transform WiperParent;
	public Transform FlasherParent;
	public Transform WiperBG;
	public Transform FlasherBG;

	public Vector2 Position;
	private Vector3 WorldPosTutch;

	public Transform WiperBGParent;
	public Transform WiperBGParent2;

	public bool wipeForward;
	public bool Wipe;
	public bool BlinkR;
	public bool BlinkL;

	public float blinkTimmer;
	public float BlinkShowingTime;
	/// <summary>
	/// Counts the times the lamp goes off; Update ends the blinking once this exceeds 3.
	/// </summary>
	public int blinkCount;

	/// <summary>
	/// Seconds left during which Update lowers both gauges; most button messages reset it to 0.25.
	/// </summary>
	public float AddDegreTimmer;
	public float DegreAmount;

	public int WipeCounter;

	/// <summary>
	/// Set once a knob passes its trigger angle, so further dragging no longer aims it; cleared
	/// when the touch or mouse is released, or by the matching Stop message.
	/// </summary>
	public bool IgnoreHold;

	/// <summary>
	/// Degrees per second that Update adds to the released wiper knob's angle; the wiper Stop
	/// message sets it to 30 when no wipe is running, and reaching a trigger angle sets it back to
	/// 0.
	/// </summary>
	public float WiperRotationAdd;
	/// <summary>
	/// Degrees per second that Update takes off the released flasher knob's angle, with the same 30
	/// and 0 rules as the wiper.
	/// </summary>
	public float FlashRotationAdd;

	public GameObject StarList; 

	/// <summary>
	/// Sine phase per star; StarList needs at least this many children, and StarBlinkSpeed must be
	/// at least this long.
	/// </summary>
	public float[] StarBlinkList;
	public float[] StarBlinkSpeed;

	void Start(){
		// Random phases keep the stars out of step, and speeds of 1 to 2 radians per second make
		// them twinkle at different rates.
		for(int i =0; i< StarBlinkList.Length; i++){
			StarBlinkList[i] = Random.Range(0.0f, 1.0f);
			StarBlinkSpeed[i] = Random.Range(1.0f, 2.0f);
		}
	}

	void Update(){
		for(int i =0; i< StarBlinkList.Length; i++){
			StarBlinkList[i] += Time.deltaTime * StarBlinkSpeed[i];
			Color c = StarList.transform.GetChild(i).GetComponent<SpriteRenderer>().material.color;
			// Alpha swings from 0.4 when the sine is -1 up to 1.0 when it is 1, so stars never
			// fully vanish.
			c.a = 0.4f + (1f + Mathf.Sin(StarBlinkList[i])) * 0.3f;
			StarList.transform.GetChild(i).GetComponent<SpriteRenderer>().material.color = c;
		}

		//We rotate the knobs continuesly for the blinker and the wiper we do with functions right now to it doens't matter.
		Quaternion WiperQ = WiperParent.localRotation;
		Quaternion FlashQ = FlasherParent.localRotation;
		// The flasher angle shrinks, so from 0 it wraps to just under 360 and drifts toward 340,
		// while the wiper climbs toward 20; at 30 degrees per second either one reaches its
		// trigger in about 0.67 s.
		WiperQ.eulerAngles += new Vector3(0,0,WiperRotationAdd * Time.deltaTime);
		FlashQ.eulerAngles -= new Vector3(0,0, FlashRotationAdd * Time.deltaTime);
		WiperParent.localRotation = WiperQ;
		WiperBG.localRotation = WiperQ;
		FlasherParent.localRotation = FlashQ;
		FlasherBG.localRotation = FlashQ;


		//The speed meter thing
		if(AddDegreTimmer > 0f ){
			// For example, with DegreAmount at 200 a fresh 0.25 s timer pulls both needles back by
			// about 50 degrees, and each SpeedMeter then pushes its needle up again at its own
			// speed.
			AddDegreTimmer -= Time.deltaTime;
			SpeedMeter1BG.GetComponent<SpeedMeter>().CurrentDegree -= Time.deltaTime * DegreAmount;
			SpeedMeter2BG.GetComponent<SpeedMeter>().CurrentDegree -= Time.deltaTime * DegreAmount;
		}



		//We check for when we leave the falsher with our touch ;)
		if(FlasherParent.localRotation.eulerAngles.z < 340 && FlasherParent.localRotation.eulerAngles.z > 250){
			FlashRotationAdd = 0f;
			IgnoreHold =true;
			Quaternion Q = FlasherParent.localRotation;
			Q.eulerAngles = new Vector3(0,0,0);
			FlasherParent.localRotation = Q;
			FlasherBG.localRotation = Q;

			BlinkL = true;
			BlinkR = false;

			FlasherBG.audio.Play();
			// The other lamp is switched off so that changing sides does not leave it lit.
			BLinkerRTexture.SetActive(false);
			// Resetting blinkCount gives each trigger its own full set of blinks.
			blinkCount = 0;
		}
		else if(FlasherParent.localRotation.eulerAngles.z > 20 && FlasherParent.localRotation.eulerAngles.z < 339){
			FlashRotationAdd = 0f;
			IgnoreHold =true;
			Quaternion Q = FlasherParent.localRotation;
			Q.eulerAngles = new Vector3(0,0,0);
			FlasherParent.localRotation = Q;
			FlasherBG.localRotation = Q;

			BlinkR = true;
			BlinkL = false;

			FlasherBG.audio.Play();
			BLinkerLTexture.SetActive(false);
			blinkCount = 0;
		}

		// The timer rises while Ligth is true; past 0.3 it lights the active lamp and starts
		// falling, and below 0 it turns the lamp off. That makes about 0.6 s per blink, so a run
		// starting from 0 gives four blinks over roughly 2.4 s.
		if(BlinkR || BlinkL){
			if(Ligth){
				blinkTimmer += Time.deltaTime;
			}
			else{
				blinkTimmer -= Time.deltaTime;
			}

			if(blinkTimmer > 0.3f){
				if(BlinkR){
					BLinkerRTexture.SetActive(true);
				}
				if(BlinkL){
					BLinkerLTexture.SetActive(true);
				}
				Ligth = false;
			}

			else if(blinkTimmer < 0f){
				if(BlinkR){
					BLinkerRTexture.SetActive(false);
				}
				if(BlinkL){
					BLinkerLTexture.SetActive(false);
				}

				blinkCount+=1;
				if(blinkCount > 3){
					blinkCount =0;
					// Resetting the timer here, with Ligth set to true below, makes the next
					// trigger start from a dark lamp.
					blinkTimmer = 0;
					BlinkR = false;
					BlinkL = false;
				}
				Ligth = true;
			}
		}


		// This is the same trigger test as the flasher's, but both directions start the same wipe;
		// the !Wipe check stops a running wipe and its sound from restarting.
		if(WiperParent.localRotation.eulerAngles.z < 340 && WiperParent.localRotation.eulerAngles.z > 250){
			//We stop the wiper from smacking around
			WiperRotationAdd = 0f;
			IgnoreHold =true;
			Quaternion Q = WiperParent.localRotation;
			Q.eulerAngles = new Vector3(0,0,0);
			WiperParent.localRotation = Q;
			WiperBG.localRotation = Q;

			if(!Wipe){
				WiperBG.audio.Play();
				wipeForward = true;
				Wipe = true;
			}
		}
		else if(WiperParent.localRotation.eulerAngles.z > 20 && WiperParent.localRotation.eulerAngles.z < 339){
			//We stop the wiper from smacking around
			WiperRotationAdd = 0f;
			IgnoreHold =true;
			Quaternion Q = WiperParent.localRotation;
			Q.eulerAngles = new Vector3(0,0,0);
			WiperParent.localRotation = Q;
			WiperBG.localRotation = Q;

			if(!Wipe){
				WiperBG.audio.Play();
				wipeForward = true;
				Wipe = true;
			}
		}

		// The wiper blades sweep at 215 degrees per second up to 146 and back, about 0.68 s each
		// way.
		if(Wipe){
			if(wipeForward){
				Quaternion Q = WiperBGParent.localRotation;
				Q.eulerAngles = new Vector3(0,0,WiperBGParent.localRotation.eulerAngles.z + Time.deltaTime * 215f);
				WiperBGParent.localRotation = Q;
				WiperBGParent2.localRotation = Q;
				if(WiperBGParent.localRotation.eulerAngles.z > 145){
					wipeForward = false;
					Q.eulerAngles = new Vector3(0,0,146f);

					WiperBGParent.localRotation = Q;
					WiperBGParent2.localRotation = Q;
				}
			}
			else{
				Quaternion Q = WiperBGParent.localRotation;
				Q.eulerAngles = new Vector3(0,0,WiperBGParent.localRotation.eulerAngles.z - Time.deltaTime * 215f);
				WiperBGParent.localRotation = Q;
				WiperBGParent2.localRotation = Q;
				// Going below zero wraps eulerAngles.z to just under 360, so a value above 335
				// means the blade has returned past rest; it is then snapped to 0.
				if(WiperBGParent.localRotation.eulerAngles.z > 335){
					Q.eulerAngles = new Vector3(0,0,0f);
					WiperBGParent.localRotation = Q;
					WiperBGParent2.localRotation = Q;

					// The counter goes up on each return, and the run ends once it exceeds 2, so
					// one trigger gives three full sweeps.
					WipeCounter+=1;
					if(WipeCounter > 2){
						Wipe = false;
						WipeCounter =0;
					}
					else{
						wipeForward = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Handles a button message by its text; the knob cases read the current touch or mouse state
	/// on each call, so they move a knob only when called during a drag.
	/// </summary>
	public void OnClickReciver(string Message){
		switch (Message) { 

			// Day and night switch together: the car animators, star field, sky, star or sun
			// sprite, piano backdrop, clouds, and the clip of every ClipChanger under
			// PanelButtons.
			case "Star" :
				//lets change the colors and everything to night
				if(Day){
					Carbehind1.GetComponent<Animator>().SetBool("Day", false);
					Carbehind2.GetComponent<Animator>().SetBool("Day", false);

					StarList.SetActive(true);

					Day = false;
					SkyTexture.GetComponent<SpriteRenderer>().sprite = NigthSky;
					Star.GetComponent<SpriteRenderer>().sprite = SunSprite;
					PianoBG.GetComponent<SpriteRenderer>().sprite = PianoNigthSprite;
					foreach(GameObject cloud in CLoudList){
						cloud.GetComponent<CloudMovement>().ChangeSprite(cloud.GetComponent<CloudMovement>().StarSprite);
						// Night clouds are drawn at 1.8 scale and day clouds at 0.5.
						cloud.transform.localScale = new Vector3(1.8f, 1.8f, 1.8f);
					}

					for(int i =0; i < PanelButtons.childCount; i++){
						if(PanelButtons.GetChild(i).GetComponent<ClipChanger>()){
							PanelButtons.GetChild(i).GetComponent<ClipChanger>().ChangeClip(1);
						}
					}
				}
				else{
					Carbehind1.GetComponent<Animator>().SetBool("Day", true);
					Carbehind2.GetComponent<Animator>().SetBool("Day", true);


					StarList.SetActive(false);

					Day = true;
					SkyTexture.GetComponent<SpriteRenderer>().sprite = DaySky;
					Star.GetComponent<SpriteRenderer>().sprite = StarSprite;
					PianoBG.GetComponent<SpriteRenderer>().sprite = PianoDaySprite;
					foreach(GameObject cloud in CLoudList){
						cloud.GetComponent<CloudMovement>().ChangeSprite(cloud.GetComponent<CloudMovement>().CloudSprite);
						cloud.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
					}

					for(int i =0; i < PanelButtons.childCount; i++){
						if(PanelButtons.GetChild(i).GetComponent<ClipChanger>()){
							PanelButtons.GetChild(i).GetComponent<ClipChanger>().ChangeClip(0);
						}
					}
				}
				break;

			// On release, if blinking has already started, the knob returns to rest and dragging
			// is allowed again; if not, it is set turning so that Update carries it into a trigger
			// range.
			case "flashersStop" :
				if(BlinkR || BlinkL){
					Quaternion Q = FlasherParent.localRotation;
					Q.eulerAngles = new Vector3(0,0,0);
					FlasherParent.localRotation = Q;
					FlasherBG.localRotation = Q;
					IgnoreHold =false;
				}
				else{
					FlashRotationAdd = 30;
				}
				break;

			// The wiper gets the same release handling; while no wipe runs, its knob is set
			// turning upward.
			case "windshield wiperStop" :
				if(Wipe){
					Quaternion Q = WiperParent.localRotation;
					Q.eulerAngles = new Vector3(0,0,0);
					WiperParent.localRotation = Q;
					WiperBG.localRotation = Q;
					IgnoreHold =false;
				}
				else{
					WiperRotationAdd = 30;
				}
				break;


			// Only the first touch is followed, and only while it is in the Moved phase.
			case "flashers":
				//We have to check where on the screen we first touch and then filter. only if we clicked here
				//The other thing wont happen :)
				if(Input.touchCount > 0){
					if(Input.GetTouch(0).phase == TouchPhase.Moved){
						if(!IgnoreHold){
							//We move the knobs around
							WorldPosTutch = MainCamera.ScreenToWorldPoint(Input.touches[0].position);
							// The point's x is negated and offset by the knob's local x and by 0.2
							// upward; LookAt along +z with this point as the up vector then turns
							// the knob toward the finger.
							WorldPosTutch = new Vector3(-WorldPosTutch.x, WorldPosTutch.y, FlasherParent.position.z);
							WorldPosTutch += new Vector3(FlasherParent.localPosition.x,0.2f,0);
							FlasherParent.LookAt(new Vector3(FlasherParent.position.x, FlasherParent.position.y, 5000), new Vector3(WorldPosTutch.y, WorldPosTutch.x, 0));
						}
						// Clearing x and y leaves a pure z rotation on the knob and its
						// background, even while IgnoreHold stops new aiming.
						Quaternion Q = FlasherParent.localRotation;
						Q.eulerAngles = new Vector3(0,0,Q.eulerAngles.z);
						FlasherParent.localRotation = Q;
						FlasherParent.localRotation = Q;
						FlasherBG.localRotation = Q;
					}
				}

				if(Input.touchCount > 0){
					// Lifting the finger returns the knob to rest and allows dragging again.
					if(Input.GetTouch(0).phase == TouchPhase.Ended){
						Quaternion Q = FlasherParent.localRotation;
						Q.eulerAngles = new Vector3(0,0,0);
						FlasherParent.localRotation = Q;
						FlasherBG.localRotation = Q;

						IgnoreHold =false;
					}
				}


				//For the unity editor so we can test it there :) 
				if(Input.touchCount == 0 && Input.GetMouseButton(0) && ! Input.GetMouseButtonUp(0)){
					if(!IgnoreHold){
						//We move the knobs around
						WorldPosTutch = MainCamera.ScreenToWorldPoint(Input.mousePosition);
						WorldPosTutch = new Vector3(-WorldPosTutch.x, WorldPosTutch.y, FlasherParent.position.z);
						WorldPosTutch += new Vector3(FlasherParent.localPosition.x,0.2f,0);
						FlasherParent.LookAt(new Vector3(FlasherParent.position.x, FlasherParent.position.y, 5000), new Vector3(WorldPosTutch.y, WorldPosTutch.x, 0));
					}
					Quaternion Q = FlasherParent.localRotation;
					Q.eulerAngles = new Vector3(0,0,Q.eulerAngles.z);
					FlasherParent.localRotation = Q;
					FlasherParent.localRotation = Q;
					FlasherBG.localRotation = Q;
				}
				
				else if(Input.touchCount == 0 && Input.GetMouseButtonUp(0)){
					Quaternion Q = FlasherParent.localRotation;
					Q.eulerAngles = new Vector3(0,0,0);
					FlasherParent.localRotation = Q;
					FlasherBG.localRotation = Q;

					IgnoreHold =false;
				}
				break;

			case "windshield wiper":
				//We have to check where on the screen we first touch and then filter. only if we clicked here
				//The other thing wont happen :)
				if(Input.touchCount > 0){
					if(Input.GetTouch(0).phase == TouchPhase.Moved){
						if(!IgnoreHold){
							//We move the knobs around
							WorldPosTutch = MainCamera.ScreenToWorldPoint(Input.touches[0].position);
							// Unlike the flasher, x is not negated and the up vector is (-y, x),
							// so this knob turns the opposite way for the same drag.
							WorldPosTutch = new Vector3(WorldPosTutch.x, WorldPosTutch.y, WiperParent.position.z);
							WorldPosTutch -= new Vector3(WiperParent.localPosition.x,-0.2f,0);
							WiperParent.LookAt(new Vector3(WiperParent.position.x, WiperParent.position.y, 5000), new Vector3(-WorldPosTutch.y, WorldPosTutch.x, 0));
							//Chance the rotation to unity acording to our new calc
							Quaternion Q = WiperParent.localRotation;
							Q.eulerAngles = new Vector3(0,0,Q.eulerAngles.z);
							WiperParent.localRotation = Q;
							WiperParent.localRotation = Q;
							WiperBG.localRotation = Q;
						}
					}
				}
				
				//here we check if we downed
				if(Input.touchCount > 0){
					if(Input.GetTouch(0).phase == TouchPhase.Ended){
						Quaternion Q = WiperParent.localRotation;
						Q.eulerAngles = new Vector3(0,0,0);
						WiperParent.localRotation = Q;
						WiperBG.localRotation = Q;
						IgnoreHold =false;
					}
				}
				
				
				//For the unity editor so we can test it there :) 
				if(Input.touchCount == 0 && Input.GetMouseButton(0) && ! Input.GetMouseButtonUp(0)){
					if(!IgnoreHold){
						//We move the knobs around
						WorldPosTutch = MainCamera.ScreenToWorldPoint(Input.mousePosition);
						WorldPosTutch = new Vector3(WorldPosTutch.x, WorldPosTutch.y, WiperParent.position.z);
						WorldPosTutch -= new Vector3(WiperParent.localPosition.x,-0.2f,0);
						WiperParent.LookAt(new Vector3(WiperParent.position.x, WiperParent.position.y, 5000), new Vector3(-WorldPosTutch.y, WorldPosTutch.x, 0));
						//Chance the rotation to unity acording to our new calc
						Quaternion Q = WiperParent.localRotation;
						Q.eulerAngles = new Vector3(0,0,Q.eulerAngles.z);
						WiperParent.localRotation = Q;
						WiperParent.localRotation = Q;
						WiperBG.localRotation = Q;
					}
				}
				
				else if(Input.touchCount == 0 && Input.GetMouseButtonUp(0)){
					Quaternion Q = WiperParent.localRotation;
					Q.eulerAngles = new Vector3(0,0,0);
					WiperParent.localRotation = Q;
					WiperBG.localRotation = Q;
					IgnoreHold =false;
				}
				break;

			// Each of these plays its sound and starts the 0.25 s gauge drop in Update.
			case "SpeedMeter1" :
				AddDegreTimmer = .25f;
				SpeedMeter1.audio.Play();
				break;

			case "SpeedMeter2" :
				AddDegreTimmer = .25f;
				SpeedMeter2.audio.Play();
				break;


			case "Horn" :
				AddDegreTimmer = .25f;
				Horn.audio.Play();
				break;

			default:
				// Message must match a child name under ToneHolder exactly; the tone darkens for
				// 0.4 s and plays, and the particle burst is placed 0.8 units along negative z
				// from it.
				if(Message.Contains("Tone")){
					AddDegreTimmer = .25f;
					ToneHolder.FindChild(Message).GetComponent<DarkerScript>().TimeDark = 0.4f;
					ToneHolder.FindChild(Message).audio.Play();

					ParticelEmiiter.transform.position = ToneHolder.FindChild(Message).transform.position + new Vector3(0,0,-0.8f);
					// Each channel is drawn from 5 to 255 and divided by 255, giving roughly 0.02
					// to 1.
					ParticelEmiiter.renderer.material.color = new Color(Random.Range(5f, 255f)/255f, Random.Range(5f, 255f)/255f, Random.Range(5f, 255f)/255f);
					ParticelEmiiter.particleSystem.Play();
				}

				else if(Message.Contains("Beat")){
					AddDegreTimmer = .25f;
					// A playing beat is stopped; otherwise it starts at the playback time of the
					// first beat already playing, which keeps the loops in step.
					if(PanelButtons.FindChild(Message).audio.isPlaying){
						PanelButtons.FindChild(Message).audio.Stop();
					}
					else{
						for(int i =0; i < PanelButtons.childCount; i++){
							if(PanelButtons.GetChild(i).name.Contains("Beat")){
								if(PanelButtons.GetChild(i).audio.isPlaying){
									PanelButtons.FindChild(Message).audio.time = PanelButtons.GetChild(i).audio.time;
									break;
								}
							}
						}
						PanelButtons.FindChild(Message).audio.Play();
					}
				}
				else{
					Debug.Log("Unhandled gui event "+Message);
				}
				break;

		}

	}
}
