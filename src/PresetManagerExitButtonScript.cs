/*
 * Closes the preset manager panel and turns off the smooth mute. If an interstitial ad was shown,
 * this happens after 0.5 s; otherwise there is no delay.
 */
using System.Collections;
using launchpadunity.Assets.Scripts.View;
using UnityEngine;

public class PresetManagerExitButtonScript : MonoBehaviour
{
	public ViewController ViewController;
	public GameObject ParentPanel;

	private IEnumerator ActionCoroutine(float delaySec)
	{
		yield return new WaitForSeconds(delaySec);
		ParentPanel.SetActive(false);
        ViewController.SmoothMute(false);
	}

	public void Click()
	{

        var haveShown = ViewController.ShowInterstitial();

        if (haveShown)
        {
            StartCoroutine(ActionCoroutine(0.5f));
        }
        else
        {
            StartCoroutine(ActionCoroutine(0f));
        }
	}
}
