/*
 * Builds and drives the row of FieldBox slots where the player assembles an answer. Prepare
 * creates the slots, centres them and places the delete and confirm marks on either side; Insert
 * fills slots in order and enables confirm once the row is full; Confirm joins the pieces and
 * hands them to GameManager, and Delete empties the row. PrepareFree switches to a mode where
 * typed text from BuzzManager fills the third slot and both buttons talk to BuzzManager. SetActive
 * stores the flag that gates the normal-mode buttons.
 */
using System.Collections.Generic;

using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Questions;


using UnityEngine;


public class TextBoxManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start only when empty, so the first manager to start keeps the reference.
    /// </summary>
    public static TextBoxManager Instance;

    public FieldBox         fieldBox_Prefab;

    public Transform        TextBox_NGUI;
    public Transform        TextField;
    public GameObject       deleteMark;
    public GameObject       confirmMark;

    public BoxCollider      middleMark;

    List<FieldBox>          fieldBoxs   = new List<FieldBox >();
    List<string>            subtexts   = new List<string>();

    bool buttonsActive = false;
    bool isFreeMode = false;

    int countSubText;

    void Start()
    {
        if (Instance == null)
        {
            Instance                = this;
        }
    }

    void Awake()
    {
        // The middle collider stays enabled only in TV mode during round index 2.
        if (GameGlobals.currentGameMode != GameplayMode.TV || RoundsManager.Instance.CurrentRound != 2)
        {
            middleMark.enabled = false;
        }
    }

    [HideInInspector] public bool IsTextBoxFull {
        get {
            // Full once the number of inserted pieces equals the slot count set by Prepare.
            return this.subtexts.Count == this.countSubText;
        }
    }

    public int TextBoxWidth {
        get {
            return 100;
        }
    }

    /// <summary>
    /// Ignored in free mode. The nth piece goes into the nth slot, so inserting more pieces than
    /// Prepare created indexes past the slot list and throws.
    /// </summary>
    public void Insert(QuestionSegment questionSegment)
    {
        if (isFreeMode) 
            return;

        subtexts.Add(questionSegment.value);

        fieldBoxs[subtexts.Count - 1].Insert(questionSegment);
        
        if (subtexts.Count > 0)
        {
            deleteMark.transform.GetChild(0).GetComponent<TextBoxButton>().Activate();
        }
        // Confirm is enabled only once every slot holds a piece.
        if (subtexts.Count == countSubText)
        {
            confirmMark.transform.GetChild(0).GetComponent<TextBoxButton>().Activate();
        }
    }

    public void SetValue(string value) 
    {
        if (!isFreeMode) 
            return;

        // Free mode shows typed text only in the third slot, so Prepare must have made at least
        // three.
        fieldBoxs[2].subWord.text = value;
        fieldBoxs[2].subWord.gameObject.SetActive(true);

        if(fieldBoxs[2].subWord.text.Length > 0) {
            confirmMark.transform.GetChild(0).GetComponent<TextBoxButton>().Activate();
        }
        else {
            confirmMark.transform.GetChild(0).GetComponent<TextBoxButton>().Deactivate();
        }
    }

    public void ReturnToKeyboard()
    {
        if (!isFreeMode) 
            return;

        BuzzManager.Instance.ShowInput(fieldBoxs[2].subWord.text);
    }

    /// <summary>
    /// Free mode sends the third slot's text to BuzzManager without checking buttonsActive.
    /// Otherwise the flag is cleared first, so only one confirm goes through per SetActive(true);
    /// pieces "CA" and "T" are sent as "CAT".
    /// </summary>
    public void Confirm()
    {
        if (isFreeMode) {
            BuzzManager.Instance.OnApply(fieldBoxs[2].subWord.text, false);
            return;
        }
        else if (!buttonsActive) {
            return;
        }
        buttonsActive = false;
        string writer = string.Empty;

        foreach (var item in subtexts)
        {
            writer +=  item;
        }

        GameManager.Instance.ValidateGameProgress(writer, false);
    }

    /// <summary>
    /// Free mode dims confirm and reopens input with empty text; normal mode clears every slot but
    /// keeps them for the next inserts.
    /// </summary>
    public void Delete()
    {
        if (isFreeMode) {
            confirmMark.transform.GetChild(0).GetComponent<TextBoxButton>().Deactivate();
            BuzzManager.Instance.ShowInput(string.Empty);
            GameManager.Instance.RemoveSelection();
            return;
        }

        if (!buttonsActive)
            return;

        GameManager.Instance.RemoveSelection();

        foreach (var item in fieldBoxs)
        {
            item.Clear();
        }

        subtexts.Clear();

        deleteMark.transform.GetChild(0).GetComponent<TextBoxButton>().Deactivate();
        confirmMark.transform.GetChild(0).GetComponent<TextBoxButton>().Deactivate();
    }

    /// <summary>
    /// Hides or shows the whole box, including this object, along with the button flag.
    /// </summary>
    public void SetActive(bool active)
    {
        buttonsActive = active;

        TextBox_NGUI.gameObject.SetActive(active);
        gameObject.SetActive(active);
        TextField.gameObject  .SetActive(active);
    }

    public void PrepareFree() {
        // Free mode uses five narrower slots; isFreeMode is set after Prepare because Prepare
        // resets it.
        Prepare(5, 70);
        isFreeMode = true;
        deleteMark.transform.GetChild(0).GetComponent<TextBoxButton>().Activate();
    }

    /// <summary>
    /// Resets free mode, destroys old slots and creates countSubText new ones, which must be at
    /// least one since the first slot's sprite is read. Slots are spaced width plus sprite width
    /// apart, starting at minus half the row span plus 45. Example: 4 slots, width 100, sprite 10:
    /// span 430, slots at -170, -60, 50 and 160.
    /// </summary>
    public void Prepare(int countSubText, float width = 100)
    {
        isFreeMode = false;

        ClearManager();

        this.countSubText   = countSubText;
        

        for (int i = 0; i < countSubText; i++)
        {
            fieldBoxs.Add(Instantiate(fieldBox_Prefab, transform.position, transform.rotation) as FieldBox);
        }

        float boxWidth, spriteWidth;
        
        float  posX = 0.0f;

        boxWidth              = width;

        // Gap size comes from the first slot's child sprite, taken to be the same for every slot
        // made from the prefab.
        UISprite s            = fieldBoxs[0].gameObject.GetComponentInChildren<UISprite>();
        spriteWidth           = s.relativeSize.x * s.transform.localScale.x;

        posX                  = (boxWidth * countSubText) + (spriteWidth * (countSubText - 1));
        posX                  = (posX / -2.0f) + 45;

        for (int idx = 0; idx < fieldBoxs.Count; idx++)
        {
            FieldBox passer             = fieldBoxs[idx];
            passer.transform.parent     = TextBox_NGUI;
            passer.transform.localPosition = new Vector3(posX, 0.0f, 2);
            posX                        += boxWidth + spriteWidth;
        }

        // After the loop posX is one step past the last slot (270 in the example), so the marks
        // sit symmetrically just outside the row.
        deleteMark  .transform.localPosition    = new Vector3(-posX, deleteMark.transform  .localPosition.y, deleteMark.transform  .localPosition.z);
        confirmMark .transform.localPosition    = new Vector3(posX,  confirmMark.transform .localPosition.y, confirmMark.transform .localPosition.z);

	    // The field widens by 200 per slot beyond two, e.g. 1400 for 4 slots.
	    TextField   .localScale                 = new Vector3(1000 + (countSubText - 2) * 200, 264, 1);

        confirmMark .transform.GetChild(0).GetComponent<TextBoxButton>().Deactivate();
        deleteMark .transform.GetChild(0).GetComponent<TextBoxButton>().Deactivate();
    }

    /// <summary>
    /// Destroys the slot objects and empties both lists; countSubText is left until Prepare sets it
    /// again.
    /// </summary>
    public void ClearManager()
    {
        subtexts.Clear();

        foreach (var item in fieldBoxs)
        {
            Destroy(item.gameObject);
        }

        fieldBoxs.Clear();
    }
}
