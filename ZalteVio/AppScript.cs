using Rapid;
using Rapid.Unity;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using System;
using UnityEngine;

/// <summary>
/// Shows up to three app panels from a four-entry list. They scroll with arrows, a drag area or a
/// scroll bar, and "link:" messages open store pages.
/// </summary>
public class AppScript : MonoBehaviour
{
    public struct AppData
    {
        public string AppName;
        public string InfoText1;
        public string InfoText2;
        public string InfoText3;
        public Sprite AppTexture;
        public string DownloadUrl;
        public string DownloadTexture;
        public string DownloadText;
    }

    public Camera ScoundCamera;

    public Camera MainCamera;

    public Transform Slider;

    public GameObject[] AppInfo;

    public Sprite TempSprite1;

    public Sprite TempSprite2;

    public Sprite TempSprite3;

    /// <summary>
    /// Rebuilt in Start with exactly four entries. ChangeTextLanguage writes indexes 0 to 3
    /// directly.
    /// </summary>
    public AppData[] AppList;

    /// <summary>
    /// Index of the list entry shown in the top panel. The arrow cases keep it between 0 and
    /// AppInfo.Length minus 3.
    /// </summary>
    public int CurrentId;

    public GameObject PublisherText;

    public GameObject MoreAppsText;

    public float YPosition;

    private void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        this.ScoundCamera.gameObject.SetActive(true);
        // Must come before ChangeTextLanguage, which writes into these four entries. Fields not
        // set there stay null.
        this.AppList = new AppData[4];
        this.ChangeTextLanguage();
        // Panel i gets entry i, so AppInfo must not hold more panels than AppList's four entries.
        // Renaming child 1 to the URL makes its click message the store link.
        for (int i = this.CurrentId; i < this.AppInfo.Length; i++)
        {
            (this.AppInfo[i].transform.FindChild("AppName").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].AppName;
            (this.AppInfo[i].transform.FindChild("Info Text").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].InfoText1;
            (this.AppInfo[i].transform.FindChild("Info Text2").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].InfoText2;
            (this.AppInfo[i].transform.FindChild("Info Text3").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].InfoText3;
            (this.AppInfo[i].transform.FindChild("Download text").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].DownloadText;
            (this.AppInfo[i].transform.FindChild("AppTexture").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = this.AppList[i].AppTexture;
            this.AppInfo[i - this.CurrentId].transform.GetChild(1).gameObject.name = this.AppList[i].DownloadUrl;
        }
        // Hidden until opened. Start runs only once, so texts set here stay until
        // ChangeTextLanguage rewrites them.
        base.gameObject.SetActive(false);
    }

    private void Update()
    {
    }

