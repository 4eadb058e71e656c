/*
 * Spawns InputPrefab when no object is tagged input_updater. After that, any button press on the
 * active device loads the title_screen scene, replacing the current scene.
 */
using BetterTags;
using InControl;
using UnityEngine;

using UnityEngine.SceneManagement;

public class StoryTestInputListener : MonoBehaviour
{
	 public GameObject InputPrefab;

	// Use this for initialization
	void Start () {
		if (TagSystem.GameObjectForTag ("input_updater") == null) {
			Instantiate (InputPrefab);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	    var device = InputManager.ActiveDevice;

	    if (device.AnyButton.WasPressed)
	    {
	        SceneManager.LoadScene("title_screen", LoadSceneMode.Single);
	    }
	}
}
