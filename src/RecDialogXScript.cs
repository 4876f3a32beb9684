using launchpadunity.Assets.Scripts.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Handles the close button of the record dialog. When pressed with a saved recording, it closes
/// through onClickCustom, waiting 0.5 seconds first if an interstitial was shown. With an unsaved
/// recording, it asks the record dialog to show its warning instead. As a dialog listener,
/// confirming runs the same delayed close, while declining only logs an analytics event.
/// </summary>
public class RecDialogXScript : MonoBehaviour, IPointerDownHandler, IDDialogListener {

    public UnityEvent onClickCustom;
    public GameObject recDialogGO;
    public ViewController ViewController;

    public void OnPositiveDD() {
        FlurrySDK.Flurry.LogEvent("record. exit dialog pressed YES");
        if (ViewController.ShowInterstitial())
        {
            StartCoroutine(ActionCoroutine(0.5f));
        }
        else
        {
            StartCoroutine(ActionCoroutine(0));
        }
    }

    public void OnNegativeDD()
    {
        FlurrySDK.Flurry.LogEvent("record. exit dialog pressed NO");
    }

    IEnumerator ActionCoroutine(float delaySec)
    {
        yield return new WaitForSeconds(delaySec);
        onClickCustom.Invoke();
    }

    /// <summary>
    /// Reacts on pointer down rather than on a full click.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        FlurrySDK.Flurry.LogEvent("record. x btn pressed");
        if (recDialogGO.GetComponent<RecordDialogScript>().isSaved)
        {
            if (ViewController.ShowInterstitial())
            {
                StartCoroutine(ActionCoroutine(0.5f));
            }
            else
            {
                StartCoroutine(ActionCoroutine(0));
            }
        } else {
            FlurrySDK.Flurry.LogEvent("record. unsaved dialog showed");
            recDialogGO.GetComponent<RecordDialogScript>().ShowNotSavedWarningDialog();
        }
    }

    void Start () {
        

    }

    void Update () {
        
    }
}
