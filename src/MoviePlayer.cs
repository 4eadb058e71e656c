/*
 * Loops the movie texture on the renderer's material and plays its soundtrack through MovieAudio.
 * Pressing any button on the active input device loads the title screen.
 */
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MoviePlayer : MonoBehaviour
{

    public Renderer MovieRenderer;
    public AudioSource MovieAudio;
	
    // Use this for initialization
	void Start ()
	{
	    var movie = MovieRenderer.sharedMaterial.mainTexture as MovieTexture;
	    movie.loop = true;
	    var clip = movie.audioClip;

        movie.Play();
        MovieAudio.clip = clip;
        MovieAudio.Play();
	}
	
	// Update is called once per frame
	void Update ()
	{
	    var inputDevice = InputManager.ActiveDevice;
	    if (inputDevice.AnyButton)
        {
            SceneManager.LoadScene("title_screen");
	    }
	}
}
