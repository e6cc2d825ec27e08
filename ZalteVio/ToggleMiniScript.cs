/*
 * Clicking this object's collider flips BGBackground between active and inactive.
 */
using UnityEngine;

public class ToggleMiniScript : MonoBehaviour
{

	public GameObject BGBackground;

	void OnMouseDown ()
	{
		if (BGBackground.activeSelf) {
						BGBackground.SetActive (false);
				} else {
						BGBackground.SetActive (true);
				}


	}


}
