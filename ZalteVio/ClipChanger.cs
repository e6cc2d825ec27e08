/*
 * Swaps the clip on this object's AudioSource by index and sets the sprite of its first child to a
 * day or night, on or off image. ChangeClip resumes playback only if audio was already playing. It
 * takes day or night from the Day flag of the MusicMesageReceiver reached through
 * SimpelButton.SendTo, and on or off from whether audio is now playing.
 */
using UnityEngine;

public class ClipChanger : MonoBehaviour
{
    public Sprite DaySpriteOff;
    public Sprite DaySpriteOn;
    public Sprite NigthSpriteOff;
    public Sprite NigthSpriteOn;
    public AudioClip[] ClipList;

    void Start()
    {

    }

    void Update()
    {

    }

    public void ChangeClip(int ID)
    {
        bool wasPlaying = false;
        if (transform.audio.isPlaying)
        {
            wasPlaying = true;
        }
        // ID must be a valid index into ClipList, or this throws.
        this.transform.audio.clip = ClipList[ID];
        if (wasPlaying)
        {
            this.transform.audio.Play();
        }
        // Time is reset after Play, so a resumed clip starts from its beginning.
        this.transform.audio.time = 0;

        if (transform.GetComponent<ClipChanger>() != null)
        {
            if (transform.GetComponent<SimpelButton>().SendTo.GetComponent<MusicMesageReceiver>().Day == true)
            {
                // A clip that was stopped stays stopped after the swap, so it gets the Off sprite.
                if (!transform.audio.isPlaying)
                {
                    transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = transform.GetComponent<ClipChanger>().DaySpriteOff;
                }
                else
                {
                    transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = transform.GetComponent<ClipChanger>().DaySpriteOn;
                }
            }
            else
            {
                if (!transform.audio.isPlaying)
                {
                    transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = transform.GetComponent<ClipChanger>().NigthSpriteOff;
                }
                else
                {
                    transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = transform.GetComponent<ClipChanger>().NigthSpriteOn;
                }
            }

        }
    }
}
