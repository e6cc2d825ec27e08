using UnityEngine;

/// <summary>
/// Carries no behaviour; both methods are empty.
/// </summary>
public class WiperScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
