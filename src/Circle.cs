/*
 * One ring of the question layout, holding one QuestionSegment. On Start it draws a random spin
 * speed and direction, then fills its label or picture by segment type. FixedUpdate spins the ring
 * and counter-rotates its Body so the content stays upright. Click either appends the segment to
 * the player's typed answer or selects the ring through CircleManager and GameManager. Collision
 * callbacks report overlap with the buzzer collider to BuzzManager, and contacts with
 * non-neighbour rings to CircleManager. SetContent must run before Start, because FillRing reads
 * segmentContent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.GamePlay.IngameManagement;

public class Circle : MonoBehaviour, IComparable<Circle>
{
    /// <summary>
    /// Lazily filled by contentTransform; the child is looked up by name until it is found.
    /// </summary>
    private Transform contentTransform_;
    [HideInInspector]
    public const string unselectedRing = "Ring";
    [HideInInspector]
    public const string selectedRing = "RingGlow";
    public UISprite Body;
    public UITexture Picture;
    public UILabel Text;
    public UIButtonMessage ButtonMessage;
    [HideInInspector]
    public int circlesID;
    /// <summary>
    /// Neighbouring rings; collisions with them are not reported to CircleManager.
    /// </summary>
    [HideInInspector]
    public Circle previous;
    [HideInInspector]
    public Circle next;
    [HideInInspector]
    public QuestionSegment segmentContent;

    /// <summary>
    /// Keeps a ring from being added or selected twice until UnSelect clears it.
    /// </summary>
    private bool isUsed = false;
    public float RotationAngle;

    public static int countCircle = 0;

    /// <summary>
    /// Transform of the internal content of circle
    /// currently EM is assigned to that in runtime.
    /// </summary>
    [HideInInspector]
    public Transform contentTransform
    {
        get
        {
            if (contentTransform_ == null)
            {
                contentTransform_ = transform.FindChild("Body");
            }
            return contentTransform_;
        }
    }
    // Use this for initialization
    void Start()
    {
        SetRotationSpeed();
        FillRing();
    }


    /// <summary>
    /// Compares circles on the basis of their order property.
    /// </summary>
    /// <param name="obj">Circle to compare with</param>
    /// <returns>Sign indicating the order relation of the result. </returns>
    public int CompareTo(Circle obj)
    {
        // Orders by the segment's order value; both rings need segmentContent set.
        return this.segmentContent.order.CompareTo(obj.segmentContent.order);
    }

    /// <summary>
    /// Hides the intenal content of circle from its appearance.
    /// </summary>
    /// <param name="active"></param>
    public void SetActive(bool active)
    {
        // Hides the content and the click target but keeps the ring itself, so rotation and
        // collisions continue.
        contentTransform.gameObject.SetActive(active);
        ButtonMessage.gameObject.SetActive(active);
    }


    public void SetContent(QuestionSegment segment)
    {
        segmentContent = segment;
    }

    public void Clear()
    {
        Destroy(gameObject);
    }


    private void SetRotationSpeed()
    {
        //Init
        RotationAngle = UnityEngine.Random.Range(CircleStatic.MinSpeedRotation, CircleStatic.MaxSpeedRotation);
        // Range(0, 10) on ints yields 0 to 9; the five odd values reverse the direction, so half
        // the rings spin each way.
        RotationAngle = RotationAngle * (UnityEngine.Random.Range(0, 10) % 2 == 1 ? -1 : 1);
    }

    void FillRing()
    {
        switch (segmentContent.segmentType)
        {
            case QuestionSegmentType.Normal:
                Text.text = segmentContent.value;
                Text.gameObject.SetActive(true);
                break;
            case QuestionSegmentType.Intruder:
                Text.text = segmentContent.value;
                Text.gameObject.SetActive(true);
                break;
            // The picture name stays in Text.text, where it sets the label scale below, but the
            // label is not activated.
            case QuestionSegmentType.Picture:
                Text.text = segmentContent.value;
                StartCoroutine(LoadTextureforRing());
                break;
            case QuestionSegmentType.Empty:
                Text.text = string.Empty;
                Text.gameObject.SetActive(true);
                break;
            default:
                break;
        }

        //DEFECT FIX:  1001098463::Rings dimensions change in Panoramic Mode in Tablet
        switch (this.Text.text.Length)
        {
            case 1: this.Text.gameObject.transform.localScale = new Vector3(300, 300, 1); break;
            case 2: this.Text.gameObject.transform.localScale = new Vector3(250, 250, 1); break;
            case 3: this.Text.gameObject.transform.localScale = new Vector3(200, 200, 1); break;
            case 4: this.Text.gameObject.transform.localScale = new Vector3(150, 150, 1); break;
            case 5: this.Text.gameObject.transform.localScale = new Vector3(130, 130, 1); break;
            default: this.Text.gameObject.transform.localScale = new Vector3(110, 110, 1); break;
        }

    }

    private IEnumerator LoadTextureforRing()
    {
        string textureName = segmentContent.value;

        // In tournaments with a link for this name, the cached texture is used, otherwise it is
        // downloaded and cached. A failed download leaves the picture unset.
        if (GameGlobals.currentGameMode == GameplayMode.Tournament && NetworkManager.Instance.CurrentlyRunningTournament != null && NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks != null && NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks.ContainsKey(textureName) && NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName] != null)
        {
            Texture picTex = GameGlobals.GetSetCachedPicture(NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName]);
            if (picTex != null)
            {
                Picture.mainTexture = picTex;
            }
            else
            {
                WWW loader = new WWW(NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName]);
                yield return loader;
                if (loader.error == null)
                {
                    Picture.mainTexture = GameGlobals.GetSetCachedPicture(NetworkManager.Instance.CurrentlyRunningTournament.PicturesLinks[textureName], loader.texture);
                }
                loader.Dispose();
            }
        }
        else
        {
            // original from gamedatapackage
            string path = GameGlobals.PicturesSavePath + "/";
            // Outside tournaments, a PNG under PicturesSavePath is tried first, with a bundled
            // resource under Question/Images as the fallback.
            string newpath = GameGlobals.PicturesSavePath + "/" + textureName + ".png";
            WWW loader = new WWW("file:///" + newpath);
            yield return loader;
            if (loader.error == null)
            {
                Picture.mainTexture = loader.texture;
            }
            else Picture.mainTexture = Resources.Load("Question/Images/" + textureName) as Texture;
            loader.Dispose();

        }
        // Activated whether or not a texture was found.
        Picture.gameObject.SetActive(true);
    }
    /// <summary>
    /// On the click, the ring content is added to the TextBox.
    /// </summary>
    private void Click()
    {
        // In non-tournament round index 2, a tap only appends the text to the player's answer,
        // once per ring. It never selects the ring, even when the player is not answering.
        if (GameGlobals.currentGameMode != GameplayMode.Tournament && RoundsManager.Instance.CurrentRound == 2)
        {
            if (BuzzManager.Instance.PlayerAnswering && isUsed == false)
            {
                BuzzManager.Instance.AddRingContent(this.segmentContent.value);
                this.isUsed = true;
            }
            return;
        }
        // Otherwise, each ring can be selected once, and not while CircleManager blocks selection.
        if (isUsed == true || CircleManager.Instance.IsSelectBlock)
        {
            return;
        }
        isUsed = true;
        CircleManager.Instance.Selected(this.circlesID);
        this.Body.spriteName = selectedRing;
        GameManager.Instance.SelectedRing(this.segmentContent);
    }



    /// <summary>
    /// Restores the plain sprite and lets the ring be used again.
    /// </summary>
    public void UnSelect()
    {
        Body.spriteName = unselectedRing;
        isUsed = false;
    }
    /// <summary>
    /// Ring Rotation.
    /// </summary>
    void FixedUpdate()
    {
        if (CircleManager.Instance.IsCircleRotateBlock || GameManager.Instance.isPause)
        {
            return;
        }

        // Rotates once per physics step, so the speed depends on the fixed timestep.
        transform.Rotate(Vector3.forward, RotationAngle);
        var rotation = transform.rotation.eulerAngles;
        // Negating z counter-rotates the Body. Example: with the ring at 30 degrees, the Body's
        // local angle is -30, so it stays upright in the world.
        rotation.z *= -1;
        contentTransform.transform.localRotation = Quaternion.Euler(rotation);
    }

    void OnCollisionStay(Collision collisionInfo)
    {
        float maxpower = 0;
        foreach (ContactPoint contact in collisionInfo.contacts)
        {
            // Takes whichever of the two colliders is not the buzzer and reports overlap while
            // that ring's Body is visible. Each such contact adds 0.01, so several contacts
            // outpace BuzzManager's decay.
            Collider myPart = contact.otherCollider.name=="BuzzCollider"?contact.thisCollider :contact.otherCollider;
            if (contact.otherCollider.name == "BuzzCollider" || contact.thisCollider.name == "BuzzCollider")
            {
                if (myPart.GetComponent<Circle>().Body.gameObject.activeInHierarchy)
                {
                    BuzzManager.Instance.ReportOverlap();
                }
            }

        }
    }
    
    void OnCollisionEnter(Collision col)
    {
        Circle collisionObj = col.gameObject.GetComponent<Circle>();
        // Only contacts with non-neighbour rings are counted by CircleManager.
        if (collisionObj != previous && collisionObj != next)
        {
            CircleManager.Instance.AddCollisionDetect(collisionObj);
        }
    }

    void OnCollisionExit(Collision col)
    {
        Circle collisionObj = col.gameObject.GetComponent<Circle>();
        // Mirrors OnCollisionEnter so CircleManager's count drops when such a contact ends.
        if (collisionObj != previous && collisionObj != next)
        {
            CircleManager.Instance.DelCollisionDetect();
        }
    }

 
}
