/*
 * Shows a parental lock popup that asks for a random digit code and reports the outcome through a
 * callback. Show goes through the static Instance set in Awake. It saves the current GUI hit mask,
 * limits clicks to the GuiLayer2 layer, fades and animates the window in, and draws fresh digits.
 * Each clicked button is checked against the next digit; a full match clears Locked and reports
 * true, while a wrong digit or the close button reports false. Hide restores the saved mask and
 * starts the outro, and Update deactivates the object once the animator stops.
 */
using System;
using Rapid;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using Rapid.Sprites;
using Rapid.Xml;
using UnityEngine;

namespace ZalteVio
{
    public class ParentLockedPopup : MonoExtended, IGuiEventReciever
    {
        public ParentControlUnlocked OnDone;
        public GameObject MasageReciver;
        private bool _hide;

        public Scale9Quad Window;
        public EaseAnimator2 Animator;

        public ColorTweener Fade;
        private int[] _codes;
        private int _position;
        /// <summary>
        /// Assigned in Awake, so Show only works after the popup's Awake has run.
        /// </summary>
        public static ParentLockedPopup Instance = null;
        public bool Locked = true;

        public static void Show(ParentControlUnlocked onDone)
        {
            Instance.ShowPopup(onDone);
        }

        public TextMesh[] CodeNameFields;
        public TextMesh[] CodeFields;

        public AudioReference ClickSound;
        public AudioReference FailSound;
        public AudioReference UnlockSound;

        /// <summary>
        /// -1 marks that no mask is saved; Hide sets it back to -1 after restoring the mask.
        /// </summary>
        private int _prevHitMask = -1;
        public int PreviousHitMask
        {
            get { return _prevHitMask; }
            set { _prevHitMask = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
            SetActive(false);
            ClickSound.Initialize(null);
            FailSound.Initialize(null);
            UnlockSound.Initialize(null);
        }

        public override void SetActive(bool active)
        {
            base.SetActive(active);
            // Only activation resets the code; deactivating leaves the digits as they were.
            if (active == true)
            {
                _hide = false;
                Reset();
            }
        }

        private void Reset()
        {
            if (_codes == null)
            {
                // Allocated once with the length of CodeNameFields; the loop below also indexes
                // CodeFields, which needs at least as many entries.
                _codes = new int[CodeNameFields.Length];
            }

            _position = 0;

            for (int i = 0; i < CodeNameFields.Length; i++)
            {
                // The int overload of Random.Range excludes its upper bound, so each digit is 0 to
                // 9.
                _codes[i] = UnityEngine.Random.Range(0, 10);
                // The digit's text serves as the localization key for the name shown.
                CodeNameFields[i].text = LanguageDatabase.GetText(_codes[i].ToString());
                CodeFields[i].text = string.Empty;
            }
        }

        private void Update()
        {
            if (_hide)
            {
                // Deactivation waits for the hide animation to finish.
                if (Animator.IsPlaying == false)
                {
                    SetActive(false);
                }
                return;
            }
        }

        public void ShowPopup(ParentControlUnlocked onDone)
        {
            _prevHitMask = Control.HitMask;
            Control.HitMask = Mask.SetFlagAt(0, LayerMask.NameToLayer("GuiLayer2"), true);
            OnDone = onDone;
            _hide = false;
            enabled = true;
            Animator.Play(0, false, 0.01f);
            Fade.DisableWhenDone = false;
            Fade.In();
            SetActive(true);
        }

        public void Hide()
        {
            Fade.DisableWhenDone = true;
            Fade.Out();
            Animator.Play(0, true, 0f);
            Control.HitMask = _prevHitMask;
            _prevHitMask = -1;
            _hide = true;
        }

        public void OnClick(IGuiClickable sender, WorldPointer pointer)
        {
            if (sender.Name == "close")
            {
                Hide();
                OnDone(false);
                return;
            }
            // Ignores clicks once every digit has been entered.
            if (_position >= _codes.Length) return;
            int button = sender.Name[0].ToDigit();
            if (button == _codes[_position])
            {
                CodeFields[_position].text = sender.Name;

                // Advances, then compares: with three fields showing 4, 7, 2, clicks on 4 and 7
                // only play the click sound, and the click on 2 raises _position to 3 and unlocks.
                if (++_position >= CodeFields.Length)
                {
                    Locked = false;
                    UnlockSound.Play();
                    Hide();
                    OnDone(true);
                }
                else
                {
                    ClickSound.Play();
                }
            }

            else
            {
                // A wrong digit re-enables the menu buttons on the receiver, then plays the fail
                // sound and closes the popup.
                MasageReciver.GetComponent<MenuReceiver>().SetButtons(true);
                FailSound.Play();
                Hide();
                OnDone(false);
            }

        }

        public void OnSubmit(TextInput sender)
        {
        }

        public void OnSnap(ScrollList sender)
        {
        }
    }
}
