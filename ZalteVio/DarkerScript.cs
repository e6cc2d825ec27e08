/*
 * Tints the Darker sprite light grey while TimeDark counts down each frame, then sets it back to
 * white once TimeDark reaches zero.
 */
using UnityEngine;

public class DarkerScript : MonoBehaviour
{

    public GameObject Darker;
    public float TimeDark;

    // Update is called once per frame
    void Update()
    {
        if (TimeDark > 0)
        {
            TimeDark -= Time.deltaTime;
            Darker.GetComponent<SpriteRenderer>().color = new Color(200.0F / 255.0F, 200.0F / 255.0F, 200.0F / 255.0F);
        }
        else
        {
            // This check skips reassigning white on every frame.
            if (Darker.GetComponent<SpriteRenderer>().color != Color.white)
            {
                Darker.GetComponent<SpriteRenderer>().color = Color.white;
            }
        }
    }
}
