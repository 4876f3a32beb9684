namespace launchpadunity.Assets.Encoder
{
    /// <summary>
    /// Told how far the writing of a record has come, from 0 to 100; called on the saving thread.
    /// </summary>
    public interface SavingProgressListener
    {
        void OnProgressChanged(float percents);
    }
}
