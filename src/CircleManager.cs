/*
 * Builds and animates a chain of rings from a question's segments and keeps a camera framed on
 * them. GenerateCircles sizes each ring so their diameters add up to a configured width, lays the
 * rings side by side and parents each to the one before, so turning a ring carries every later
 * ring with it. Intro or SemiFinal then pops the rings in, unblocks rotation and starts the game.
 * Update and TrackingCamera follow the visible rings each frame, while AddCollisionDetect and
 * FixedUpdate flip rotation directions when rings touch. PlayEndGame lines the rings up in a row,
 * and ClearManager resets the shared state before the next question, with CircleStatic supplying
 * the tuning values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.GamePlay;
using System.Linq;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.Common;

public class CircleManager : MonoBehaviour {
    /// <summary>
    /// Set in Start only if still null, so the first instance to start keeps it.
    /// </summary>
    public static CircleManager Instance;
    public UILabel ringsSubtitle;
    public BoxCollider BuzzerCollider;
    /// <summary>
    /// Added to the tracking target; MoveToTopAndShrinkCoroutine sets it to (0,-380,0) while shrunk
    /// and back to zero afterwards.
    /// </summary>
    Vector3 cameraOffset = Vector3.zero;
    
    Vector3 backgroundScale;
    Transform background;

    /// <summary>
    /// True while SemiFinal pops a ring in, so TrackingCamera returns early and the camera holds
    /// still during the scale animation.
    /// </summary>
    bool IsTrackingCameraBlock = false;
    /// <summary>
    /// Set by CallBackEndGame; it stops the SemiFinal loop and keeps that loop from reattaching a
    /// detached child ring.
    /// </summary>
    bool IsEndGamePlay = false;
    private bool SemiPerCircleScaleFinish = false;
    /// <summary>
    /// Set to 1 when SemiFinal starts and raised after each ring's display delay.
    /// </summary>
    public int visibleCircles = 0;

    /// <summary>
    /// While true, Update and FixedUpdate skip camera tracking and collision handling; it starts
    /// true and is cleared once the intro finishes.
    /// </summary>
    [HideInInspector]
    public bool IsCircleRotateBlock = true;
    /// <summary>
    /// Gate set outside this class; SemiFinal waits on it both before and after the per-ring delay.
    /// </summary>
    [HideInInspector]
    public bool CanShowNextCircle = true;
    /// <summary>
    /// True during a SemiFinal pop-in; MoveToTopAndShrinkCoroutine waits for it to clear before
    /// re-parenting rings.
    /// </summary>
    private bool isAppearingNewCircle = false;

    [HideInInspector]
    public int CircleOnZeroPosition = 0;

    /// <summary>
    /// Records the layout origin for AddCircle and the background's scale; First throws if the
    /// camera has no child named Background.
    /// </summary>
    void Start () {
        Debug.Log("CircleManager : Start");
        if (Instance == null) {
            Instance = this;
        }
        startPosition = gameObject.transform.position;

        background = CircleCamera.GetComponentsInChildren<Transform>().First(x => x.name == "Background");
        backgroundScale = background.transform.localScale;
    }

    void Update() {
        if (IsCircleRotateBlock || GameManager.Instance.isPause)
            return;
        // The buzzer collider follows the camera at a fixed offset below it: 800 units in TV mode
        // round 2, 5000 otherwise.
        if (GameGlobals.currentGameMode == GameplayMode.TV && RoundsManager.Instance.CurrentRound == 2)
            BuzzerCollider.transform.position = CircleCamera.transform.position + new Vector3(0, -800, 0);
        else
            BuzzerCollider.transform.position = CircleCamera.transform.position + new Vector3(0, -5000, 0);
        TrackingCamera();
    }

    void FixedUpdate() {
        if (IsCircleRotateBlock || GameManager.Instance.isPause)
            return;

        for (int i = 1; i < circles.Count; i++)
            Debug.DrawLine(circles[i - 1].transform.position, circles[i].transform.position);

        // Once a connection is older than 0.01 s, TryToRemoveCollision runs on every fixed step,
        // because timeOfConnectRings is not refreshed. Each run walks two rings further back until
        // DelCollisionDetect clears collisionRing or no ring sits two steps back.
        if (collisionRing != null) {
            if (!IsValidTimeOfConnection())
                TryToRemoveCollision();
        }
    }

    /// <summary>
    /// Widens the box given as max/min by the ring's edges, taken as position plus or minus a
    /// quarter of its local scale; a ring at x=100 with scale 4 spans 99 to 101.
    /// </summary>
    void SetRangeCamera(Circle c, ref Vector3 max, ref Vector3 min) {
        if (c.transform.position.x - c.transform.localScale.x * 0.25f < min.x)
            min.x = c.transform.position.x - c.transform.localScale.x * 0.25f;
        if (c.transform.position.x + c.transform.localScale.x * 0.25f > max.x)
            max.x = c.transform.position.x + c.transform.localScale.x * 0.25f;
        if (c.transform.position.y - c.transform.localScale.y * 0.25f < min.y)
            min.y = c.transform.position.y - c.transform.localScale.y * 0.25f;
        if (c.transform.position.y + c.transform.localScale.y * 0.25f > max.y)
            max.y = c.transform.position.y + c.transform.localScale.y * 0.25f;
    }

    /// <summary>
    /// Centres the camera on the box around every ring whose first child is active. Normally it
    /// moves a deltaTime fraction of the remaining gap each frame, so it eases in: at 60 fps a
    /// 120-unit gap closes by 2 units that frame. pixelPerfectTrack or MoveCirclesInstantly snaps
    /// it instead.
    /// </summary>
    public  void TrackingCamera(bool pixelPerfectTrack = false) {
        if (IsTrackingCameraBlock)
            return;
        Vector3 target = Vector3.zero;

        // min and max go to SetRangeCamera in the opposite order of its parameter names, so max
        // starts at float.MaxValue and collects the smallest edges while min collects the largest.
        // Only their midpoint is used, so the centre comes out the same. With no active ring both
        // stay at the extremes, which cancel, and the target falls on the manager's own position.
        Vector3 max = Vector3.one * float.MaxValue;
        Vector3 min = Vector3.one * float.MinValue;
        max.z = min.z = 0;
        int cc = 0;

        foreach (Circle i in circles) {
            if (i.transform.GetChild(0).gameObject.activeSelf == false)
                continue;
            cc++;
            SetRangeCamera(i, ref min, ref max);
        }
        // With only one active ring, a neighbour (previous, else next) is added to the box so the
        // camera frames two rings.
        if(cc == 1) {
            Circle single = circles.First(x => x.transform.GetChild(0).gameObject.activeSelf == true);
            if(single.previous != null) {
                SetRangeCamera(single.previous, ref min, ref max);
            } else {
                SetRangeCamera(single.next, ref min, ref max);
            }
        }

        Debug.DrawLine(new Vector3(max.x, max.y), new Vector3(max.x, min.y));
        Debug.DrawLine(new Vector3(min.x, min.y), new Vector3(max.x, min.y));
        Debug.DrawLine(new Vector3(min.x, min.y), new Vector3(min.x, max.y));
        Debug.DrawLine(new Vector3(max.x, max.y), new Vector3(min.x, max.y));

        // Bounds are taken relative to the manager before averaging, then the manager's position
        // is added back.
        max -= transform.position;
        min -= transform.position;
        target = (max + min) / 2;
        target = transform.position + target;
        // Only x and y of the target feed the eased motion; the snap path uses the full target
        // plus cameraOffset.
        Vector3 motion = (new Vector3(target.x, target.y, 0) - CircleCamera.transform.position + cameraOffset) * Time.deltaTime;
        if (pixelPerfectTrack || MoveCirclesInstantly)
            CircleCamera.transform.position = target + cameraOffset;
        else
            CircleCamera.transform.Translate(motion);
    }

    /// <summary>
    /// Snaps the camera before the pop-in so it starts on the rings.
    /// </summary>
    public void PlayIntro()
    {
        TrackingCamera(true);
        StartCoroutine(Intro());
    }

    public void PlayIntroSemiFinal()
    {
        IsEndGamePlay = false;
        TrackingCamera(true);
        StartCoroutine(SemiFinal());
    }

    /// <summary>
    /// Reveals rings one at a time from the focused one: it walks back through previous to the
    /// first ring, then jumps to focused.next and walks forward to the end. For A-B-C-D-E with C
    /// focused the order is C, B, A, D, E.
    /// </summary>
    IEnumerator SemiFinal() {
        visibleCircles = 1;
        foreach (Circle circle in circles)  {
            circle.gameObject.SetActive(true);
        }

        IsCircleRotateBlock = false;
        GameManager.Instance.StartGame();

        Circle focused = circles.First( x => x.segmentContent.focused);
        Circle c = focused;
        bool previousEnd = false;
        while (!IsEndGamePlay) {
            isAppearingNewCircle = true;
            c.SetActive(true);
            float targetScale = c.gameObject.transform.localScale.x;
            float tempScale = 0.0001f;
            float stepScale = targetScale / CircleStatic.StepsPopoutRing;
            Transform subRings = null;

            // The child named Ring is the next ring in the chain, since AddCircle gives every ring
            // that name. It moves under CircleContent during the pop so the parent's growing scale
            // leaves it alone, and goes back afterwards unless the game has ended.
            subRings = c.transform.FindChild("Ring");
            if (subRings != null)
                subRings.parent = CircleContent;
            
            c.gameObject.transform.localScale = new Vector3(0, 0, 1);
            c.gameObject.SetActive(true);
            IsTrackingCameraBlock = true;
            IsCircleRotateBlock = true;

            // Grows over StepsPopoutRing frames: for a target of 2 and 4 steps the scale goes
            // 0.5001, 1.0001, 1.5001, 2.0001, then is set to exactly 2.
            while (tempScale < targetScale) {
                tempScale += stepScale;
                c.gameObject.transform.localScale = new Vector3(tempScale, tempScale, 1);
                yield return new WaitForEndOfFrame();
            }
            if (subRings != null && !IsEndGamePlay)
                subRings.parent = c.transform;

            IsTrackingCameraBlock = false;
            IsCircleRotateBlock = false;
            c.gameObject.transform.localScale = new Vector3(targetScale, targetScale, 1);
            isAppearingNewCircle = false;

            // Waits on CanShowNextCircle, then the configured delay, then the gate again, so a
            // gate closed during the delay still holds the next ring back.
            while (!CanShowNextCircle)
                yield return new WaitForEndOfFrame(); 

            yield return new WaitForSeconds(CircleStatic.ShowCircleTimeSemiFinal);

            while (!CanShowNextCircle)
                yield return new WaitForEndOfFrame();
            visibleCircles++;

            if (IsEndGamePlay)
                break;
            
            // previousEnd marks the backward walk as done, so later rings advance by next even
            // though their previous is set.
            if (c.previous != null && !previousEnd) {
                c = c.previous;
            } else if (c.previous == null) {
                if (focused.next != null) {
                    c = focused.next;
                } else {
                    break;
                }
                previousEnd = true;
            } else if (c.next != null) {
                c = c.next;
            } else {
                break;
            }
        }
    }

    /// <summary>
    /// Pops every ring in list order, pausing 0.05 s between rings in round 3 and 0.12 s otherwise,
    /// then lets rotation start and starts the game.
    /// </summary>
    IEnumerator Intro() {
        ringsSubtitle.gameObject.SetActive(false);
        foreach (Circle c in circles)  {
            float targetScale = c.gameObject.transform.localScale.x;
            float tempScale = 0.0001f;
            float stepScale = targetScale / CircleStatic.StepsPopoutRing;
            c.gameObject.transform.localScale = new Vector3(0, 0, 1);
            c.gameObject.SetActive(true);
            while (tempScale < targetScale) {
                tempScale += stepScale;
                c.gameObject.transform.localScale = new Vector3(tempScale, tempScale, 1);
                yield return new WaitForEndOfFrame();
            }
            c.gameObject.transform.localScale = new Vector3(targetScale, targetScale, 1);
            yield return new WaitForSeconds(RoundsManager.Instance.CurrentRound == 3 ? 0.05f : 0.12f);
        }

        IsCircleRotateBlock = false;
        GameManager.Instance.StartGame();
    }

    /// <summary>
    /// Blocks rotation first. A wrong answer from tournament round 2 on only resets the ring
    /// sprites and calls back at once; anything else runs the full line-up animation before the
    /// callback.
    /// </summary>
    public void PlayEndGame(System.Action callback, bool correct)
    {
        IsCircleRotateBlock = true;
        if (GameGlobals.currentGameMode == GameplayMode.Tournament && TournamentManager.Instance.CurrentRound >= 2 && correct == false)
            StartCoroutine(CallBackEndGameTournament(callback));
        else
            StartCoroutine(CallBackEndGame(callback));
    }
    IEnumerator CallBackEndGameTournament(System.Action callback)
    {
        ShuffleList.Each(circles, x => { x.Body.spriteName = Circle.unselectedRing; });
        callback();
        yield break;
    }

    /// <summary>
    /// Lines the rings up in a row centred on the camera and scales them to 2.5, then calls back
    /// and shows the subtitle.
    /// </summary>
    IEnumerator CallBackEndGame(System.Action callback)
    {
        IsEndGamePlay = true;
        // Flattening the hierarchy lets each ring move without dragging the rings after it.
        ShuffleList.Each(circles, x => { x.transform.parent = CircleContent; });

        // Only the first Intruder ring is removed; the loop breaks right after RemoveAt, so the
        // index shift never matters.
        for ( var i = 0; i < circles.Count; i++) {
            if (circles[i].segmentContent.segmentType == Assets.Scripts.GamePlay.Questions.QuestionSegmentType.Intruder) {
                Destroy(circles[i].gameObject);
                circles.RemoveAt(i);
                break;
            }
        }

        foreach (Circle c in circles) {
            c.SetActive(true);
        }
        Vector3[] _destinations = new Vector3[circles.Count];

        Vector3 endScale = new Vector3(2.5f, 2.5f, 2.5f);

        _destinations[0] = new Vector3(CircleCamera.transform.position.x, CircleCamera.transform.position.y, 0);
        // Spacing is five times the first ring's collider radius in local units, ignoring its
        // scale. With 4 rings and radius 50 the spacing is 250, halfDistance is 375, and the slots
        // sit at camera x -375, -125, 125 and 375.
        Vector3 distance = new Vector3(circles[0].transform.GetComponent<SphereCollider>().radius * 5, 0, 0);

        Vector3 halfDistance = Vector3.zero;
        for (var i = 0; i < circles.Count -1; i++) {
            halfDistance += distance;
        }
        halfDistance /= 2f;
        _destinations[0] -= halfDistance;
        // Sorting happens after the row start is fixed and before slots are handed out, so slot i
        // goes to the i-th ring in Circle's sort order.
        circles.Sort();

        for (var i = 1; i < circles.Count; i++) {
            _destinations[i] = _destinations[i - 1] + distance;
        }

        Vector3[] _scaler = new Vector3[circles.Count];
        Vector3[] _velocity = new Vector3[circles.Count];

        for (var i = 0; i < circles.Count; i++) {
            circles[i].Body.spriteName = Circle.unselectedRing;
            // Per-frame steps move position and scale a 1/StepsInEndGameAnimation share of the
            // way; the loop after the animation sets the exact values to drop rounding drift.
            _velocity[i] = ((_destinations[i] - circles[i].transform.position) / CircleStatic.StepsInEndGameAnimation);
            _scaler[i] = (endScale - circles[i].transform.localScale) / CircleStatic.StepsInEndGameAnimation;
            circles[i].Text.transform.localPosition = circles[i].Text.transform.localPosition + new Vector3(0, 0, 0.5f);
        }

        for (var k = 0; k < CircleStatic.StepsInEndGameAnimation; k++) {
            for( var i = 0; i < circles.Count; i++) {
                circles[i].transform.position = circles[i].transform.position + _velocity[i];
                circles[i].transform.localScale = circles[i].transform.localScale + _scaler[i];
            }
            yield return new WaitForEndOfFrame();
        }

        for (var i = 0; i < circles.Count; i++) {
            circles[i].transform.position = _destinations[i];
            circles[i].transform.localScale = endScale;
        }

        CircleOnZeroPosition = 0;
        callback();
        ShowSubtitle();
    }

    /// <summary>
    /// Picture and Empty segments count as special for the subtitle.
    /// </summary>
    bool IsSpecial(Circle circle) {
        return circle.segmentContent.segmentType == QuestionSegmentType.Picture || circle.segmentContent.segmentType == QuestionSegmentType.Empty;
    }

    /// <summary>
    /// Builds a subtitle such as a - b - c from every ring's value in current list order, wrapping
    /// special values in NGUI colour markup; it does nothing when no ring is special.
    /// </summary>
    void ShowSubtitle()
    {
        if (circles.Where(IsSpecial).Count() == 0)
            return;
        string subtitle = string.Empty;

        for (int i = 0; i < circles.Count; i++) {
            if (IsSpecial(circles[i]))
                subtitle += string.Format("[FFFFFF]{0}[-]", circles[i].segmentContent.value);
            else
                subtitle += circles[i].segmentContent.value;
            if (i != circles.Count -1)
                subtitle += " - ";
        }

        ringsSubtitle.text = subtitle;
        ringsSubtitle.gameObject.SetActive(true);
    }

    public int GetCircleCount { get { return circles.Count; } }

    /// <summary>
    /// Resets for a new question: startPosition returns to the origin so AddCircle lays out from
    /// the start. The static ID counter returns to 0 so circlesID matches the list index again,
    /// which UnSelectedLast relies on.
    /// </summary>
    public void ClearManager() {
        foreach(var i in circles) {
            i.Clear();
        }
        circles.Clear();
        selectedSequence.Clear();
        startPosition = gameObject.transform.position;
        Circle.countCircle = 0;
        IsSelectBlock = false;
        IsCircleRotateBlock = true;

    }
    /// <summary>
    /// When true, TrackingCamera snaps instead of easing; set by MoveToTopAndShrinkCoroutine.
    /// </summary>
    bool MoveCirclesInstantly;
    public void MoveToTopAndShrink(bool shrinking)
    {
        StartCoroutine(MoveToTopAndShrinkCoroutine(shrinking));
    }

    /// <summary>
    /// Waits out any SemiFinal pop-in, since that temporarily re-parents a child ring.
    /// </summary>
    IEnumerator MoveToTopAndShrinkCoroutine(bool shrinking)
    {
        while (isAppearingNewCircle)
            yield return new WaitForEndOfFrame();
        MoveCirclesInstantly = shrinking;

        if (shrinking) {
            cameraOffset = new Vector3(0, -380, 0);
            CircleContent.localScale = new Vector3(0.6f, 0.6f, 1);
            TrackingCamera(true);
            ShuffleList.Each(circles, x => { x.transform.parent = CircleContent; });
            // Rings are laid in a row inside CircleContent; each centre advances by 75 times the
            // previous ring's scale plus 75 times its own. Scales 1 and 2 give x = -75 and 150.
            float positionX = -150;
            for (int i = 0; i < circles.Count; i++) {
                positionX += circles[i].transform.localScale.x * 75;
                if (i != 0)
                    positionX += circles[i - 1].transform.localScale.x * 75;
                circles[i].transform.localPosition = new Vector3(positionX, 0, 0);
            }

        } else {
            cameraOffset = new Vector3(0, 0, 0);
            CircleContent.localScale = new Vector3(1, 1, 1);
            TrackingCamera(true);
            // Restoring the hierarchy makes each ring that has a next a child of that next ring.
            ShuffleList.Each(circles, x => { if (x.next != null) x.transform.parent = x.next.transform; });
        }
    }

    public Circle PrefabCircle;
    public Camera CircleCamera;

    #region CircleManagment

    /// <summary>
    /// Focused segments get FocusedScale and others a random scale in the min-max range. All are
    /// then multiplied so the summed diameters equal MaxConnectedDiameterOfRings. With prefab
    /// radius 50 and sizes 2.2, 1.5, 1.5 the total is 520, and a bound of 1100 scales each by about
    /// 2.115.
    /// </summary>
    public void GenerateCircles(Question question)
    {
        float[] sizes  = new float[question.segments.Length];
        float width    = PrefabCircle.GetComponent<SphereCollider>().radius * 2; 
        for (int i = 0; i < question.segments.Length; i++) {
            if (question.segments[i].focused == true) {
                sizes[i] = CircleStatic.FocusedScale;
            } else
                sizes[i] = Random.Range(CircleStatic.MinScaleRing, CircleStatic.MaxScaleRing);
        }

        float totalWidth = 0;
        for(int i = 0; i < question.segments.Length; i++)
            totalWidth += width * sizes[i];

        float maxConnectedMonitorWidth = CircleStatic.MaxConnectedDiameterOfRings;
        float coefScaleConnected = maxConnectedMonitorWidth / totalWidth;

        for (int i = 0; i < question.segments.Length; i++)
            sizes[i] *= coefScaleConnected;

        for (int i = 0; i < question.segments.Length; i ++ ) {
            AddCircle(question.segments[i], sizes[i]);
            if (i > 0) {
                circles[i -1].next  = circles[i];
                circles[i].previous = circles[i - 1];
            }
        }
        // The first ring sits under CircleContent and each later one under its predecessor, so
        // rotations accumulate down the chain.
        circles[0].transform.parent = CircleContent;
        for (int i = 1; i < question.segments.Length; i++) {
            circles[i].transform.parent = circles[i-1].transform;
        }

        float rot = 0;
        for (int i = 0; i < question.segments.Length; i++) {
            // Random.Range(0,10) on ints returns 0 to 9, so odd draws give a negative angle half
            // the time; the magnitude lies between the min and max start rotation.
            float angle = Random.Range(0, 10) % 2 == 1 ? Random.Range(-CircleStatic.MaxStartRotation, -CircleStatic.MinStartRotation) : Random.Range(CircleStatic.MinStartRotation, CircleStatic.MaxStartRotation);
            // rot is minus the sum of this and every earlier angle, the turn the ring inherits
            // through its parents plus its own, and contentTransform is turned by that amount.
            rot -= angle;
            circles[i].transform.Rotate(Vector3.forward, angle);
            circles[i].contentTransform.Rotate(Vector3.forward, rot);
        }
    }

    List<Circle> circles = new List<Circle>();

    /// <summary>
    /// Places each new ring so its centre sits r*s1 + r*s2 from the last one, r being the collider
    /// radius and s1, s2 the two scales. x advances by the radius times the new scale before
    /// placing and again after.
    /// </summary>
    void AddCircle(QuestionSegment segment, float scaleObject) {
        if (circles.Count > 0)
            startPosition.x += circles[circles.Count-1].GetComponent<SphereCollider>().radius * scaleObject;

        Circle circle = Instantiate(PrefabCircle, startPosition, transform.rotation) as Circle;
        // circlesID comes from a static counter that only ClearManager resets.
        circle.circlesID = Circle.countCircle++;
        circles.Add(circle);
        circle.transform.localScale = new Vector3(scaleObject, scaleObject, scaleObject);
        // The name Ring is what SemiFinal looks up to find a ring's child ring.
        circle.gameObject.name = "Ring";
        circle.SetContent(segment);
        if (GameManager.Instance.gType == GameplayType.SemiFinale)
           circle.SetActive(false);
        
        // Rings start inactive; Intro or SemiFinal activates them.
        circle.gameObject.SetActive(false);
        startPosition.x += circle.GetComponent<SphereCollider>().radius * scaleObject;
    }

    public List<int> selectedSequence = new List<int>();
    Vector3 startPosition;
    public Transform CircleContent;

    #endregion

    #region Touch

    [HideInInspector]
    public bool IsSelectBlock;

    public void Selected(int IdCircle) {
        selectedSequence.Add(IdCircle);
    }

    /// <summary>
    /// Treats the last selected ID as an index into circles and expects a non-empty sequence.
    /// </summary>
    public void UnSelectedLast() {
        circles[selectedSequence[selectedSequence.Count - 1]].UnSelect();
        selectedSequence.RemoveAt(selectedSequence.Count - 1);
    }

    public void UnSelectedAll() {
        foreach (var i in circles) {
            i.UnSelect();
        }
        selectedSequence.Clear();
    }

    Circle collision = null;
    Circle collisionRing = null;
    float timeOfConnectRings = 0;

    /// <summary>
    /// Expects two calls per contact, one per ring. The first is stored; the second picks the ring
    /// with the higher circlesID, flips the rotation direction of the ring before it and stamps the
    /// time for FixedUpdate.
    /// </summary>
    public void AddCollisionDetect(Circle c) {
        if (collision != null) {
            if (collision.circlesID > c.circlesID) {
                collision.previous.RotationAngle *= -1;
                collisionRing = collision;
            }else {
                c.previous.RotationAngle *= -1;
                collisionRing = c;
            }
            collision = null;
            timeOfConnectRings = Time.time;
        } else {
            collision = c;
        }
    }

    /// <summary>
    /// Moves two rings back down the chain and flips that ring's direction; near the start of the
    /// chain it does nothing.
    /// </summary>
    public void TryToRemoveCollision() {
        if (collisionRing.previous != null && collisionRing.previous.previous != null) {
            collisionRing = collisionRing.previous.previous;
            collisionRing.RotationAngle *= -1;
        }
    }

    /// <summary>
    /// Only the first 0.01 s after a connection counts as valid.
    /// </summary>
    bool IsValidTimeOfConnection() {
        if (Time.time - timeOfConnectRings < 0.01f) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ends the backward walk that FixedUpdate drives.
    /// </summary>
    public void DelCollisionDetect() {
        collisionRing = null;
    }

    #endregion
}

/// <summary>
/// Each tuning property reads ParametersManager on every access, falling back to the shown default.
/// </summary>
public class CircleStatic {

    /// <summary>
    /// A plain static field rather than a ParametersManager value; pop-ins last this many frames.
    /// </summary>
    public static int StepsPopoutRing = 4;

    #region Config

    public static float MinSpeedRotation { get { return ParametersManager.Instance.getFloat("rings_behaviour_rotationSpeed_min", 0.1f); } }

    public static float MaxSpeedRotation { get { return ParametersManager.Instance.getFloat("rings_behaviour_rotationSpeed_max", 0.4f); } }

    public static float MinStartRotation { get { return ParametersManager.Instance.getFloat("rings_generation_rotation_min", 25f); } }

    public static float MaxStartRotation { get { return ParametersManager.Instance.getFloat("rings_generation_rotation_max", 65f); } }

    public static float MinScaleRing { get { return ParametersManager.Instance.getFloat("rings_generation_scaleRing_min", 1.3f); } }

    public static float MaxScaleRing { get { return ParametersManager.Instance.getFloat("rings_generation_scaleRing_max", 1.8f); } }

    public static float FocusedScale { get { return ParametersManager.Instance.getFloat("rings_generation_scaleRing_focusedMultiplier", 2.2f); } }

    public static float MaxConnectedDiameterOfRings { get { return ParametersManager.Instance.getFloat("rings_generation_boundsRadius", 1100); } }

    public static float ShowCircleTimeSemiFinal { get { return ParametersManager.Instance.getFloat("gameStructure_TV_round3_ringDelay", 4f); } }

    /// <summary>
    /// Fixed at 9 frames for the end-game line-up.
    /// </summary>
    public static int StepsInEndGameAnimation { get { return 9; } }

    #endregion
}
