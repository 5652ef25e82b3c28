using System;

/// <summary>
/// A notification shown by Notification.Show.
/// </summary>
public interface INotification
{
    /// <summary>
    /// Raised when the user clicks the notification.
    /// </summary>
    event Action OnClicked;
}
