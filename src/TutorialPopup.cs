/*
 * Runs a paged tutorial popup. FillUp picks the child named "<section>Step", gathers its pages
 * sorted by name and shows the first one. Next and Previous then update the counter, title, button
 * label and, for section 1, page-view analytics. Going past the last page runs the optional
 * callback, sends a tag and closes the popup with Ok. TutorialPopupPage2 loops a hand tween across
 * a row of rings, lighting each ring in turn and making the final button glow.
 */
using Assets.Scripts.GamePlay.Globals;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialPopup : BasePopup {

    List<TutorialPopupPage> pages;
    List<string> titles;
    string endPageButton;
    Action callbackOnLastPage;
    public UILabel pageCounter;
    public UILabel Title;
    public GameObject PreviousButton;
    public GameObject NextButton;
    int actualPage;
    int section;

    public void FillUp(int section, List<string> titles, string endPageButton,Action callbackOnLastPage = null) {

        this.section = section;
        this.titles = titles;
        this.endPageButton = endPageButton;
        this.callbackOnLastPage = callbackOnLastPage;

        // Section 1 looks for a child named "1Step".
        GameObject parent = transform.FindChild(section + "Step").gameObject;

        // Passing true includes inactive pages, which are all hidden until shown.
        pages = new List<TutorialPopupPage>(parent.GetComponentsInChildren<TutorialPopupPage>(true));
        // The order is by name string, so "Page10" sorts before "Page2".
        pages.Sort((TutorialPopupPage x, TutorialPopupPage y) => {
            return x.name.CompareTo(y.name);
        });

        // A refilled popup starts again at its first page.
        actualPage = 0;
        pages[actualPage].ShowPage();
        pageCounter.text = "1 / " + pages.Count;

        PreviousButton.gameObject.SetActive(false);

        // titles needs an entry for every page index, since UpdateSizeTitle indexes it by
        // actualPage.
        UpdateSizeTitle();
    }

    void Start() {
        // If Start runs before FillUp has set section to 1, no page-0 tag is sent.
        HandleStats();
        NextButton.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern("IDS_BTN_POPUP_HELP_NEXT");
    }

    void NextPage() {
        pages[actualPage].HidePage();
        actualPage++;
        if (actualPage < pages.Count) {
            pages[actualPage].ShowPage();
            pageCounter.text = (actualPage + 1) + " / " + pages.Count;
        }
        else {
            // Past the end, actualPage stays at pages.Count and the return skips the stats, title
            // and button updates until the next FillUp.
            if (callbackOnLastPage != null) {
                callbackOnLastPage();
            }
            //clicked Play
            ATInternet.Instance.HitTag("tuto::jouer-tuto");
            Ok();
            return;
        }

        HandleStats();
        UpdateSizeTitle();

        // With 3 pages, index 2 shows the endPageButton text key instead of "next".
        if (actualPage == pages.Count - 1) {
            NextButton.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern(endPageButton);
        }
        else {
            NextButton.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern("IDS_BTN_POPUP_HELP_NEXT");
        }

        PreviousButton.gameObject.SetActive(true);

    }


    void UpdateSizeTitle() {
        Title.text = Helpers.LocalizePattern(titles[actualPage]);
        // Titles wider than 5.5 shrink proportionally, so a relativeSize.x of 11 halves the base
        // scale to (46.5, 39.5, 1).
        float maxSize = 5.5f;
        Vector3 localScale = new Vector3(93, 79, 1);
        if (Title.relativeSize.x < maxSize) {
            Title.transform.localScale = localScale;
        }
        else {

            Title.transform.localScale = localScale * (maxSize / Title.relativeSize.x); //diviser
        }

    }

    void PreviousPage() {
        pages[actualPage].HidePage();
        // The index is clamped at 0, so going back from the first page re-shows that page.
        actualPage = (actualPage - 1) < 0 ? 0 : (actualPage - 1);
        NextButton.GetComponentInChildren<UILabel>().text = Helpers.LocalizePattern("IDS_BTN_POPUP_HELP_NEXT");
        UpdateSizeTitle();
        if (actualPage >= 0) {
            pages[actualPage].ShowPage();
            pageCounter.text = (actualPage + 1) + " / " + pages.Count;
        }

        if (actualPage == 0) {
            PreviousButton.gameObject.SetActive(false);
        }

        HandleStats();
    }

    void HandleStats() {
        // Only section 1 is tracked, and only its pages 0 to 2 send a tag.
        if (section != 1) return;
        switch (actualPage) {
            case 0:
                ///Popup help page 1
                ATInternet.Instance.HitTag("tuto::aide-1");
                break;
            case 1:
                ///Popup help page 2
                ATInternet.Instance.HitTag("tuto::aide-2");
                break;
            case 2:
                ///Popup help page 3
                ATInternet.Instance.HitTag("tuto::aide-3");
                break;
        }
    }
}

