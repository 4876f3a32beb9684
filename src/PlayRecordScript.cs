/*
 * Plays the AudioSource on this object when OnPlayBtnPress is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayRecordScript : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    public void OnPlayBtnPress()
    {
        gameObject.GetComponent<AudioSource>().Play();
    }
}
