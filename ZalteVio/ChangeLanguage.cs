using Rapid;
using System;
using UnityEngine;

/// <summary>
/// One per language button. Language must be a SystemLanguage name such as "English" or "Swedish",
/// because the click parses it.
/// </summary>
public class ChangeLanguage : MonoBehaviour
{
    public GameObject AppObject;

    public GameObject Logo;

    public GameObject ParentPopup;

    public GameObject MenuReciver;

    public Sprite LogoSprite;

    public string Language;

    public GameObject Text1;

    public GameObject Text2;

    public GameObject UrlText1;

    public GameObject UrlText2;

    public GameObject infoText;

    public GameObject ZalteVioText;

    public GameObject Publisher;

    public GameObject DownloadText;

    public GameObject ProcentText;

    public GameObject MovieName;

    public GameObject MovieNummber;

    public GameObject StoppText;

    public GameObject Skip;

    public GameObject DownloadInformationText;

    public GameObject AppInfoText;

    public GameObject CancellDownloadTextSV;

    public GameObject CancellDownloadTextEN;

    public string SysLang;

    /// <summary>
    /// The button for the active language shows its logo and its cancel text. The other buttons are
    /// greyed to 0.7.
    /// </summary>
    private void Start()
    {
        if (Rapid.Unity.Localization.LanguageDatabase.CurrentLanguageString == this.Language)
        {
            (this.Logo.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = this.LogoSprite;
            if (this.Language == "Swedish")
            {
                // The Swedish layout moves the download info text to local y -10. The English
                // layout uses 0.
                this.DownloadInformationText.transform.localPosition = new Vector3(this.DownloadInformationText.transform.localPosition.x, -10f, this.DownloadInformationText.transform.localPosition.z);
                this.CancellDownloadTextSV.SetActive(true);
                this.CancellDownloadTextEN.SetActive(false);
            }
            else
            {
                this.DownloadInformationText.transform.localPosition = new Vector3(this.DownloadInformationText.transform.localPosition.x, 0f, this.DownloadInformationText.transform.localPosition.z);
                this.CancellDownloadTextEN.SetActive(true);
                this.CancellDownloadTextSV.SetActive(false);
            }
        }
        else
        {
            base.gameObject.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f, 1f);
        }
        this.SysLang = Application.systemLanguage.ToString();
    }

    private void Update()
    {
        // Another button may switch the language at any time, so greying is rechecked each frame.
        // Buttons tinted 0.3 are left as they are.
        if (Rapid.Unity.Localization.LanguageDatabase.CurrentLanguageString != this.Language && base.gameObject.GetComponent<SpriteRenderer>().color != new Color(0.3f, 0.3f, 0.3f, 1f))
        {
            base.gameObject.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f, 1f);
        }
    }

    private void OnMouseDown()
    {
        // Acts only when the language actually changes.
        if (Rapid.Unity.Localization.LanguageDatabase.CurrentLanguageString != this.Language)
        {
            // Set first so that ChangeTextLanguage and updatemoviestatus below read the new
            // language.
            Rapid.Unity.Localization.LanguageDatabase.CurrentLanguage = Enum<SystemLanguage>.Parse(this.Language);
            (this.Logo.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = this.LogoSprite;
            base.gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
            // These sizes are the same whichever language is picked.
            this.DownloadText.GetComponent<TextMesh>().characterSize = 5f;
            this.Text1.GetComponent<TextMesh>().characterSize = 5f;
            this.Text2.GetComponent<TextMesh>().characterSize = 6.6f;
            this.infoText.GetComponent<TextMesh>().characterSize = 7.5f;
            this.UrlText1.GetComponent<TextMesh>().characterSize = 8f;
            this.UrlText2.GetComponent<TextMesh>().characterSize = 8f;
            this.ZalteVioText.GetComponent<TextMesh>().characterSize = 7.5f;
            this.Publisher.GetComponent<TextMesh>().characterSize = 7.5f;
            this.DownloadText.GetComponent<TextMesh>().characterSize = 4.7f;
            this.ProcentText.GetComponent<TextMesh>().characterSize = 6.7f;
            this.DownloadInformationText.GetComponent<TextMesh>().characterSize = 4.7f;
            this.AppInfoText.GetComponent<TextMesh>().characterSize = 7.5f;
            this.StoppText.GetComponent<TextMesh>().characterSize = 4f;
            this.Skip.GetComponent<TextMesh>().characterSize = 4f;
            if (this.Language == "Swedish")
            {
                this.DownloadInformationText.transform.localPosition = new Vector3(this.DownloadInformationText.transform.localPosition.x, -10f, this.DownloadInformationText.transform.localPosition.z);
                this.CancellDownloadTextSV.SetActive(true);
                this.CancellDownloadTextEN.SetActive(false);
            }
            else
            {
                this.DownloadInformationText.transform.localPosition = new Vector3(this.DownloadInformationText.transform.localPosition.x, 0f, this.DownloadInformationText.transform.localPosition.z);
                this.CancellDownloadTextSV.SetActive(false);
                this.CancellDownloadTextEN.SetActive(true);
            }
            // AppObject is optional. Without it, only the menu status is refreshed.
            if (this.AppObject)
            {
                this.AppObject.GetComponent<AppScript>().ChangeTextLanguage();
            }
            this.MenuReciver.GetComponent<MenuReceiver>().updatemoviestatus();
        }
    }
}
