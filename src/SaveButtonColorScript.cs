/*
 * Switches the attached Image between savedColor and normalColor, which defaults to white,
 * according to the saved state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SaveButtonColorScript : MonoBehaviour {

    public Color savedColor;
    public Color normalColor = Color.white;

    public void SetColorMode(bool isSaved)
    {
        this.GetComponent<Image>().color = (isSaved) ? savedColor : normalColor;
    }

	void Start () {
		
	}
	
	void Update () {
		
	}
}
