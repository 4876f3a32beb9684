/*
 * Decides once per install whether the player is treated as being in GDPR scope, and reports the
 * answer through a callback. If PlayerPrefs already holds a result, the constructor replays it
 * right away. Otherwise it starts a coroutine on the given MonoBehaviour that asks an IP
 * geolocation service for the country code and compares that code with a fixed list. Only answers
 * based on a country code are cached; network errors and missing codes report GDPR without saving,
 * so the lookup runs again on the next start.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GDPR {
    public class GDPRHelper {
        public delegate void OnGDPRResultDelegate(int result);

        private OnGDPRResultDelegate OnGDPRResult;

        public const int RES_IS_GDPR = 0;
        public const int RES_NOT_GDPR = 1;
        public const string GDPR_RESULT_ID = "gdpr_result";

        /// <summary>
        /// Two-letter codes, compared case-sensitively with the service's countryCode field.
        /// </summary>
        string[] countries = new string[] {"BE" , "GR", "LT", "PT", "BG", "ES", "LU", "RO" , "CZ", "FR", "HU", "SI", 
          "DK", "HR", "MT", "SK", "DE", "IT", "NL" , "FI", "EE", "CY", "AT", "SE" , "IE", "LV", "PL", "GB",
          "CH" , "NO" ,"IS" , "LI"
        };

        public GDPRHelper(OnGDPRResultDelegate OnGDPRResult, MonoBehaviour monoContext) {
            this.OnGDPRResult = OnGDPRResult;

            // With a cached result, the callback fires inside the constructor, before the caller
            // has the new object.
            if (PlayerPrefs.HasKey(GDPR_RESULT_ID)) {
                int res = PlayerPrefs.GetInt(GDPR_RESULT_ID);
                OnGDPRResult(res);
            }
            else
                monoContext.StartCoroutine(GetIPData());
        }

        IEnumerator GetIPData() {
            UnityWebRequest www = UnityWebRequest.Get("http://ip-api.com/json");

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError) {
                Debug.Log("GDPR isn't defined");
                OnGDPRResult(RES_IS_GDPR);
            } else {
                Debug.Log("GDPR is defined"); 
                string text = www.downloadHandler.text;
                var jsonObj = JObject.Parse(text);
                string countryCode = (string)jsonObj.GetValue("countryCode");

                // A failed lookup has no country code and counts as GDPR, as no answer does.
                if (countryCode == null) {
                    OnGDPRResult(RES_IS_GDPR);
                } else if (System.Linq.Enumerable.Contains(countries, countryCode)) {
                    PlayerPrefs.SetInt(GDPR_RESULT_ID, RES_IS_GDPR);
                    PlayerPrefs.Save();
                    OnGDPRResult(RES_IS_GDPR);
                } else {
                    PlayerPrefs.SetInt(GDPR_RESULT_ID, RES_NOT_GDPR);
                    PlayerPrefs.Save();
                    OnGDPRResult(RES_NOT_GDPR);
                }
            }
        }
    }
}
