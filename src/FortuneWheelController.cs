/*
 * Drives a spinnable prize wheel. Start reads a 1-based portion index for each slot and a token
 * reward for each of six colours from ParametersManager, then gives every child piece its colour
 * and reward. Update moves the rotation each frame. Velocity decays under a shrinking damper until
 * it drops below 0.5, and then the wheel eases onto a piece centre. It marks the piece under the
 * pointer and ticks when that piece changes. After a spin is locked by IsBlockSpin, it reports the
 * result once to WheelOfFortuneManager, with callbackManager as the guard. While IsBlockCompletely
 * is true, nothing moves and input is ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Common;

public class FortuneWheelController : MonoBehaviour {
	
	private Transform wheel;
	[HideInInspector]
	public bool IsBlockSpin;
	[HideInInspector]
	public bool callbackManager;
	private PieceWheel indicatedPiece;
	private PieceWheel selectedPiece;
	private int countOfPiecesWheel;
	private float currentRotation;
	private float spinVelocity;
	[HideInInspector]
	public bool IsBlockCompletely = true;


	private List<Color> colorsForWheels = new List<Color>();  
	private List<int> pointsForWheels = new List<int>();
	private List<int> defPieceForWheel= new List<int>();

	/// <summary>
	/// Null means no settle angle has been chosen yet. InitSpin clears it so each spin picks a
	/// fresh one.
	/// </summary>
	private float? targetedMiddle;

	private Vector2 oldPosition;

	/// <summary>
	/// Reset to 0.99 by InitSpin, then lowered every spinning frame, so the slowdown grows stronger
	/// over time.
	/// </summary>
	private float velocityDamper = 0.99f;

	private System.DateTime startTime;
	private float startPos;

	
	void Start () {
		selectedPiece = transform.Find("WheelMainPart/SelectedPiece").GetComponent<PieceWheel>();
		wheel = transform.FindChild("WheelMainPart/Wheel");
		countOfPiecesWheel = wheel.GetChildCount();
		Debug.Log (countOfPiecesWheel);
		AddColor(178, 178, 178);
		AddColor(0, 157, 228);
		AddColor(159, 188, 38);
		AddColor(254, 203, 0);
		AddColor(237, 134, 6);
		AddColor(226, 23, 21);
	
		// Reads 16 portion values, so the wheel may have at most 16 child pieces.
		for (int i =0 ;i<16;i++)
		{
			defPieceForWheel.Add(ParametersManager.Instance.getInt("wheel_portion_"+(i+1),0));
		}
	
		for (int i =0 ;i<colorsForWheels.Count;i++)
		{
			pointsForWheels.Add(ParametersManager.Instance.getInt("wheel_reward_token_"+(i+1),0));
		}

		for (int i = 0; i < countOfPiecesWheel; i++)
		{
			// Each portion value must lie between 1 and the colour count (6), because it is used
			// minus one as an index into both lists.
			wheel.GetChild(i).GetComponent<PieceWheel>().Init(colorsForWheels[defPieceForWheel[i]-1], pointsForWheels[defPieceForWheel[i]-1]);
		}
		selectedPiece.Init(Color.white, 0);
		indicatedPiece = wheel.GetChild(0).GetComponent<PieceWheel>();
		indicatedPiece.Indicated (true);
        UpdatePositionOfSelectedPiece();

	}
	
	private void UpdatePositionOfSelectedPiece()
	{
		selectedPiece.transform.position = indicatedPiece.transform.position;
		selectedPiece.transform.rotation = indicatedPiece.transform.rotation;
		selectedPiece.body.color = indicatedPiece.primaryColor;
	}

	// Update is called once per frame
	void Update () {
		if (IsBlockCompletely == true)
			return;

		if (spinVelocity < 0.5f) {
			if (targetedMiddle == null) {
				// Picks the next multiple of 360/N at or above the current angle. For example,
				// with N=16 and 100 degrees: 100/360*16 = 4.44, ceil gives 5, and the target is
				// 112.5.
				targetedMiddle = Mathf.CeilToInt(currentRotation / 360.0f * countOfPiecesWheel) * 360.0f / countOfPiecesWheel;
			}
			currentRotation = Mathf.Lerp (currentRotation, targetedMiddle.Value, 0.06f);
			if (Mathf.Abs(currentRotation - targetedMiddle.Value) < 0.05f)
				spinVelocity = 0;
		} else {
			currentRotation += spinVelocity;
			spinVelocity *= velocityDamper;
            velocityDamper-=0.0001f;
		}
		
		int indicatedPieceIndex;
		// Rounds to the nearest piece centre. C# % keeps the sign, so a negative angle is wrapped
		// into range below.
		indicatedPieceIndex = Mathf.FloorToInt(currentRotation / 360.0f * countOfPiecesWheel + 0.5f) % countOfPiecesWheel;
		
		if (indicatedPieceIndex < 0)
			indicatedPieceIndex += countOfPiecesWheel;
		// Turns the angle index into a child index counted the other way round, offset by a
		// quarter turn. For example, with N=16, index 0 gives (16-0+4)%16 = 4 and index 1 gives 3.
		indicatedPieceIndex = (countOfPiecesWheel - indicatedPieceIndex + countOfPiecesWheel/4) % countOfPiecesWheel;
		
		if (IsBlockSpin == true)
		{
			if(Mathf.Abs(spinVelocity) < 0.09f)
			if(callbackManager == false)
			{
				spinVelocity = 0;
				callbackManager = true;

				// indicatedPiece still holds the piece chosen on the previous frame, because it is
				// replaced only further down.
				WheelOfFortuneManager.Instance.WheelStops(indicatedPieceIndex, indicatedPiece.tokenValue);
			}
		}
		
		
		indicatedPiece.Indicated (false);

		PieceWheel newPiece = wheel.GetChild(indicatedPieceIndex).GetComponent<PieceWheel>();

		// The tick plays only on frames where the pointer crosses into a different piece.
		if (indicatedPiece != newPiece)
		{
			if (SoundsManager.Instance.isSoundOn)
				AudioSource.PlayClipAtPoint(WheelOfFortuneManager.Instance.tickSound, Vector3.zero);
		}

		indicatedPiece = newPiece;
		
		indicatedPiece.Indicated (true);
		
		
		wheel.rotation = Quaternion.Euler (new Vector3 (0, 0, currentRotation));
		
		UpdatePositionOfSelectedPiece ();
	}
	
	void AddColor(float r, float g, float b) {
		colorsForWheels.Add(new Color(r/255.0f, g/255.0f, b/255.0f, 1.0f));
	}
	
	private bool ShouldBlockSpin() {
		// A spin is also refused while an intro or outro animation is playing.
		return IsBlockSpin || IntroOutroAnimation.AnimationBeingPlayed;
	}
	
	public void Spin()
	{
		if (IsBlockCompletely == true)
			return;
		if (ShouldBlockSpin())
			return;

		TopHUD.Instance.helpButton.enabled = false;
        InitSpin();

		WheelOfFortuneManager.Instance.BlockSpin ();
	}
	
	private void InitSpin()
	{
		if (IsBlockCompletely == true)
			return;

		velocityDamper = 0.99f;
		spinVelocity = WheelOfFortuneManager.SpinButtonValue;
		targetedMiddle = null;
	}
	
	
	
	
	private Vector2 GetRelativePosition() {
		return UICamera.currentTouch.pos;
	}
	
	/// <summary>
	/// Returns the unsigned angle between the vectors, made negative when the Y of their cross
	/// product, taken in the XZ plane, is below zero.
	/// </summary>
	private float DiffAngle(Vector2 newV, Vector2 oldV ) {
		float angle = Vector2.Angle (newV, oldV);
		
		Vector3 a = new Vector3 (newV.x, 0, newV.y);
		Vector3 b = new Vector3 (oldV.x, 0, oldV.y);
		
		float side = Vector3.Cross (a, b).y;
		
		if (side < 0) {
			return -angle;
		} else {
			return angle;
		}
	}
	
	void OnPress (bool pressed) {
		if (IsBlockCompletely == true)
			return;

		if (ShouldBlockSpin())
			return;
		TopHUD.Instance.helpButton.enabled = false;
        if (pressed) {
			oldPosition = GetRelativePosition();
			// Pressing stops the wheel under the finger and records the time and Y position for
			// the release check.
			spinVelocity= 0;
			startTime = System.DateTime.Now;
			startPos = UICamera.currentTouch.pos.y;
		} else {
            float deltaSeconds = (float)(System.DateTime.Now-startTime).TotalSeconds;
            // Only vertical travel counts. For example, 300 px in 0.4 s is 750 px/s.
            float deltaPos =  Mathf.Abs(UICamera.currentTouch.pos.y - startPos);
            InitSpin();
            Debug.Log(deltaPos / deltaSeconds);
            // InitSpin has already loaded the fixed SpinButtonValue, so swipe speed only decides
            // whether to spin, not how fast. Slower releases zero the velocity and the wheel just
            // settles.
            if (deltaPos / deltaSeconds > 500) {
                WheelOfFortuneManager.Instance.BlockSpin ();
            } else {
                spinVelocity = 0;
            }
        }
	}
}
