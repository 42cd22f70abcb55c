using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Wheel fortune edit.
/// </summary>
[ExecuteInEditMode]
public class WheelFortuneEdit : MonoBehaviour {
    /// <summary>
    /// prefab piece contain all info and animation response to a piece wheel.
    /// </summary>
    public GameObject prefabPieceWheel;

    public bool rebuildWheel = false;
    
    private BoxCollider _boxCollider = null;

    private BoxCollider boxCollider
    {
        get
        {
            if (_boxCollider == null)
            {
                _boxCollider = GetComponent<BoxCollider>();
            }
            return _boxCollider;
        }

    }

    /// <summary>
    /// number of pieces of wheel.
    /// </summary>
    public int numberOfPiece = 16;
    /// <summary>
    /// radius of wheel.
    /// </summary>
    public float radius = 150;

    /// <summary>
    /// colors contains all colors to fill up wheel fortune.
    /// </summary>
    private List<Color> colorsForWheels = new List<Color>();

    // Use this for initialization
    void Start()
    {
        // Outside the Unity editor the component disables itself, so no wheel is rebuilt in a
        // player build.
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
        {
            this.enabled = false;
        }
    }


    /// <summary>
    /// Adds the color.
    /// </summary>
    /// <param name="r">The red component.</param>
    /// <param name="g">The green component.</param>
    /// <param name="b">The blue component.</param>
    void AddColor(float r, float g, float b)
    {
        colorsForWheels.Add(new Color(r / 255.0f, g / 255.0f, b / 255.0f));
    }


    // Update is called once per frame
    void Update()
    {
        // Reset first so one tick of the flag triggers exactly one rebuild.
        if (rebuildWheel == true)
        {
            rebuildWheel = false;
            GenerateWheel();
        }
    }

    /// <summary>
    /// Generates the wheel.
    /// </summary>
    private void GenerateWheel()
    {
        // Clean must run first: it refills the colour list that the loop indexes with a modulo,
        // which would divide by zero on an empty list.
        Clean();

        Vector3 orgPosition = Vector3.up * radius;

        float? pieceHeight = null;

        Transform wheelPart = transform.FindChild("Wheel");
        GameObject piece = null;

        for (int i = 0; i < numberOfPiece; i++)
        {
            piece = GameObject.Instantiate(prefabPieceWheel, transform.position, Quaternion.identity) as GameObject;
            piece.transform.parent = wheelPart;

            // Colours repeat when there are more slices than colours; slice values are 100 +
            // index, e.g. 100 to 115 for 16 slices.
            piece.GetComponent<PieceWheel>().Init(colorsForWheels[i % colorsForWheels.Count], 100 + i);

            piece.transform.localScale = Vector3.one;
            piece.transform.localPosition += orgPosition;

            if (pieceHeight == null)
            {
                // The sprite height is read once from the first slice; with zero slices it stays
                // null and the collider line below throws.
                pieceHeight = (piece.transform.FindChild("Body").GetComponent<UISprite>().GetAtlasSprite().outer.height);  // Take a sample from the first object.
            }

            piece.transform.FindChild("Body").GetComponent<UISprite>().depth = -2;
            piece.transform.FindChild("Body").GetComponent<UISprite>().type = UISprite.Type.Sliced;
            piece.transform.FindChild("Coin").GetComponent<UISprite>().depth = +3;
            // Each slice is rotated by 360/n degrees times its index around the wheel centre, e.g.
            // 22.5° steps for 16 slices.
            piece.transform.RotateAround(transform.position, Vector3.forward, (360.0f / numberOfPiece) * i);
        }

        // Create SelectedPiece
        piece = GameObject.Instantiate(prefabPieceWheel, transform.position, Quaternion.identity) as GameObject;
        // The selection marker is parented to the wheel root, not to "Wheel"; Clean removes the
        // earlier one.
        piece.transform.parent = transform;

        piece.transform.FindChild("Body").localScale = new Vector3(240, 125, 1);
        piece.transform.FindChild("Body").GetComponent<UISprite>().spriteName = "wof_mainpartofwhell";
        piece.transform.FindChild("Body").GetComponent<UISprite>().depth = +1;
        GameObject.DestroyImmediate(piece.transform.FindChild("Coin").gameObject);
        GameObject.DestroyImmediate(piece.transform.FindChild("Label").gameObject);
        piece.name = "SelectedPiece";

        piece.transform.localScale = Vector3.one;

        // Collider spans the radius plus two slice heights on each axis, e.g. 150 + 2*40 = 230 for
        // a 40-pixel sprite.
        this.boxCollider.size = new Vector3(radius + 2 * pieceHeight.Value, radius + 2 * pieceHeight.Value, 1);
    }

    /// <summary>
    /// Clean wheel for generate new one.
    /// </summary>
    void Clean()
    {
        colorsForWheels.Clear();

        // Yelow - Blue - Green - Gray - Red - Orange 
        AddColor(254, 203, 0);
        AddColor(0, 157, 228);
        AddColor(159, 188, 38);
        AddColor(178, 178, 178);
        AddColor(226, 23, 21);
        AddColor(237, 134, 6);

        AddColor(254, 203, 0);
        AddColor(159, 188, 38);
        AddColor(0, 157, 228);
        AddColor(159, 188, 38);
        AddColor(225, 23, 21);
        AddColor(237, 134, 6);

        AddColor(254, 203, 0);
        AddColor(159, 188, 38);
        AddColor(0, 157, 228);
        AddColor(225, 23, 21);

        Transform wheelPart = transform.FindChild("Wheel");

        // Always removes child 0 because DestroyImmediate shifts the remaining children down at
        // once.
        while (wheelPart.GetChildCount() > 0)
        {
            GameObject.DestroyImmediate(wheelPart.GetChild(0).gameObject);
        }
        while (transform.FindChild("SelectedPiece") != null)
        {
            GameObject.DestroyImmediate(transform.FindChild("SelectedPiece").gameObject);
        }
    }
}
