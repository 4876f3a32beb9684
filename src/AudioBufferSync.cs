/*
 * Forwards each audio buffer Unity hands to this object's filter callback to the sound engine of
 * the ViewController cached in Start.
 */
using launchpadunity.Assets.Scripts.View;
using UnityEngine;


public class AudioBufferSync : MonoBehaviour {

	public GameObject viewControllerHolder;
	private ViewController viewController;

	// Use this for initialization
	void Start ()
	{
		viewController = viewControllerHolder.GetComponent<ViewController>();

	}
	
	// Update is called once per frame
	void Update ()
	{
	    
	}

    void OnAudioFilterRead(float[] data, int channels) { 
        // Start may not have run yet, and the engine may be unset, so both are checked.
        if (viewController != null && viewController.soundEngine!=null)
        {
            viewController.soundEngine.OnAudioBufferRead(data, channels);

        }
    }
}
