using System;
using System.Collections.Generic;
using TelephonyApi;

namespace BroadSoftIntegration_Part
{
    public interface IHeadsetProvider : IDisposable
    {
        /// <summary>
        /// Shared call manager used by the headset provider.
        /// </summary>
        ICallManager CallManager { get; }
        ITelephonyDevice CurrentDevice { get; }
        /// <summary>
        /// Indicate if the softphone is in focus on the end point. When the softphone is in focus the CTC device must not start any new softphone itself. If the softphone is not in focus, the CTC is allowed to start the softphone.
        /// </summary>
        bool IsInFocus { get; set; }

        /// <summary>
        /// This method is called to add new headset devices.
        /// The headset also calls this when an instance of the headset is created.
        ///  This method determines which softphone (MS Teams, Citrix Soft client or Blue Jeans etc) and automatically starts and connects to it and calls the UCC against it. 
        /// </summary>
        /// <param name="usbDevicePaths">a list of device paths</param>
        void DeviceAdded(List<string> usbDevicePaths);

        /// <summary>
        /// This method is called to remove new headset devices. The HD can use the CTCEventActionHandler of the headset instance to know when to remove a device.
        /// </summary>
        /// <param name="usbDevicePaths">a list of device paths</param>
        void DeviceRemoved(List<string> usbDevicePaths);

        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        /// <param name="disposing">if was created earlier</param>
        void Dispose(bool disposing);
        void Start();
        void Stop();
    }
}
