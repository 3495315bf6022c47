// Stand-in for the host program's contract assembly (SoftphoneIntegrationPartInterface):
// the interface a softphone plug-in exports through MEF and the host loads.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SoftphoneIntegrationPartInterface
{
    /// <summary>
    /// A softphone integration part as the host sees it: identity, capabilities, state, and the
    /// host's calls into it (start, stop, headsets attached and removed, focus).
    /// </summary>
    public interface ISoftphoneIntegrationPart : INotifyPropertyChanged
    {
        event ChangedHandler<Exception> ExceptionFromWorkerThread;

        Version Version { get; }
        bool IsLyncSoftphone { get; }
        bool IsSdkSoftphone { get; }
        int GnpPreferredSoftphoneId { get; }
        Guid Id { get; }
        string Name { get; }
        string SoftphoneName { get; }
        bool IsSetPresenceSupported { get; }
        bool IsStarted { get; }
        bool IsCallControlDeviceSupported { get; }
        string CallControlDevice { get; set; }
        bool IsAudioInputDeviceSupported { get; }
        string AudioInputDevice { get; set; }
        bool IsAudioOutputDeviceSupported { get; }
        string AudioOutputDevice { get; set; }
        Guid SoftphoneInFocus { get; set; }
        IntegrationState CurrentIntegrationState { get; }
        bool IsSoftphoneInstalled { get; }
        bool SetPresenceEnabled { get; set; }

        void Start();
        void Stop();
        void DeviceAdded(List<string> usbDevicePaths);
        void DeviceRemoved(List<string> usbDevicePaths);
    }
}
