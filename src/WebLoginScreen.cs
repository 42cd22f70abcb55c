/*
 * Start loads the Initialiser scene at once. OnLogin calls the host page's onPlayPressed
 * JavaScript function.
 */
using UnityEngine;

public class WebLoginScreen : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Application.LoadLevel ("Initialiser");
	}
	
	void OnLogin(){
		Application.ExternalCall ("onPlayPressed", "");
	}
}
