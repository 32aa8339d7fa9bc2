namespace ElbeZa.Helpers
{
    /// <summary>
    /// The Oracle change notification service; it does its work from its constructor on, so it
    /// has no members to call.
    /// </summary>
    public interface INotificationService
    {
    }
}
