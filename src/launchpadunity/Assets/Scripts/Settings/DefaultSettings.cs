/*
 * Fixed settings used across the app: preset list resource and file names, folder names, dialog
 * texts, store and sharing strings, and ad identifiers and limits. ResourceManager joins
 * PRESET_LIST_DEST_FILE and the three PRESETS_*_FOLDER names to Application.persistentDataPath,
 * and loads DEFAULT_PRESET_LIST_RES_NAME through Resources.Load.
 */
namespace launchpadunity.Assets.Scripts.Settings
{
    public class DefaultSettings
    {
        /// <summary>
        /// IS_RELEASE_VERSION and ONLINE_VERSION are const bools, so every branch on them is fixed
        /// at compile time.
        /// </summary>
        public const bool IS_RELEASE_VERSION = true;

        public const int VERSION_CODE = 45;

        /// <summary>
        /// A resource name with no extension, as Resources.Load expects. The list saved from it
        /// goes to PRESET_LIST_DEST_FILE, and IsFirstLaunch checks whether that file exists.
        /// </summary>
        public const string DEFAULT_PRESET_LIST_RES_NAME = "DefaultPresets";
        public const string PRESET_LIST_DEST_FILE = "presets.json";

        public const string RECORDED_TRACKS_FOLDER = "records";
        public const string DEFAULT_RECORD_FILENAME = "Untitled song";
        /// <summary>
        /// Each StreamingAssets directory name matches the device folder of the same kind below.
        /// </summary>
        public const string STREAMING_ASSETS_DEFAULT_PRESETS_DIR = "PresetsData";
        public const string STREAMING_ASSETS_DEFAULT_PRESETS_COVERS_DIR = "PresetsCovers";
        public const string STREAMING_ASSETS_DEFAULT_PRESETS_PREVIEW_DIR = "PresetsPreview";

        // folder for presets on device
        public const string PRESETS_DATA_FOLDER = "PresetsData";
        public const string PRESETS_COVERS_FOLDER = "PresetsCovers";
        public const string PRESETS_PREVIEW_FOLDER = "PresetsPreview";
        /// <summary>
        /// In the dialog texts, "\n" splits each message onto two lines.
        /// </summary>
        public const string FILE_EXISTS_MSG = "File already exists\nDo you want to overwrite it?";
        public const string NOT_SAVED_WARNING = "There are unsaved changes.\nAre you sure you want to quit?";
        public const string DELETE_FILE_CONFIRM = "Are you sure you want to\ndelete this track?";
        public const string MARKET_LINK = "https://play.google.com/store/apps/details?id=com.velvodor.djlaunchpad";
        public const string SHARING_SUBJ = "DJ Loop Pads";
        public const string SHARING_TEXT = "Try to create your own mix in DJ Loop Pads\n" +
            "https://play.google.com/store/apps/details?id=com.velvodor.djlaunchpad";
        public const string YES = "Yes";
        public const string NO = "No";


        public const bool ONLINE_VERSION = false;

        /// <summary>
        /// Four minutes, or 240 seconds.
        /// </summary>
        public const int MAX_REC_LEN_S = 4 * 60;

        public const string PP_URL = "https://privacy.example/privacy/com.velvodor.djlaunchpad.html";


        // mobile advertising
        public const string admobAppId                      = "ADMOB_APP_ID_PLACEHOLDER";
        public const string admobBannerId                   = "ADMOB_BANNER_ID_PLACEHOLDER";
        public const string admobRewardedId                 = "ADMOB_REWARDED_ID_PLACEHOLDER"; 
        public const string admobInterstitalId              = "ADMOB_INTERSTITIAL_ID_PLACEHOLDER";
        public const double admobInterstitialCooldownInSeconds    = 65;

        public const string REC_TRACK_PREFIX = "REC_";
    }
}
