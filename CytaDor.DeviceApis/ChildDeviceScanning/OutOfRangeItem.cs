/*
 * Queued child connect or disconnect work; the worker compares ActionType and
 * ParentDeviceInstanceId to drop a Connect that is immediately followed by a matching Disconnect.
 */
using System;

namespace CytaDor.DeviceApis.ChildDeviceScanning
{
    internal class OutOfRangeItem
    {
        public enum ActionTypeEnum
        {
            Connect,
            Disconnect
        }

        public ActionTypeEnum ActionType { get; set; }

        public Action Action { get; set; }

        public string ParentDeviceInstanceId { get; set; }
    }
}
