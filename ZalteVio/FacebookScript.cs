/*
 * Unity component that stores a reference to itself on Awake and prints a log line.
 */
using UnityEngine;

public class FacebookScript : MonoBehaviour {

    public FacebookScript Instance;
    
    public FacebookScript()
    {
    }

    private void Awake()
    {
        Instance = this;
        print("LOL");
    }
    
    private void Start()
    {
    }

    private void Update()
    {
    }
}
