/*
 * Holds the player's ad personalization choice, stored as an int under the "npa" PlayerPrefs key:
 * 1 for non-personalized, 0 for personalized and -1 while undecided. Init takes the GDPR result.
 * Inside GDPR scope it keeps any stored choice, and outside it forces personalized.
 * SetUserDecision saves a new choice and invokes the restart callback.
 */
using UnityEngine;

namespace GDPR {
    public class NPAHelper {
        public delegate void NeedToRestart();

        public const string NPA_ID = "npa";

        public const int NON_PERSONALIZED = 1;
        public const int PERSONALIZED = 0;
        public const int NOT_DEFINED = -1;

        public static class NPA {
            public const int NPA_ON = NON_PERSONALIZED;
            public const int NPA_OFF = PERSONALIZED;
        }

        public static class USER_DECISION {
            public const int YES = PERSONALIZED;
            public const int NO = NON_PERSONALIZED;
        }
        private int npa = NOT_DEFINED;
        private NeedToRestart restartDelegate;

        public NPAHelper(NeedToRestart restDelegate) {
            restartDelegate = restDelegate;
        }

        public void Init(int gdpr_result) {
            if (gdpr_result == GDPRHelper.RES_IS_GDPR) {
                // With no stored value this writes -1 back, so the key then exists while the
                // choice is still undecided.
                npa = PlayerPrefs.GetInt(NPA_ID, NOT_DEFINED);
                SaveToPlayerPrefs();
            } else if (gdpr_result == GDPRHelper.RES_NOT_GDPR) {
                npa = PERSONALIZED;
                SaveToPlayerPrefs();
            }
        }

        public void SetUserDecision(int npa) {
            Debug.Log("setting user decision");
            this.npa = npa;
            SaveToPlayerPrefs();
            restartDelegate();
        }

        public int GetNpa() {
            return npa;
        }

        public void SaveToPlayerPrefs() {
            PlayerPrefs.SetInt(NPA_ID, npa);
            PlayerPrefs.Save();
        }

    }
}
