/*
 * Provides a reusable confirm dialog. ShowDialog fills the child texts named Message, Positive and
 * Negative, remembers the listener and activates the dialog; either button notifies the listener,
 * if there is one, and then hides the dialog.
 */
using launchpadunity.Assets.Scripts.View;
using UnityEngine;
using UnityEngine.UI;

public class DDialogScript : MonoBehaviour {
    private IDDialogListener listener;

	public void OnPositiveButtonPressed() {
        if (listener != null) {
            listener.OnPositiveDD();
        }
        CloseDialog();
    }

    public void OnNegativeButtonPressed() {
        if (listener != null) {
            listener.OnNegativeDD();
        }
        CloseDialog();
    }

    public void ShowDialog(string message, string positiveText, string negativeText, IDDialogListener listener) {
        // The listener is replaced on every call, so only the latest caller is notified.
        this.listener = listener;
        transform.Find("Message").GetComponent<Text>().text = message;
        transform.Find("Positive").GetComponent<Text>().text = positiveText;
        transform.Find("Negative").GetComponent<Text>().text = negativeText;

        this.gameObject.SetActive(true);
    }

    public void CloseDialog() {
        this.gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
