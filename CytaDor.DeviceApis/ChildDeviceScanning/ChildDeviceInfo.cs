using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.ChildDeviceScanning
{
    /// <summary>
    /// Represents a single connected child device through a USB device. In case the child device supports GN Protocol,
    /// the complete information about the device is contained in this information. If the child device does not support
    /// GN Protocol, only the name of the child device is stored.
    /// </summary>
    public class ChildDeviceInfo
    {
        /// <summary>
        /// Length of the parent serial number prefix that ToString prints.
        /// </summary>
        private const int SERIAL_NUMBER_FIXED_PART_LENGTH = 12;

        /// <summary>
        /// The name of the child device
        /// </summary>
        public string ChildDeviceName { get; private set; }

        /// <summary>
        /// Indicates wether this device supports GN Protocol
        /// </summary>
        public bool ChildDeviceSupportsGnProtocol { get; private set; }

        /// <summary>
        /// The child device major type. If this device does not support GN Protocol, this value is null.
        ///
        /// Actual numeric values can be looked up in the public GN Protocol document.
        /// </summary>
        public int? ChildDeviceMajorType { get; private set; }

        /// <summary>
        /// The child device sub type. If this device does not support GN Protocol, this value is null.
        ///
        /// Actual numeric values can be looked up in the public GN Protocol document.
        /// </summary>
        public int? ChildDeviceSubType { get; private set; }

        /// <summary>
        /// The child device individual serial number. If this device does not support GN Protocol, this value is null.
        /// </summary>
        public string ChildDeviceSerialNumber { get; private set; }

        /// <summary>
        /// This property contains information about the physical USB HID device this device is connected through.
        /// </summary>
        public UsbHidDeviceInfo ParentDeviceInfo { get; private set; }

        /// <summary>
        /// This property will always return 12. This designates the fixed prefix part of the Serial number on child devices.
        /// </summary>
        public int ParentDeviceSerialNumberFixedPartLength
        {
            get { return SERIAL_NUMBER_FIXED_PART_LENGTH; }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="childDeviceName"></param>
        /// <param name="childDeviceSupportsGnProtocol"></param>
        /// <param name="childDeviceMajorType"></param>
        /// <param name="childDeviceSubType"></param>
        /// <param name="childDeviceSerialNumber"></param>
        /// <param name="parentDeviceInfo"></param>
        public ChildDeviceInfo(string childDeviceName, bool childDeviceSupportsGnProtocol, int? childDeviceMajorType,
            int? childDeviceSubType, string childDeviceSerialNumber, UsbHidDeviceInfo parentDeviceInfo)
        {
            ChildDeviceName = childDeviceName;
            ChildDeviceSupportsGnProtocol = childDeviceSupportsGnProtocol;
            ChildDeviceMajorType = childDeviceMajorType;
            ChildDeviceSubType = childDeviceSubType;
            ChildDeviceSerialNumber = childDeviceSerialNumber;
            ParentDeviceInfo = parentDeviceInfo;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Missing type values print as 0, and a parent serial number longer than the fixed
            // part is cut to its first 12 characters, so "ABCDEF123456XYZ" shows as
            // "ABCDEF123456".
            return string.Format("{0} [Type: 0x{1:X02}{2:X02}, SN: {3}] via {4} [SN: {5}]",
                ChildDeviceName, (ChildDeviceMajorType != null ? ChildDeviceMajorType.Value : 0),
                (ChildDeviceSubType != null ? ChildDeviceSubType.Value : 0), (ChildDeviceSerialNumber ?? "<none>"),
                ParentDeviceInfo.Name,
                (ParentDeviceInfo.SerialNumber.Length > ParentDeviceSerialNumberFixedPartLength
                    ? ParentDeviceInfo.SerialNumber.Substring(0, ParentDeviceSerialNumberFixedPartLength)
                    : ParentDeviceInfo.SerialNumber));
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (ChildDeviceInfo) obj;
            // Parent, name and protocol support must always match; type and serial number are
            // compared only for devices that support the protocol, since they are null otherwise.
            if (!ParentDeviceInfo.Equals(other.ParentDeviceInfo) || !ChildDeviceName.Equals(other.ChildDeviceName) ||
                ChildDeviceSupportsGnProtocol != other.ChildDeviceSupportsGnProtocol)
            {
                return false;
            }

            if (ChildDeviceSupportsGnProtocol)
            {
                // The serial number is dereferenced here, so a protocol-capable device with a null
                // serial number throws instead of comparing.
                if (ChildDeviceMajorType != other.ChildDeviceMajorType ||
                    ChildDeviceSubType != other.ChildDeviceSubType ||
                    !ChildDeviceSerialNumber.Equals(other.ChildDeviceSerialNumber))
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes only name and parent instance id, a subset of what Equals compares, so equal
            // objects always hash alike.
            return (ChildDeviceName + ParentDeviceInfo.DeviceInstanceId).GetHashCode();
        }
    }
}
