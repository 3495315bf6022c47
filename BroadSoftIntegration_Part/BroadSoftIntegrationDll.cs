/*
 * Declares three callback delegate types that carry a status message, an audio input device name,
 * or a USB device path together with a device name.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using TelephonyApi;
using BroadSoftIntegration_Part;
using BroadSoftIntegration_Part.BroadsoftSDK;

namespace BroadSoftIntegration_Part
{
    public delegate void UpdateStatusMessageDelegate(string msg);
    public delegate void UpdateAudioInputDelegate(string deviceName);
    public delegate void UpdateCallControlDelegate(string usbDevicePath, string deviceName);
}