public class TutorialPopupPage : MonoBehaviour {

    public virtual void ShowPage() {
        gameObject.SetActive(true);
    }

    public void HidePage() {
        gameObject.SetActive(false);
    }
}


/// <summary>
/// Rings and fields are paired by index, and the last ring is the Play button, whose field is never
/// used.
/// </summary>
class TutorialPopupPage2 : TutorialPopupPage {

    public List<GameObject> Rings;
    public List<GameObject> fields;
    public TweenPosition Hand;

    public int IndexRing;
    public override void ShowPage() {
        gameObject.SetActive(true);
        Hand.Reset();
        IndexRing = 0;
        // Every ring except the last goes back to "Ring" and has its field hidden.
        for (int i = 0; i < Rings.Count - 1; i++) {
            Rings[i].GetComponentInChildren<UISprite>().spriteName = "Ring";
            fields[i].SetActive(false);
        }
        Hand.position = new Vector3(-26.0f, 0f, -3f);
        Hand.from = Hand.transform.localPosition;
        // The hand aims 59 units below the first ring and 2 units nearer in z.
        Hand.to = Rings[IndexRing].transform.localPosition - new Vector3(0f, 59f, 2f);

        // Each finished leg lights the target and then starts the next leg. With 3 rings, the hand
        // visits rings 0, 1 and 2, with ring 2 glowing as a button. IndexRing then reaches 3, so
        // the hand returns to the start point. After that return leg nothing is lit, IndexRing
        // becomes 4 and resets to 0, and the loop repeats.
        Hand.onFinished = delegate(UITweener tween) {
            Vector3 newPos = Vector3.zero;

            if (IndexRing == Rings.Count - 1) {//Last value Play button
                // The yes or no flavour is kept: a name containing "yes" becomes
                // "button_glow_yes", and any other becomes "button_glow_no".
                Rings[IndexRing].GetComponentInChildren<UISprite>().spriteName = "button_glow_" + (Rings[IndexRing].GetComponentInChildren<UISprite>().spriteName.Contains("yes") ? "yes" : "no");
                StartCoroutine(BlingGlow(Rings[IndexRing].GetComponentInChildren<UISprite>(), 0.25f));
            }
            else if (IndexRing < Rings.Count) {
                Rings[IndexRing].GetComponentInChildren<UISprite>().spriteName = "RingGlow";
                fields[IndexRing].SetActive(true);
            }

            IndexRing++;

            if (IndexRing == Rings.Count) {
                newPos = new Vector3(-26.0f, 0f, -3f);
            }
            else if (IndexRing == Rings.Count+1) {
                IndexRing = 0;
            }

            if (IndexRing < Rings.Count) {
                newPos = Rings[IndexRing].transform.localPosition - new Vector3(0f, 59f, 2f);
            }

            Hand.from = Hand.transform.localPosition;
            Hand.to = newPos;
            Hand.Reset();
            Hand.Play(true);

        };
        Hand.Play(true);
    }

    /// <summary>
    /// After secOfGlow seconds, "button_glow_yes" reverts to "yes_button", and the rings are
    /// cleared so the next loop starts dark.
    /// </summary>
    IEnumerator BlingGlow(UISprite button, float secOfGlow)
    {
        yield return new WaitForSeconds(secOfGlow);

        button.spriteName = (button.spriteName.Contains("yes") ? "yes" : "no") + "_button";//revert button

        for (int i = 0; i < Rings.Count-1; i++) {
            Rings[i].GetComponentInChildren<UISprite>().spriteName = "Ring";
            fields[i].SetActive(false);
        }
    }
}
