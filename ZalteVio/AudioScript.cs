using System;
using UnityEngine;

public class AudioScript : MonoBehaviour
{
    public GameObject[] MusicTracks;

    private void Awake()
    {
        UnityEngine.Object.DontDestroyOnLoad(this);
    }

    private void OnLevelWasLoaded(int Level)
    {
        // Any scene other than index 0 removes this component and stops the first track.
        if (Level != 0)
        {
            UnityEngine.Object.Destroy(this);
            this.MusicTracks[0].audio.Stop();
        }
    }
}
