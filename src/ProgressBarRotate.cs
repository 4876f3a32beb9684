using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spins the object about its Z axis at speed degrees per second, independent of frame rate.
/// </summary>
public class ProgressBarRotate : MonoBehaviour {

    public float speed = 1f;

    // Use this for initialization
    void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {
        gameObject.transform.Rotate(Vector3.forward * Time.deltaTime * speed);
    }
}
