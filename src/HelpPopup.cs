/*
 * Pages through help or tutorial content, each page a title, a text and an optional picture loaded
 * from Resources. FillPopup resets the popup and builds the pages; MakeTutoPopup, called after it,
 * hides the exit button until the player reaches the last page or moves back to any page but the
 * first. PreviousPage and NextPage move the index and update the counter and buttons, switchPage
 * draws the current page, and hiding the popup unloads unused assets.
 */
using System.Linq;
using UnityEngine;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.IngameManagement;
using System.Collections.Generic;

public class HelpPopup : BasePopup
{
    #region MonoBehaviour Variables

    public UILabel Title;
    public UILabel Description;
    public UILabel DescriptionPicture;
    public UILabel pageCounter;
    public GameObject PreviousButton;
    public GameObject NextButton;
    public GameObject exitButton;
    public GameObject pictureMode;
    public GameObject simpleMode;
    public GameObject navigateButton;
    public GameObject okButton;
    public UITexture picture;


    #endregion

    /// <summary>
    /// Zero-based index into the three parallel page lists, which FillPopup always fills to equal
    /// length.
    /// </summary>
    int pageActual = 0;
    bool tutoPopup;
    List<string> descriptions = new List<string>();
    List<string> titles = new List<string>();
    List<string> textureName = new List<string>();

    string buttonOkLabel = string.Empty;

    public void MakeTutoPopup()
    {
        exitButton.SetActive(false);
        tutoPopup = true;
    }

    #region Popup Overide

    protected override void OnHide()
    {
        UnloadAsset();
        base.OnHide();
    }

    #endregion

    /// <summary>
    /// Content is read as triples of title, description and texture name, so its length must be a
    /// multiple of 3, except for exactly 4 entries. With 4 entries one page is built and the fourth
    /// entry becomes the OK button label. For example, ("T", "D", "", "Got it") gives one text-only
    /// page with an OK button labelled Got it.
    /// </summary>
    public void FillPopup(params string[] Content)
    {
        exitButton.SetActive(true);
        tutoPopup = false;

        titles.Clear();
        textureName.Clear();
        descriptions.Clear();

        pageActual = 0;

        for (int i = 0; i < Content.Length; i += 3)
        {
            titles.Add(Content[i]);
            descriptions.Add(Content[i + 1]);
            textureName.Add(Content[i + 2]);

            if (Content.Length == 4)
                break;
        }

        buttonOkLabel = string.Empty;
        if (textureName.Count < 2 && Content.Length == 4)
        {
            buttonOkLabel = Content[3];
        }

        PreviousButton.SetActive(false);
        if (titles.Count > 1)
        {
            // With several pages the navigation buttons replace the OK button.
            pageCounter.text = "1" + " / " + titles.Count;

            okButton.SetActive(false);
            navigateButton.SetActive(true);
        }
        else
        {
            if (buttonOkLabel != string.Empty)
            {
                okButton.SetActive(true);
                okButton.transform.FindChild("Label").GetComponent<UILabel>().text = buttonOkLabel;
            }
            else
            {
                okButton.SetActive(false);
            }
            navigateButton.SetActive(false);
        }

        switchPage();
        UpdateSizeTitle();

        // Next may have been hidden on the last page of earlier content, so it is shown again.
        NextButton.SetActive(true);
    }

    private void UpdateSizeTitle()
    {
        float maxWidth = 5.5f;
        Vector3 startValue = new Vector3(93, 79, 1);
        if (Title.relativeSize.x < maxWidth)
        {
            Title.transform.localScale = startValue;
        }
        else
        {
            Title.transform.localScale = startValue * (maxWidth / Title.relativeSize.x);
        }
    }

    private void switchPage()
    {
        Title.text = titles[pageActual];

        // An empty texture name means a text-only page; the picture layout and the plain layout
        // use separate description labels.
        if (textureName[pageActual] != string.Empty)
        {
            DescriptionPicture.text = descriptions[pageActual];
            // The as-cast leaves the texture null if the resource is missing or is not a texture.
            picture.mainTexture = Resources.Load("TutorialHelp/" + textureName[pageActual]) as Texture;
            pictureMode.SetActive(true);
            simpleMode.SetActive(false);
            UnloadAsset();
        }
        else
        {
            Description.text = descriptions[pageActual];
            pictureMode.SetActive(false);
            simpleMode.SetActive(true);
        }
    }

    private void PreviousPage()
    {
        // Does nothing on the first page. Otherwise the counter shows the 1-based page, so index 1
        // of 3 pages reads 2 / 3.
        if (pageActual == 0)
        {
            return;
        }
        else
        {
            pageActual -= 1;
            pageCounter.text = (pageActual + 1) + " / " + titles.Count;
            switchPage();

            if (pageActual == 0)
            {
                PreviousButton.SetActive(false);
            }
            else
            {
                if (tutoPopup)
                    exitButton.SetActive(true);
                PreviousButton.SetActive(true);
            }
            NextButton.SetActive(true);
            UpdateSizeTitle();
        }
    }

    private void NextPage()
    {
        if (pageActual == titles.Count - 1)
        {
            return;
        }
        else
        {
            pageActual += 1;
            pageCounter.text = (pageActual + 1) + " / " + titles.Count;
            switchPage();

            // On the last page Next is hidden and, in tutorial mode, the exit button appears.
            if (pageActual == titles.Count - 1)
            {
                if (tutoPopup)
                    exitButton.SetActive(true);

                NextButton.SetActive(false);
            }
            else
            {
                NextButton.SetActive(true);
            }
            PreviousButton.SetActive(true);
            UpdateSizeTitle();
        }
    }

    private void UnloadAsset()
    {
        // Releases assets no longer referenced, such as textures from earlier pages.
        Resources.UnloadUnusedAssets();
    }

}
