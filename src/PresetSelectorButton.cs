/*
 * A preset selector button that first tries to show an interstitial ad and then invokes a
 * UnityEvent set in the Inspector. While the ViewController is recording, it greys out and does
 * nothing.
 */
using System.Collections;
using launchpadunity.Assets.Scripts.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class PresetSelectorButton : MonoBehaviour
{
	public UnityEvent action;
	public Image arrowImg;
	public Image iconImg;
	public Text txt;
    public Button button;
    public ViewController ViewController;


    /// <summary>
    /// Over one second, fades the arrow, icon and text to dark grey (0x42 per channel) and disables
    /// the button while recording. When not recording, it fades them back to white.
    /// </summary>
    public void SetRecording(bool isRecording)
    {
        if (isRecording)
        {
            button.interactable = false;
            arrowImg.DOColor(new Color(0x42 / 255f, 0x42 / 255f, 0x42/255f, 1f), 1);
            iconImg.DOColor(new Color(0x42 / 255f, 0x42 / 255f, 0x42 / 255f, 1f), 1);
            txt.DOColor(new Color(0x42 / 255f, 0x42 / 255f, 0x42 / 255f, 1f), 1);
        }
        else
        {
            button.interactable = true;
            arrowImg.DOColor(new Color(1, 1, 1, 1f), 1);
            iconImg.DOColor(new Color(1, 1, 1, 1f), 1);
            txt.DOColor(new Color(1, 1, 1, 1f), 1);
        }
    }

	private IEnumerator ActionInvokeCor()
	{
		yield return new WaitForSeconds(0.5f);
		action.Invoke();
	}

	/// <summary>
	/// If an ad was shown, the action runs 0.5 s later with no press animation. Otherwise it runs
	/// after a 0.1 s shrink-and-back. In the ad path, recording is checked when pressed; in the
	/// other path, it is checked after the animation.
	/// </summary>
	public void PressBtn()
	{
        
        var haveShown = ViewController.ShowInterstitial();

        if (haveShown)
        {
            if (ViewController.isRecording)
            {
                return;
            }
            if (action != null)
            {
                StartCoroutine(ActionInvokeCor());
            }
        }
        else
        {
            var imageToScale = transform;
            imageToScale.DOScale(0.95f, 0.1f).SetLoops(2, LoopType.Yoyo).onComplete = () =>
            {
                if (ViewController.isRecording)
                {
                    return;
                }
                
                if (action != null)
                {
                    action.Invoke();
                }
            };
        }
    }
}
