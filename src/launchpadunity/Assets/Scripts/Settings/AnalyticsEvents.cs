/*
 * Holds analytics event names and parameter keys as string constants, grouped by screen or
 * feature. Most event values follow the "area. action" form, with a period and a space after the
 * area. The general and rate-us entries use bare phrases, and each entry marked (parameter) is a
 * key for the event above it.
 */
namespace launchpadunity.Assets.Scripts.Settings
{
    /// <summary>
    /// Every member is const, so its value is compiled into each caller; code built against an
    /// older copy keeps the old text.
    /// </summary>
    public class AnalyticsEvents
    {
        // loading screen
        public const string SCREEN_LOADING  = "screen. loading";

        // launchpad screen
        public const string SCREEN_LAUNCHPAD = "screen. launchpad";

        // preset manager screen
        public const string SCREEN_PRESET_MANAGER = "screen. preset manager";

        // records list screen
        public const string SCREEN_RECORDS_LIST = "screen. records list";


        // record events
        public const string RECORD_START                        = "record. started";
        public const string RECORD_STOP                         = "record. stopped";
        public const string RECORD_DIALOG_SHOWED                = "record. dialog showed";
        public const string RECORD_X_BUTTON_PRESSED             = "record. x btn pressed";
        public const string RECORD_UNSAVED_DIALOG_SHOWED        = "record. unsaved dialog showed";
        /// <summary>
        /// The YES and NO values say "exit dialog" rather than "unsaved dialog", so a search for
        /// the reported text needs these words.
        /// </summary>
        public const string RECORD_UNSAVED_DIALOG_YES           = "record. exit dialog pressed YES";
        public const string RECORD_UNSAVED_DIALOG_NO            = "record. exit dialog pressed NO";
        public const string RECORD_SAVE_BUTTON_PRESSED          = "record. save btn pressed";
        public const string RECORD_SAVED                        = "record. saved";
        public const string RECORD_SHARE_BUTTON_PRESSED         = "record. share btn pressed";
        public const string RECORD_SHARING_STARTED              = "record. sharing started";


        // launchpad events
        public const string LAUNCHPAD_VOLUMES_OPENED            = "launchpad. volumes opened";
        /// <summary>
        /// The FX value uses "showed" where its neighbours use "opened". The finished value below
        /// reads "preset loaded successfully" and shares no word with its constant's name.
        /// </summary>
        public const string LAUNCHPAD_FX_SHOWED                 = "launchpad. fx showed";
        public const string LAUNCHPAD_FILTERS_OPENED            = "launchpad. filters opened";
        public const string LAUNCHPAD_XY_OPENED                 = "launchpad. XY opened";
        public const string LAUNCHPAD_RECORDS_LIST_BTN_PRESSED  = "launchpad. records list btn pressed";
        public const string LAUNCHPAD_PRESET_MANAGER_BTN_PRESSED = "launchpad. preset manager btn pressed";
        public const string LAUNCHPAD_LOADING_PRESET_STARTED    = "launchpad. loading preset started";
        public const string LAUNCHPAD_LOADING_PRESET_FINISHED   = "launchpad. preset loaded successfully";


        // preset manager events
        public const string PRESET_MANAGER_SELECT_PRESET_BTN_PRESSED    = "preset manager. preset selected";
        /// <summary>
        /// The select constant above reports "preset selected", not a button press. The rest of the
        /// group uses "btn pressed", "started" or "finished".
        /// </summary>
        public const string PRESET_MANAGER_REWARDED_VIDEO_PRESET_BTN_PRESSED    = "preset manager. rewarded video btn pressed";
        public const string PRESET_MANAGER_DOWNLOAD_PRESET_BTN_PRESSED  = "preset manager. download btn pressed";
        public const string PRESET_MANAGER_DOWNLOAD_PRESET_STARTED      = "preset manager. download started";
        public const string PRESET_MANAGER_DOWNLOAD_PRESET_FINISHED     = "preset manager. download finished";


        /// <summary>
        /// Purchase results, including restore, error and an uninitialised purchaser, share the
        /// "preset manager. " prefix with the button presses.
        /// </summary>
        public const string PRESET_MANAGER_BUY_BTN_PRESSED          = "preset manager. buy btn pressed";
        public const string PRESET_MANAGER_PURCHASED                = "preset manager. purchased";
        public const string PRESET_MANAGER_RESTORED                 = "preset manager. purchase restored";
        public const string PRESET_MANAGER_X_BUTTON_PRESSED         = "preset manager. x btn pressed";
        public const string PRESET_MANAGER_PURCHASE_ERROR           = "preset manager. purchase error";
        public const string PRESET_MANAGER_PURCHASER_NOT_INITIALIZED = "preset manager. purchaser is not initialized";


        // general
        public const string FIRST_PURCHASE_INFO = "first purchase info";
        // (parameter) how many seconds spent from launch to purchase
        public const string FIRST_PURCHASE_INFO_PARAM_TIME           = "time s";
        // (parameter) how many times player launched until first purchase
        public const string FIRST_PURCHASE_INFO_PARAM_SESSION_NUMBER = "session";

        // total time in preset
        public const string PRESET_STATS = "preset stats";
        // (parameter) preset name
        public const string PRESET_STATS_PRESET_NAME = "preset name";
        // (parameter) time in preset
        public const string PRESET_STATS_PARAM_TIME = "time in preset";



        // rate us events
        public const string RATE_US_SHOWED  = "rateus showed";
        /// <summary>
        /// The rate-us values use "rateus" with no period, unlike the screen-prefixed groups above.
        /// </summary>
        public const string RATE_US_NEVER   = "rateus never";
        public const string RATE_US_LATER   = "rateus later";
        public const string RATE_US_NOW     = "rateus rate now";
    }
}
