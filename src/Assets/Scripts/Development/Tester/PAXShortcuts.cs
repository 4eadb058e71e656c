using UnityEngine;

public class PAXShortcuts : MonoBehaviour
{
	public KeyCode Code;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		CheckForQuit ();
	}

	void CheckForQuit() {
		// Quits when Code is pressed. Application.Quit does nothing inside the editor.
		if (Input.GetKeyDown (Code)) {
			Application.Quit();
		}
	}
}
