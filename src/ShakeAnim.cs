/*
 * Shakes the object left and right for timeAnim seconds after Shake is called, then returns it to
 * the position recorded in Start.
 */
using UnityEngine;

public class ShakeAnim : MonoBehaviour {

    public float speed = 1;
    public float amount = 1;

    private Vector3 oldPos;
    private float shakeTimeElapsed;

    public float timeAnim = 1;

	void Start () {
        oldPos = transform.position;
	}

    public void Shake() {
        
        this.gameObject.SetActive(true);
        shakeTimeElapsed = timeAnim;
    }

	// Update is called once per frame
	void Update () {
        if (shakeTimeElapsed > 0)
        {
            // x swings by up to amount around the start x, while y and z keep their current
            // values.
            transform.position = new Vector3(oldPos.x + Mathf.Sin(Time.time * speed) * amount,
                    this.transform.position.y,
                    this.transform.position.z);
            shakeTimeElapsed -= Time.deltaTime;
        } else {
            this.transform.position = oldPos;
        }
	}
}
