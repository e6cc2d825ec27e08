using UnityEngine;

/// <summary>
/// Sends its own GameObject name as the message. MouseUp and Drag choose the event that sends it.
/// With both off, the press sends it.
/// </summary>
public class SimpelButton : MonoBehaviour
{
    public GameObject SendTo;

    public bool MouseUp;

    public bool Drag;

    public bool SpecialFunction;

    public void OnMouseDown()
    {
        if (!this.MouseUp && !this.Drag)
        {
            // Only the first matching receiver on SendTo gets the message, checked in this order.
            if (this.SendTo.GetComponent<AppScript>())
            {
                this.SendTo.GetComponent<AppScript>().OnClickReciver(base.gameObject.name);
            }
            else if (this.SendTo.GetComponent<MusicMesageReceiver>())
            {
                this.SendTo.GetComponent<MusicMesageReceiver>().OnClickReciver(base.gameObject.name);
            }
            else if (this.SendTo.GetComponent<PopupDialogYesNo>())
            {
                this.SendTo.GetComponent<PopupDialogYesNo>().OnClickReciver(base.gameObject.name);
            }
            else if (this.SendTo.GetComponent<YesNoScript>())
            {
                this.SendTo.GetComponent<YesNoScript>().OnClickReciver(base.gameObject.name);
            }
            // The child 0 sprite shows whether this button's audio is playing. The receiver's Day
            // flag picks the day or night set, so SendTo needs a MusicMesageReceiver here.
            if (base.transform.GetComponent<ClipChanger>())
            {
                if (base.transform.GetComponent<SimpelButton>().SendTo.GetComponent<MusicMesageReceiver>().Day)
                {
                    if (base.transform.audio.isPlaying)
                    {
                        (base.transform.GetChild(0).GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = base.transform.GetComponent<ClipChanger>().DaySpriteOn;
                    }
                    else
                    {
                        (base.transform.GetChild(0).GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = base.transform.GetComponent<ClipChanger>().DaySpriteOff;
                    }
                }
                else if (base.transform.audio.isPlaying)
                {
                    (base.transform.GetChild(0).GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = base.transform.GetComponent<ClipChanger>().NigthSpriteOn;
                }
                else
                {
                    (base.transform.GetChild(0).GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = base.transform.GetComponent<ClipChanger>().NigthSpriteOff;
                }
            }
            // Swaps the name, so the next press sends the other speed message.
            if (this.SpecialFunction)
            {
                if (base.gameObject.name == "SpeedMeter1")
                {
                    base.gameObject.name = "SpeedMeter2";
                }
                else
                {
                    base.gameObject.name = "SpeedMeter1";
                }
            }
        }
    }

    public void OnMouseDrag()
    {
        // Sends on every frame while the drag lasts.
        if (this.Drag)
        {
            if (this.SendTo.GetComponent<AppScript>())
            {
                this.SendTo.GetComponent<AppScript>().OnClickReciver(base.gameObject.name);
            }
            else if (this.SendTo.GetComponent<MusicMesageReceiver>())
            {
                this.SendTo.GetComponent<MusicMesageReceiver>().OnClickReciver(base.gameObject.name);
            }
        }
    }

    public void OnMouseUp()
    {
        if (this.MouseUp)
        {
            if (this.SendTo.GetComponent<AppScript>())
            {
                this.SendTo.GetComponent<AppScript>().OnClickReciver(base.gameObject.name);
            }
            else if (this.SendTo.GetComponent<MusicMesageReceiver>())
            {
                // The music receiver gets name plus "Stop" on release, keeping press and release
                // apart.
                this.SendTo.GetComponent<MusicMesageReceiver>().OnClickReciver(base.gameObject.name + "Stop");
            }
        }
    }
}
