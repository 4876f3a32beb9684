/*
 * Stores in PlayerPrefs the session number from which the rate-us dialog may appear, and
 * IsTimeToShow compares it with the current session number. Never and rate both store a sentinel;
 * later moves it three sessions ahead.
 */
using UnityEngine;
using FlurrySDK;

public class RateUsDialogScript : MonoBehaviour
{
    private const string PP_RATEUS_SHOW_ON_SESSION = "rate_us_show_on_session";
    private const int EVERY_N_SESSIONS = 3;
    /// <summary>
    /// A session number far beyond any expected count, so IsTimeToShow stays false from then on.
    /// </summary>
    private const int NEVER_SHOW = 100500;

    public void OnNeverBtnPressed()
    {
        Flurry.LogEvent("rateus never");
        Debug.Log("rateus NEVER");
        PlayerPrefs.SetInt(PP_RATEUS_SHOW_ON_SESSION, NEVER_SHOW);
        PlayerPrefs.Save();
        gameObject.SetActive(false);
    }

    public void OnLaterBtnPressed()
    {
        Flurry.LogEvent("rateus later");
        Debug.Log("rateus LATER");
        PlayerPrefs.SetInt(PP_RATEUS_SHOW_ON_SESSION, FlurryServiceScript.sessionNumber + EVERY_N_SESSIONS);
        PlayerPrefs.Save();
        gameObject.SetActive(false);
    }

    public void OnRateBtnPressed()
    {
        Flurry.LogEvent("rateus rate now");
        Debug.Log("rateus NOW");
        PlayerPrefs.SetInt(PP_RATEUS_SHOW_ON_SESSION, NEVER_SHOW);
        PlayerPrefs.Save();
        gameObject.SetActive(false);

        Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_APP_ID");
    }

    public bool IsTimeToShow()
    {
        // With nothing stored, the dialog is due from session 3. For example, pressing later in
        // session 5 stores 8, so the dialog is due again at session 8.
        var n = PlayerPrefs.GetInt(PP_RATEUS_SHOW_ON_SESSION, EVERY_N_SESSIONS);
        if (n <= FlurryServiceScript.sessionNumber)
        {
            return true;
        }
        return false;
    }

    public void Show()
    {
        Flurry.LogEvent("rateus showed");
        gameObject.SetActive(true);
    }
}
