/*
 * On a mouse press, plays its own sound and calls ResetGame on the linked paint screen.
 */
using Rapid;
using Rapid.Collections;
using Rapid.Input;
using Rapid.Unity.Gui;
using Rapid.Sprites;
using Rapid.Unity;
using UnityEngine;

public class TrashCan : MonoBehaviour
{
	public GameObject Paint;
	void OnMouseDown()
	{

	transform.audio.Play(); Paint.GetComponent<ZalteVio.ToddlerGarage.ToddlerPaint>().ResetGame();
	}
}
