/*
 * Opens and closes the records list and shows the button's recording state. Opening or closing may
 * first show an interstitial through the view controller. If one was shown, the action waits 0.5
 * seconds before passing the open state to SmoothMute and then instantiating or destroying the
 * list. The opened list's X button and its back catcher both route back to OnClickXBtn.
 */
using DG.Tweening;
using launchpadunity.Assets.Scripts.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ListRecordsButtonScript : MonoBehaviour {
    public GameObject listViewPrefab;
    public Transform Parent;
    /// <summary>
    /// Holds the single open list instance so that the close path can destroy it.
    /// </summary>
    GameObject currentList = null;
    public GameObject ViewControllerGO;
    public ViewController controller;
    public float scaleTimeInterval = 0.3f;

    public void Animate()
    {
        // The pulse runs only once the record dialog reports its recording as saved.
        if (!ViewControllerGO.GetComponent<ViewController>().RecDialogGO.GetComponent<RecordDialogScript>().isSaved)
            return;

        // Chained tweens pulse the scale through 0.6, 1.2, 0.6, 1.2 and 0.6 and back to 1; at the
        // default 0.3 s per step, the pulse lasts 1.8 s.
        transform.DOScale(0.6f, scaleTimeInterval).OnComplete(() => {
            transform.DOScale(1.2f, scaleTimeInterval).OnComplete(() => {
                transform.DOScale(0.6f, scaleTimeInterval).OnComplete(() => {
                    transform.DOScale(1.2f, scaleTimeInterval).OnComplete(() => {
                        transform.DOScale(0.6f, scaleTimeInterval).OnComplete(() => {
                            transform.DOScale(1f, scaleTimeInterval);
                        });
                    });
                });
            });
        });
    }

    IEnumerator ActionCoroutine(float delaySec, bool isOpening)
    {
        yield return new WaitForSeconds(delaySec);

        controller.SmoothMute(isOpening);
        
        if (isOpening)
        {
            FlurrySDK.Flurry.LogEvent("launchpad. records list btn pressed");
            currentList = Instantiate(listViewPrefab);
            // Passing false keeps the prefab's local layout rather than its world position under
            // the new parent.
            currentList.transform.SetParent(this.Parent, false);
            currentList.transform.Find("X").GetComponent<Button>().onClick.AddListener(OnClickXBtn);
            currentList.GetComponent<BackButtonCatcherScript>().exitAction.AddListener(OnClickXBtn);
        }
        else
        {
            Destroy(currentList);
        }
    }

    public void OnClickRecListBtn()
    {
        if (controller.ShowInterstitial())
        {
            StartCoroutine(ActionCoroutine(0.5f, true));
        }
        else
        {
            StartCoroutine(ActionCoroutine(0, true));
        }
    }

    public void OnClickXBtn()
    {
        if (controller.ShowInterstitial())
        {
            StartCoroutine(ActionCoroutine(0.5f, false));
        }
        else
        {
            StartCoroutine(ActionCoroutine(0, false));
        }
    }

    public void SetRecording(bool isRecording)
    {
        if (isRecording)
        {
            GetComponent<Button>().interactable = false;
            // While recording, clicks are blocked and the icon fades to dark grey over one second;
            // the other branch re-enables the button and fades the icon back to white.
            GetComponentInChildren<Image>().DOColor(new Color(66f / 255f, 66f / 255f, 66f / 255f, 255f / 255f), 1f);
        }
        else
        {
            GetComponent<Button>().interactable = true;
            GetComponentInChildren<Image>().DOColor(new Color(255f / 255f, 255f / 255f, 255f / 255f, 255f / 255f), 1f);
        }
    }
}
