namespace DownloadManagerLibrary
{
    /// <summary>
    /// The kind of message the logger posts, which picks the page it is posted to.
    /// </summary>
    public enum PostMessageType
    {
        EXCEPTION,
        OFFER_FAILED,
        LAYOUT_FAILED
    }

    /// <summary>
    /// Called when an asynchronous post has finished or timed out.
    /// </summary>
    public delegate void PostFinishedCallback();
}
