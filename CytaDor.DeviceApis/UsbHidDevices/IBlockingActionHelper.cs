using System;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Describes a helper class that can block a caller until a specific action is performed.
    /// </summary>
    public interface IBlockingActionHelper
    {
        /// <summary>
        /// Starts the blocking action helper.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the blocking action helper.
        /// </summary>
        void Stop();

        /// <summary>
        /// Executes an internal Wait-signal action that blocks until a certain event occurs.
        /// </summary>
        /// <param name="action">An action that should trigger an event</param>
        /// <returns>True if the internal wait-signal was triggered by a call to Action, false if the caller must forcefully stop the BlockingActionHelper instance.</returns>
        bool Execute(Action action);
    }
}
