using System;
using UnityEngine;

/// <summary>
/// Moves by object name. "FionaMoving" bounces between x -3.8 and -1.6, and "PaulieMoving" between
/// 1.6 and 3.8. Both move one unit per second.
/// </summary>
public class MovingCars : MonoBehaviour
{
    public AudioClip[] TouchSound;

    public Camera MainCamera;

    private int FionaDirection = 1;

    private int PaulieDirection = -1;

    private void Update()
    {
        if (base.gameObject.name == "FionaMoving")
        {
            base.transform.position = new Vector3(base.transform.position.x + this.FionaDirection * Time.deltaTime, base.transform.position.y, base.transform.position.z);
            // An overshoot is clamped back to the bound before flipping, so the object never keeps
            // flipping while outside its range.
            if (base.transform.position.x >= -1.6f)
            {
                base.transform.position = new Vector3(Mathf.Min(base.transform.position.x, -1.6f), base.transform.position.y, base.transform.position.z);
                this.FionaDirection *= -1;
            }
            else if (base.transform.position.x <= -3.8f)
            {
                base.transform.position = new Vector3(Mathf.Max(base.transform.position.x, -3.8f), base.transform.position.y, base.transform.position.z);
                this.FionaDirection *= -1;
            }
        }
        if (base.gameObject.name == "PaulieMoving")
        {
            base.transform.position = new Vector3(base.transform.position.x + this.PaulieDirection * Time.deltaTime, base.transform.position.y, base.transform.position.z);
            if (base.transform.position.x >= 3.8)
            {
                base.transform.position = new Vector3(Mathf.Min(base.transform.position.x, 3.8f), base.transform.position.y, base.transform.position.z);
                this.PaulieDirection *= -1;
            }
            else if (base.transform.position.x <= 1.6)
            {
                base.transform.position = new Vector3(Mathf.Max(base.transform.position.x, 1.6f), base.transform.position.y, base.transform.position.z);
                this.PaulieDirection *= -1;
            }
        }
    }

    private void OnMouseDown()
    {
        // The int Range excludes its maximum, so every clip can be picked. TouchSound needs at
        // least one clip.
        base.gameObject.audio.clip = this.TouchSound[UnityEngine.Random.Range(0, this.TouchSound.Length)];
        base.audio.Play();
    }
}
