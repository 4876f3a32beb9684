namespace launchpadunity.Assets.Scripts.View
{
    /// <summary>
    /// Told when a record has been written; called on the saving thread.
    /// </summary>
    public interface OnSaveingFinishedListener
    {
        void OnSaveFinished();
    }
}
