using Rapid;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using System;
using UnityEngine;

namespace ZalteVio
{
    /// <summary>
    /// Single shared popup. Instance is set in Awake, so ShowPopup works only after that Awake has
    /// run.
    /// </summary>
    public class LanguagePopup : MonoExtended, IGuiEventReciever
    {
        public LanguageDialogDone OnDone;
        
        public EaseAnimator2 Animator;
        public ColorTweener Fade;
        
        public AudioReference SelectSound;
        public AudioReference CancelSound;

        int _prevMask = -1;

        public static LanguagePopup Instance = null;

        public static void ShowPopup(LanguageDialogDone onDone)
        {
            Instance.OnDone = onDone;
            Instance.Show();
        }

        public void Show()
        {
            SetActive(true);
            // Update stays off while showing, so an idle animator cannot deactivate the popup.
            enabled = false;
            Animator.Play(0, false, 0.01f);
            Fade.DisableWhenDone = false;
            Fade.In();
            SetActive(true);

            // Limits GUI hits to the GuiLayer2 layer while open. Hide puts the saved mask back.
            _prevMask = Control.HitMask;
            Control.HitMask = Mask.SetFlagAt(0, LayerMask.NameToLayer("GuiLayer2"), true);
        }

        public void Hide()
        {
            Fade.DisableWhenDone = true;
            Fade.Out();
            Animator.Play(0, true, 0);
            // Update (off since Show) hides the popup once the animation ends.
            enabled = true;
            Control.HitMask = _prevMask;
            _prevMask = -1;
        }

        void Update()
        {
            if (!Animator.IsPlaying)
            {
                SetActive(false);
            }
        }
        
        protected override void Awake()
        {
            base.Awake();
            Instance = this;

            SelectSound.TryInitialize();
            CancelSound.TryInitialize();

            SetActive(false);
        }

        public void OnClick(IGuiClickable sender, WorldPointer pointer)
        {
            switch (sender.Name)
            {
            case "close":
                CancelSound.Play();
                break;
            default:
                // Any name other than "close" is parsed as a SystemLanguage name.
                Rapid.Unity.Localization.LanguageDatabase.CurrentLanguage = Enum<SystemLanguage>.Parse(sender.Name);
                SelectSound.Play();
                break;
            }
            Hide();
            if (OnDone != null)
                OnDone();
            // Cleared after the call, so each showing needs a fresh callback.
            OnDone = null;
            return;
        }

        public void OnSubmit(TextInput sender)
        {
        }

        public void OnSnap(ScrollList sender)
        {
        }
    }
}
