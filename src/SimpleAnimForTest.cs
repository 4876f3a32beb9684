using UnityEngine;

/// <summary>
/// Spins its object about the X axis at 300 degrees per second.
/// </summary>
public class SimpleAnimForTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.right * Time.deltaTime * 300f);
    }
}
