namespace launchpadunity.Assets.Scripts.View
{
    /// <summary>
    /// Receives the answer of the yes/no dialog shown by DDialogScript.
    /// </summary>
    public interface IDDialogListener
    {
        void OnPositiveDD();

        void OnNegativeDD();
    }
}
