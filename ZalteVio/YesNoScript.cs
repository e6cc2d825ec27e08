using Rapid.Unity.Localization;
using UnityEngine;

public class YesNoScript : MonoBehaviour
{
    public GameObject MessageReciverObj;

    public bool CloseDownload;

    public bool EndBox;

    public GameObject YesText;
    public GameObject NoText;

    /// <summary>
    /// Labels are set on every activation, so they follow a language change made while the box was
    /// hidden.
    /// </summary>
    private void OnEnable()
    {
        if (LanguageDatabase.CurrentLanguageString == "Swedish")
            YesText.GetComponent<TextMesh>().text = "Ja";
        else
            YesText.GetComponent<TextMesh>().text = "Yes";

        if (LanguageDatabase.CurrentLanguageString == "Swedish")
            NoText.GetComponent<TextMesh>().text = "Nej";
        else
            NoText.GetComponent<TextMesh>().text = "No";
    }

    private void Update()
    {
        // Closing waits for Update. Both flags are cleared before deactivating, so the next
        // opening starts fresh.
        if (this.EndBox)
        {
            if (this.CloseDownload)
            {
                this.MessageReciverObj.GetComponent<MenuReceiver>().CloseDownloadWindow();
            }
            this.CloseDownload = false;
            this.EndBox = false;
            base.gameObject.SetActive(false);
        }
    }

    public void OnClickReciver(string Name)
    {
        switch (Name)
        {
        // Only "yes" closes the download window. Every name, known or not, ends the box.
        case "yes":
            this.CloseDownload = true;
            break;
        case "no":
            break;
        }
        this.EndBox = true;
    }
}
