using UnityEngine;
using Alsatix.Networking;

public class InitialLoadingScreen : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		// Hands straight off to the title screen as soon as this scene starts.
		NetworkManager.LoadLevel("title_screen");
	}
}
