using System;
using System.Collections.ObjectModel;

namespace CytaDor.DeviceApis.ChildDeviceScanning
{
    /// <summary>
    /// Delegate for the events of new child devices becoming available (ChildDeviceConnected) and child devices that went away (ChildDeviceDisconnected)
    /// </summary>
    /// <param name="deviceInfo"></param>
    public delegate void ChildDeviceEventHandler(ChildDeviceInfo deviceInfo);

    /// <summary>
    /// Interface for the ChildDeviceScanner class. This interface utilizes the GN Protocol based protocol.
    ///
    /// This class only works with USB dongles supporting the protocol. GN USB serial port dongles (those dongle corresponding to product
    /// ID 0x849F) are not supported by this class.
    /// </summary>
    public interface IChildDeviceScanner : IDisposable
    {
        /// <summary>
        /// Raised when a child device becomes available. This includes when the dongle is attached to the computer, and the child receiver is ON,
        /// and when the user presses the ON/Off button on the child device, and it is within 5 meters of the dongle.
        /// 
        /// Please note that this event will occur on a separate thread than the one that the client application runs on.
        /// </summary>
        event ChildDeviceEventHandler ChildDeviceConnected;

        /// <summary>
        /// Raised when a child device becomes unavailable. This includes when the child receiver is turned OFF, the user presses the ON/Off button on the child device,
        /// when the child receiver is beyond 5 meters of the dongle, or the child receiver is turned off while in range of the dongle.
        /// 
        /// Please note that this event will occur on a separate thread than the one that the client application runs on.
        /// </summary>
        event ChildDeviceEventHandler ChildDeviceDisconnected;

        /// <summary>
        /// This property enumerates the child devices currently connected to a USB dongle.
        /// </summary>
        ReadOnlyCollection<ChildDeviceInfo> ConnectedChildDevices { get; }

        /// <summary>
        /// Call this method to start the child device scanner.
        /// </summary>
        void Start();
    }

    /// <summary>
    /// Implement this interface and pass it to the child device scanner to enable logging.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Implement log writing to file/stdout etc.
        /// </summary>
        /// <param name="message"></param>
        void Write(string message);
    }
}
