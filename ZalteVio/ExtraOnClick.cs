/*
 * Dismisses the ParentLockedPopup on ParentLockObj when this collider is clicked: a ray from the
 * first touch, or from the mouse when there are no touches, goes through MainCamera and must hit
 * nothing on the mask within 200 units, and the ColorTweener must be idle.
 */
using UnityEngine;
using Rapid.Unity.Behaviours;

public class ExtraOnClick : MonoBehaviour
{
	public GameObject ParentLockObj;
	public Camera   MainCamera;

	void OnMouseDown()
	{
		// Ignore hits against certain layers that will otherwise close the popup automatically.
		int ignoreMask = int.MinValue;
		if( Input.touchCount != 0 )
		{
			Ray ray = MainCamera.ScreenPointToRay(Input.touches[0].position);

			// OnDone is invoked with false right after Hide starts.
			if (!Physics.Raycast(ray, 200f, ignoreMask) && !gameObject.GetComponent<ColorTweener>().enabled)
			{
				ParentLockObj.GetComponent<ZalteVio.ParentLockedPopup>().Hide();
				ParentLockObj.GetComponent<ZalteVio.ParentLockedPopup>().OnDone.Invoke(false);
			}

		}
		else
		{
			Ray ray = MainCamera.ScreenPointToRay(Input.mousePosition);

			if (!Physics.Raycast(ray, 200f, ignoreMask) && !gameObject.GetComponent<ColorTweener>().enabled)
			{
				ParentLockObj.GetComponent<ZalteVio.ParentLockedPopup>().Hide();
				ParentLockObj.GetComponent<ZalteVio.ParentLockedPopup>().OnDone.Invoke(false);
			}

		}
	}
}
