/*
 * Editor helper that rebuilds the loading wheel when rebuildWheel is ticked in the inspector. It
 * runs in edit mode, disables itself on any platform other than the Windows or macOS editor,
 * clears the old pieces and lays out numberOfPiece copies of the prefab in a circle.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LoadingPopupEdit : MonoBehaviour
{
    public GameObject prefabElement;
    public bool rebuildWheel = false;
    public int numberOfPiece = 16;
    public float radius = 150f;

    void Start()
    {
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
        {
            enabled = false;
            return;
        }
    }

    void Update()
    {
        if (rebuildWheel)
        {
            rebuildWheel = false;
            GenerateWheel();
        }
    }

    void GenerateWheel()
    {
        Clean();

        Vector3 pointToPlace = Vector3.up * radius;
        float? scaleItem;
        scaleItem = null;
        var parent = transform.FindChild("Progressbar/Wheel");

        GameObject obj = null;
        for (int i = 0; i < numberOfPiece; i++)
        {
            obj = (GameObject)Instantiate(prefabElement, transform.position, Quaternion.identity);

            obj.transform.parent = parent;
            obj.transform.localScale = Vector3.one * 40;
            obj.transform.localPosition += pointToPlace;

            if (!scaleItem.HasValue)
                scaleItem = obj.GetComponentInChildren<UISprite>().GetAtlasSprite().outer.height;
            // Each piece starts radius above the centre and is rotated around it by 360/n times
            // its index, so 16 pieces sit 22.5 degrees apart.
            obj.transform.RotateAround(transform.position, Vector3.forward, (360f / numberOfPiece) * i);
        }

    }
    void Clean()
    {
        var parent = transform.FindChild("Progressbar/Wheel");
        while (parent.GetChildCount() > 0)
        {
            // DestroyImmediate removes the child at once, so index 0 always names the next
            // remaining one.
            DestroyImmediate(parent.GetChild(0).gameObject);
        }
    }
}
