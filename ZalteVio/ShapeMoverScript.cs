using UnityEngine;

public class ShapeMoverScript : MonoBehaviour {
	/// <summary>
	/// Set by DetectionScript once the shape sits in its hole; ShapeMovment then drops it from
	/// selection.
	/// </summary>
	public bool AtEnd;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}
}
