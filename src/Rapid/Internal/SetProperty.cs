namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>
    /// RCP properties written to a RAPID module; each name is sent as it stands.
    /// </summary>
    internal enum SetProperty
    {
        /// <summary>
        /// Renaming a member changes the property the controller is asked to set.
        /// </summary>
        CopyToBuffer,
        Modpos,
        PasteFromBuffer,
        SaveModule,
        SyncPers,
        Text,
        TextRange
    }
}
