namespace GDPR {
    /// <summary>
    /// Names the results of GDPRHelper as ViewController reads them: a user in a GDPR country whose choice
    /// is unknown, and a user for whom the privacy page is enough.
    /// </summary>
    public class GDPRStorageHelper {
        public const int RESULT_UNKNOWN = GDPRHelper.RES_IS_GDPR;
        public const int RESULT_IS_REQUIRED = GDPRHelper.RES_NOT_GDPR;
    }
}
