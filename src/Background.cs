/*
 * Stretches the attached GUITexture over the whole camera view at start by setting a camera-sized
 * inset centred on its position.
 */
using UnityEngine;

public class Background : MonoBehaviour {
    GUITexture back;
    public Camera cam;
    public Vector3 scale;

	void Start () {
        back = GetComponent<GUITexture>();
        //pixel inset center
        Rect rect = new Rect(-cam.pixelWidth / 2, -cam.pixelHeight / 2, cam.pixelWidth, cam.pixelHeight);

        back.pixelInset = rect;
	}
}
