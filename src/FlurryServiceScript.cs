/*
 * Keeps a running play time and a launch count in PlayerPrefs across launches, and starts the
 * Flurry SDK with crash reporting and verbose logging. The static fields are read by other
 * scripts, such as Purchaser's first-purchase event.
 */
using FlurrySDK;
using UnityEngine;

public class FlurryServiceScript : MonoBehaviour {

    public static float sessionLenSeconds = 0;
    public static int sessionNumber = 0;

    public const string PP_USERLIFETIME_ID = "user_life_time";
    public const string PP_SESSION_ID = "session_number";
    string FLURRY_API = "YOUR_FLURRY_API_KEY";



    // Use this for initialization
    void Start () {

        sessionLenSeconds = PlayerPrefs.GetFloat(PP_USERLIFETIME_ID, 0);
        sessionNumber = PlayerPrefs.GetInt(PP_SESSION_ID, 0);
        sessionNumber ++;

        DontDestroyOnLoad(gameObject);

        new Flurry.Builder()
        .WithCrashReporting(true)
        .WithLogEnabled(true)
        .WithLogLevel(Flurry.LogLevel.VERBOSE)
        .Build(FLURRY_API);

    }

    // Update is called once per frame
    void Update () {
        sessionLenSeconds += Time.deltaTime;
    }

    public void OnApplicationQuit()
    {
        // Values are written back only here, so a run that ends without OnApplicationQuit adds
        // neither its time nor its count.
        PlayerPrefs.SetFloat(PP_USERLIFETIME_ID, sessionLenSeconds);
        PlayerPrefs.SetInt(PP_SESSION_ID, sessionNumber);
        PlayerPrefs.Save();
    }
}
