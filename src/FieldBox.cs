/*
 * One slot of the answer row, showing a piece of the question as text or as a picture. Insert
 * keeps the segment and shows it by type: Normal and Intruder show their text, Empty shows a
 * question mark, and Picture sets the text without activating the label and starts a coroutine
 * that loads the image. ShowSubWord later swaps a picture for its text, and Clear empties the slot
 * for reuse.
 */
using System.Collections.Generic;

using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.GamePlay;

using UnityEngine;

public class FieldBox : MonoBehaviour
{
    public UITexture   picture;
    public UILabel      subWord;

    QuestionSegment segmentContent;

    /// <summary>
    /// The segment is stored because ShowSubWord and the loading coroutine read it later, so Insert
    /// must run before either.
    /// </summary>
    public void Insert(QuestionSegment segmentContent)
    {
        this.segmentContent = segmentContent;

        switch (segmentContent.segmentType)
        {
            case QuestionSegmentType.Normal:
            {
                subWord.text    = segmentContent.value;
                subWord.gameObject.SetActive(true);
                break;
            }
            
            case QuestionSegmentType.Intruder:
            {
                subWord.text = segmentContent.value;
                subWord.gameObject.SetActive(true);
                break;
            }

            case QuestionSegmentType.Picture:
            {
                subWord.text = segmentContent.value;
                StartCoroutine(LoadTextureforTextBox());
                break;
            }
            
            case QuestionSegmentType.Empty:
            {
                subWord.text = "?";
                subWord.gameObject.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// For a picture segment the image is hidden before the label holding the segment value is
    /// shown; other types only make the label visible.
    /// </summary>
    public void ShowSubWord()
    {
        switch (segmentContent.segmentType)
        {
            case QuestionSegmentType.Picture:
                {
                    picture.gameObject.SetActive(false);
                    break;
                }
        }
        subWord.gameObject.SetActive(true);
    }

    /// <summary>
    /// Image source order: in a tournament with a link for this name, the cached texture or a
    /// download; otherwise a PNG under PicturesSavePath, falling back to Resources under
    /// Question/Images. The picture is shown at the end whatever the outcome, keeping its previous
    /// texture if the download failed.
    /// </summary>
    private System.Collections.IEnumerator LoadTextureforTextBox()
    {
        var textureName = segmentContent.value;

        // Each level is null-checked before the dictionary is indexed by the segment value.
        if (GameGlobals.currentGameMode == GameplayMode.Tournament && NetworkManager.Instance.CurrentlyRunningTournament != null &&
            NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks != null && NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks.ContainsKey(textureName) &&
            NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName] != null)
        {
            // The one-argument call returns the cached texture for the link, or null when none is
            // stored yet.
            Texture picTex = GameGlobals.GetSetCachedPicture(NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName]);
            if (picTex != null)
            {
                picture.mainTexture = picTex;
            }
            else
            {
                WWW loader = new WWW(NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName]);
                // Waits until the download ends; the loader is disposed below whether or not it
                // succeeded.
                yield return loader;

                if (loader.error == null)
                {
                    // Two-argument call stores the downloaded texture so later boxes reuse it, and
                    // answers the one cached.
                    picture.mainTexture = GameGlobals.GetSetCachedPicture(NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName], loader.texture);
                }
                loader.Dispose();
            }

        }
        else
        {
            string newpath = GameGlobals.PicturesSavePath + "/" + textureName + ".png";
            // Builds a file URL so the same WWW loader can read the local save folder.
            WWW loader = new WWW("file:///" + newpath);
            yield return loader;
            if (loader.error == null)
            {
                picture.mainTexture = loader.texture;
            }
            else
            {
                picture.mainTexture = Resources.Load("Question/Images/" + textureName) as Texture;
            }
            loader.Dispose();
        }

        picture.gameObject.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Empties text and texture and hides both views so the slot can take another segment.
    /// </summary>
    public void Clear()
    {
        subWord.text = string.Empty;
        subWord.gameObject.SetActive(false);
        picture.gameObject.SetActive(false);
        picture.mainTexture = null;
    }
}
