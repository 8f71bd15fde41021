/*
 * Contract for a controllable activity: it starts with a success flag, stops, exposes its
 * ActivityState, raises notifications as events and also returns them on request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace JaldeMex.HistorianConnector
{
    public interface IActivity
    {
        event EventHandler<ActivityNotificationEventArgs> ActivityNotification;

        ActivityState ActivityStatus { get; }

        bool StartActivity();
        void StopActivity();

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "May require async work")]
        IEnumerable<ActivityNotificationEventArgs> GetActivityNotifications();
    }
}