    /// <summary>
    /// Message is the clicked object's name, as forwarded by SimpelButton.
    /// </summary>
    public void OnClickReciver(string Message)
    {
        switch (Message)
        {
        case "App-info text":
            base.transform.FindChild("More Apps Part").gameObject.SetActive(false);
            base.transform.FindChild("App-info Part").gameObject.SetActive(true);
            break;
        case "More apps text":
            base.transform.FindChild("More Apps Part").gameObject.SetActive(true);
            base.transform.FindChild("App-info Part").gameObject.SetActive(false);
            break;
        case "btn_info_close":
            base.gameObject.SetActive(false);
            break;
        // Touch only: mouse drags do not move the slider here. The pixel delta is turned into world
        // units through MainCamera, and its sign is flipped.
        case "Backside":
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    Vector2 deltaPosition = Input.GetTouch(0).deltaPosition;
                    this.Slider.position += new Vector3(0f, -deltaPosition.y * this.MainCamera.orthographicSize * 2f / this.MainCamera.pixelHeight, 0f);
                }
            }
            // Keeps the slider within local y -1.5 to 1.5.
            if (this.Slider.localPosition.y < -1.5f)
            {
                this.Slider.localPosition = new Vector3(this.Slider.localPosition.x, -1.5f, this.Slider.localPosition.z);
            }
            else if (this.Slider.localPosition.y > 1.5f)
            {
                this.Slider.localPosition = new Vector3(this.Slider.localPosition.x, 1.5f, this.Slider.localPosition.z);
            }
            // y = 2.75 + (3 - (s + 1.5)) * 1.3 - 3.875 * i. At s = 1.5, panel 0 sits at 2.75. At s
            // = -1.5 it sits at 6.65. Panels stay 3.875 apart.
            for (int i = 0; i < this.AppInfo.Length; i++)
            {
                this.AppInfo[i].transform.localPosition = new Vector3(this.AppInfo[i].transform.localPosition.x, 2.75f + (3f - (this.Slider.localPosition.y + 1.5f)) * 1.3f - 3.875f * i, this.AppInfo[i].transform.localPosition.z);
            }
            break;
        }
        // The slider follows the pointer's world y. The first touch wins over the mouse position.
        case "ScrollBar":
        {
            if (Input.touches.Length != 0)
            {
                float y = this.MainCamera.ScreenToWorldPoint(Input.touches[0].position).y;
                this.Slider.position = new Vector3(this.Slider.position.x, y, this.Slider.position.z);
            }
            else
            {
                float y = this.MainCamera.ScreenToWorldPoint(Input.mousePosition).y;
                this.Slider.position = new Vector3(this.Slider.position.x, y, this.Slider.position.z);
            }
            // Same clamp as the drag case, applied after jumping to the pointer.
            if (this.Slider.localPosition.y < -1.5f)
            {
                this.Slider.localPosition = new Vector3(this.Slider.localPosition.x, -1.5f, this.Slider.localPosition.z);
            }
            else if (this.Slider.localPosition.y > 1.5f)
            {
                this.Slider.localPosition = new Vector3(this.Slider.localPosition.x, 1.5f, this.Slider.localPosition.z);
            }
            for (int i = 0; i < this.AppInfo.Length; i++)
            {
                this.AppInfo[i].transform.localPosition = new Vector3(this.AppInfo[i].transform.localPosition.x, 2.75f + (3f - (this.Slider.localPosition.y + 1.5f)) * 1.3f - 3.875f * i, this.AppInfo[i].transform.localPosition.z);
            }
            break;
        }
        case "DownArrow":
            // Advances only while three panels still fit after the step.
            if (this.CurrentId + 3 < this.AppInfo.Length)
            {
                this.CurrentId++;
            }
            // Then re-derives the slider from CurrentId, as UpArrow does.
            if (this.Slider.localPosition.y > -1.5f)
            {
                // With four entries the divisor is 1: CurrentId 0 gives 1.5 (top) and CurrentId 1
                // gives -1.5 (bottom). The formula needs more than three entries, or the divisor
                // is zero.
                this.Slider.localPosition = new Vector3(this.Slider.localPosition.x, (this.AppList.Length - 3f - this.CurrentId) / (this.AppList.Length - 3) * 3f - 1.5f, -0.01f);
            }
            // Panels follow the slider as the drag and the scroll bar place them, each at its own y.
            for (int i = 0; i < this.AppInfo.Length; i++)
            {
                this.AppInfo[i].transform.localPosition = new Vector3(this.AppInfo[i].transform.localPosition.x, 2.75f + (3f - (this.Slider.localPosition.y + 1.5f)) * 1.3f - 3.875f * i, this.AppInfo[i].transform.localPosition.z);
            }
            break;
        case "UpArrow":
            // Steps back only above 0, then re-derives the slider from the new CurrentId.
            if (this.CurrentId > 0)
            {
                this.CurrentId--;
                this.Slider.localPosition = new Vector3(this.Slider.localPosition.x, (this.AppList.Length - 3f - this.CurrentId) / (this.AppList.Length - 3) * 3f - 1.5f, -0.01f);
            }
            if (this.Slider.localPosition.y < 1.5f)
            {
                this.Slider.localPosition = new Vector3(this.Slider.localPosition.x, (this.AppList.Length - 3f - this.CurrentId) / (this.AppList.Length - 3) * 3f - 1.5f, -0.01f);
            }
            // Panels follow the slider as the drag and the scroll bar place them, each at its own y.
            for (int i = 0; i < this.AppInfo.Length; i++)
            {
                this.AppInfo[i].transform.localPosition = new Vector3(this.AppInfo[i].transform.localPosition.x, 2.75f + (3f - (this.Slider.localPosition.y + 1.5f)) * 1.3f - 3.875f * i, this.AppInfo[i].transform.localPosition.z);
            }
            break;
        default:
        {
            // Replace strips every "link:" in the message, not only the leading one.
            if (Message.StartsWith("link:"))
            {
                Application.OpenURL(Message.Replace("link:", string.Empty));
                return;
            }
            // Names with no case and no link prefix are only logged.
            Debug.Log("Unhandled gui event " + Message);
            break;
        }
        }
    }

    /// <summary>
    /// Only "English" and "Swedish" fill the list. Any other language leaves the previous texts,
    /// which are null on the first call.
    /// </summary>
    public void ChangeTextLanguage()
    {
        if (LanguageDatabase.CurrentLanguageString == "English")
        {
            this.PublisherText.GetComponent<TextMesh>().text = "Publisher:";
            this.MoreAppsText.GetComponent<TextMesh>().text = "More Apps:";
            this.AppList[0].AppName = "Movie app";
            this.AppList[0].InfoText1 = "This is a perfect app for children 2-6 year. ";
            this.AppList[0].InfoText2 = "The app includes both movies and games.";
            this.AppList[0].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesMovie&hl=en";
            this.AppList[0].DownloadText = "Free";
            this.AppList[0].AppTexture = this.TempSprite1;
            this.AppList[1].AppName = "Book app";
            this.AppList[1].InfoText1 = "An exciting  book app for Toddlers ";
            this.AppList[1].InfoText2 = "with stories, games and movies.";
            this.AppList[1].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesBook&hl=en";
            this.AppList[1].DownloadText = "Free";
            this.AppList[1].AppTexture = this.TempSprite2;
            this.AppList[2].AppName = "Movie app";
            this.AppList[2].InfoText1 = "This is a perfect app for children 2-6 year.";
            this.AppList[2].InfoText2 = "The app includes both movies and games";
            this.AppList[2].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesMovie&hl=en";
            this.AppList[2].DownloadText = "Free";
            this.AppList[2].AppTexture = this.TempSprite1;
            this.AppList[3].AppName = "Book app";
            this.AppList[3].InfoText1 = "An exciting books for Toddlers with";
            this.AppList[3].InfoText2 = "stories, games and movies.";
            this.AppList[3].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesBook&hl=en";
            this.AppList[3].DownloadText = "Free";
            this.AppList[3].AppTexture = this.TempSprite2;
        }
        else if (LanguageDatabase.CurrentLanguageString == "Swedish")
        {
            this.PublisherText.GetComponent<TextMesh>().text = "Utgivare:";
            this.MoreAppsText.GetComponent<TextMesh>().text = "Flera Appar:";
            this.AppList[0].AppName = "Film-app";
            this.AppList[0].InfoText1 = "En perfekt barnfilms-app för 2-6 åringar.";
            this.AppList[0].InfoText2 = "Appen innehåller både filmer och spel.";
            this.AppList[0].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesMovie&hl=se";
            this.AppList[0].DownloadText = "Gratis";
            this.AppList[0].AppTexture = this.TempSprite1;
            this.AppList[1].AppName = "Pekboks-app";
            this.AppList[1].InfoText1 = "En spännande pekboks-app som ";
            this.AppList[1].InfoText2 = "innehåller både sagor, spel och filmtrailer.";
            this.AppList[1].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesBook&hl=se";
            this.AppList[1].DownloadText = "Gratis";
            this.AppList[1].AppTexture = this.TempSprite2;
            this.AppList[2].AppName = "Film-app";
            this.AppList[2].InfoText1 = "En perfekt barnfilms-app för 2-6 åringar.";
            this.AppList[2].InfoText2 = "Appen innehåller filmer och spel.";
            this.AppList[2].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesMovie&hl=se";
            this.AppList[2].DownloadText = "Gratis";
            this.AppList[2].AppTexture = this.TempSprite1;
            this.AppList[3].AppName = "Pekboks-app";
            this.AppList[3].InfoText1 = "En spännande pekbok med";
            this.AppList[3].InfoText2 = "sagor, spel och filmtrailers.";
            this.AppList[3].DownloadUrl = "link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesBook&hl=se";
            this.AppList[3].DownloadText = "Gratis";
            this.AppList[3].AppTexture = this.TempSprite2;
        }
        // Panel k shows entry CurrentId + k, so CurrentId 1 shows entries 1 to 3. This needs three
        // panels and CurrentId no higher than 1.
        for (int i = this.CurrentId; i < this.CurrentId + 3; i++)
        {
            (this.AppInfo[i - this.CurrentId].transform.FindChild("AppName").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].AppName;
            (this.AppInfo[i - this.CurrentId].transform.FindChild("Info Text").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].InfoText1;
            (this.AppInfo[i - this.CurrentId].transform.FindChild("Info Text2").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].InfoText2;
            (this.AppInfo[i - this.CurrentId].transform.FindChild("Info Text3").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].InfoText3;
            (this.AppInfo[i - this.CurrentId].transform.FindChild("Download text").GetComponent(typeof(TextMesh)) as TextMesh).text = this.AppList[i].DownloadText;
            (this.AppInfo[i - this.CurrentId].transform.FindChild("AppTexture").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = this.AppList[i].AppTexture;
            this.AppInfo[i - this.CurrentId].transform.GetChild(1).gameObject.name = this.AppList[i].DownloadUrl;
        }
    }

    public void OnClick()
    {
        Debug.Log("KOM IN");
    }
}
