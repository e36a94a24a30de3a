using System;

namespace RESTService
{
    public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);

    /// <summary>
    /// The state the host has changed to.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        public enum Status
        {
            /// <summary>Listening on the port.</summary>
            ACTIVE_STATE,
            /// <summary>Stopped.</summary>
            INACTIVE_STATE,
            /// <summary>Could not be started (for example, the port is in use).</summary>
            ERROR_STATE
        }

        public StatusChangedEventArgs(Status argument)
        {
            Argument = argument;
        }

        public Status Argument { get; private set; }
    }
}
