using UnityEngine;
using Rapid;
using Rapid.Sprites;
using ZalteVio;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using Rapid.Xml;


/// <summary>
/// Yes/no confirmation popup showing the caller's text; the button labels are always set from the
/// current language, so the yes and no arguments passed to Show are not displayed.
/// </summary>
public class PopupDialogYesNo : MonoExtended, IGuiEventReciever
{
	public TextMesh Text;
	public EaseAnimator2 Animator;
	public ColorTweener Fade;
	public Vector2 BoundsExtend = new Vector2(60, 40);
	public bool IsSingleton = true;
	private Scale9Quad _bgQuad;
	public Scale9Quad YesQuad;
	public TextMesh YesText;
	public Scale9Quad NoQuad;
	public TextMesh NoText;
	DialogYesNoResult _onResult;

	static public PopupDialogYesNo Instance = null;	
	/// <summary>
	/// Assumes a singleton instance has already run Awake; Instance stays null otherwise.
	/// </summary>
	static public void ShowPopup(string text, DialogYesNoResult onResult, string yes = "yes", string no = "no")
	{
		Instance.Show(text, yes, no, onResult);
	}
	
	protected override void Awake()
	{
		base.Awake ();
		if (IsSingleton)
		{
			// With several IsSingleton instances, the last one to wake becomes Instance.
			Instance = this;
		}
		SetActive(false);
	}
	
	public override void CacheComponents()
	{
		base.CacheComponents ();
		_bgQuad = GetComponent<Scale9Quad>();
	}
	
	/// <summary>
	/// Once the show or hide animation stops, the popup deactivates itself; Show disables this
	/// component so it cannot close the popup while it is opening.
	/// </summary>
	void Update ()
	{
		if (!Animator.IsPlaying)
		{
			SetActive(false);
		}
	}
	
	public void Show(string text, string yes, string no, DialogYesNoResult onResult)
	{
		_onResult = onResult; 
		if (LanguageDatabase.CurrentLanguageString == "Swedish")
		 {
		Text.text ="Ta bort filmen?";
			}else{
		Text.text = "delete movie?";
			}
		// The caller's question (e.g. "DeleteMovie" with the title) in place of the fixed one.
		Text.text = text;
		Transform animatorTransform = Animator.transform;
		Vector3 position = transform.localPosition;
		// The popup is moved far off screen while activating, then moved back, so it is not drawn
		// in a half-set-up state for a frame.
		transform.localPosition = new Vector3(-11111, 0, position.z);
		animatorTransform.localScale = Vector3.one;
		SetActive(true);
		transform.localPosition = position;
		
		// Both buttons are placed below the bottom edge of the background quad, one button height
		// under it.
		Vector2 half = _bgQuad.Size2 * 0.5f;
		YesQuad.transform.localPosition = new Vector3(YesQuad.transform.localPosition.x, -half.y-YesQuad.Height, 0);
		if (LanguageDatabase.CurrentLanguageString == "Swedish")
		 {
			YesText.text ="ja";
			}else{
			YesText.text ="yes";
			}
		NoQuad.transform.localPosition = new Vector3(NoQuad.transform.localPosition.x, -half.y-NoQuad.Height, 0);
		if (LanguageDatabase.CurrentLanguageString == "Swedish")
		 {
			NoText.text ="nej";
			}else{
			NoText.text ="no";
			}
		
		SetActive(true);
		enabled = false;
		
		Animator.Play(0, false, 0.01f);
		SetActive(true);
	}
	
	public void Hide()
	{
		// Plays the animation in reverse; Update then deactivates the popup when it ends.
		Animator.Play(0, true, 0.0f);
		// Update deactivates the popup once the animation ends (Show disabled it).
		enabled = true;
		// -1 sets every bit, so all layers are clickable again.
		Control.HitMask = -1;
		
		_onResult = null;
	}
	
	/// <summary>
	/// Names other than "yes" and "no" still close the popup without invoking the callback. A click
	/// after Hide cleared the callback (while the popup is still hiding) only hides it.
	/// </summary>
	public void OnClick(IGuiClickable sender, WorldPointer pointer)
	{
		switch(sender.Name)
		{
			case "yes": if (_onResult != null) _onResult(true); break;
			case "no": if (_onResult != null) _onResult(false); break;
		}
		Hide();
	}
	
	public void OnClickReciver(string Name)
	{
		switch(Name)
		{
			case "yes": if (_onResult != null) _onResult(true); break;
			case "no": if (_onResult != null) _onResult(false); break;
		}
		Hide();
	}
	
	public void OnSubmit(TextInput sender)
	{
		
	}
	
	public void OnSnap(ScrollList sender)
	{
	}
}
