using System;

namespace Selroto.Pilot.Database.Boundary
{
    /// <summary>
    /// Tells the host when the changelog has new rows. Nothing is raised before StartSubscribing
    /// or after StopSubscribing.
    /// </summary>
    public interface IDatabaseNotifications
    {
        event EventHandler<ChangeLogUpdatedEventArgs> ChangeLogUpdated;

        void StartSubscribing();

        void StopSubscribing();
    }

    /// <summary>
    /// Carries no data: the listener reads the changelog itself (GetChangeLogFragment).
    /// </summary>
    public class ChangeLogUpdatedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised when the notification channel of a connection is lost.
    /// </summary>
    public class NotificationsDisconnectedEventArgs : EventArgs
    {
    }
}
