using UnityEngine;

public class SpriteSwitch : MonoBehaviour
{
		public Sprite Sprite1;
		public Sprite Sprite2;
		/// <summary>
		/// True while Sprite1 shows, so the first click switches to Sprite2.
		/// </summary>
		bool First = true;

		
		/// <summary>
		/// Called when the mouse is clicked on something.
		/// </summary>
		public void OnMouseDown ()
		{
				if (First) {
						transform.GetComponent<SpriteRenderer> ().sprite = Sprite2;
						First = false;
				} else {
						transform.GetComponent<SpriteRenderer> ().sprite = Sprite1;
						First = true;
				}

		}
}
