namespace BlueCieloECM.TagLinkSynchronizer
{
    /// <summary>
    /// Represents a method that will handle an Meridian StatusEvent.
    /// </summary>
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
