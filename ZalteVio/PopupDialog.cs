using System.Collections;
using System.Collections.Generic;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using UnityEngine;
using Rapid.Unity.Localization;

/// <summary>
/// Timed popup. Show slides it in, and after the duration it plays the animation back and hides
/// itself.
/// </summary>
public class PopupDialog : MonoExtended
{
    public static PopupDialog ErrorInstance;

    /// <summary>
    /// Singleton 
    /// </summary>
    public static PopupDialog Instance = null;

    float _timer = 0f;

    public TextMesh Text; // Slot for the text layer
    public EaseAnimator2 Animator; // Animator for the group
    Scale9Quad _bgQuad = null; // Background scale9 quad
    public Vector2 BoundsExtend = new Vector2( 60, 40 );

    public bool IsError; // Whether this PopupScreen is an error popup instance
    public bool IsSingleton = true;

    /// <summary>
    /// Display a popup dialog.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="duration">The duration of the popup in seconds.</param>
    public static void ShowPopup(string text, float duration, bool error = false)
    {
        ( error ? ErrorInstance : Instance ).Show( text, duration );
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Only singleton popups register, as either the error instance or the normal one.
        if( IsSingleton ){
            if( IsError ){
                ErrorInstance = this;
            }
            else
            {
                Instance = this;
            }
        }
        SetActive( false );
    }

    public override void CacheComponents( )
    {
        base.CacheComponents();
        _bgQuad = GetComponent<Scale9Quad>();
    }

    bool _updateBounds, _locked;
    
    Vector2 _size = Vector2.zero;
    Vector3 _localOrigin = Vector3.zero;

    private void Update()
    {
        if( _updateBounds )
        {
            _updateBounds = false;
            _bgQuad.Size2 = _size;
        }

        // How are we doing timer?
        if( _timer < 0 ){
            if( !Animator.IsPlaying ){
                SetActive( false );
            }
            return;
        }
        _timer -= RTime.Delta;
        if( _timer < 0 ){
            Animator.Play( 0, true );
        }
    }

    public void Show( string text, float duration )
    {
        Text.text = text;

        // The text is updated even while a show is pending, so the latest text is the one
        // displayed.
        if( _locked )
        {
            return;
        }
        _locked = true;


        Transform animatorTransform = Animator.transform;
        _localOrigin = transform.localPosition;
        // Parked off-screen for one frame so the text can lay out before the background is sized.
        transform.localPosition = new Vector3( -11111, 0, _localOrigin.z );
        animatorTransform.localScale = Vector3.one;

        SetActive( true );
        StartCoroutine( ShowRoutine( duration ) );
    }

    public void Hide( )
    {
        _timer = 0f;
        Animator.Play( 0, true );
    }

	private IEnumerator ShowRoutine( float duration )
    {
		yield return new WaitForEndOfFrame();
        // Reads the laid-out text's size plus BoundsExtend on each side after the end of the frame;
        // Update applies it to the background on the next frame.
        _size = (Vector2)Text.renderer.bounds.size + BoundsExtend * 2f;
        _updateBounds = true;

        _timer = duration;
        SetActive( true );

        Animator.Play( 0, false, 0.01f );
        SetActive( true );
        transform.localPosition = _localOrigin;
        _locked = false;

    }
}
