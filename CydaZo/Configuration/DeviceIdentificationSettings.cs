/*
 * Declares the command-line parameters that pick the connected device to act on: instance ID,
 * product IDs, firmware update mode product IDs and serial number, all in one required set.
 */
using System.Collections.Generic;
using System.Globalization;
using CytaDor.CommandLineParser.ParameterAttributes;

    namespace CydaZo.Configuration
    {
        public class DeviceIdentificationSettings
        {
            /// <summary>
            /// Every identifier parameter shares this set name through RequireSet.
            /// </summary>
            private const string DeviceIdentifierSet = "Device Identifier";

            [Parameter("instanceid", Description = "Device Instance ID (Windows PnP) of connected USB device. Used for update of a single device")]
            [RequireSet(DeviceIdentifierSet)]
            public string DeviceInstanceId { get; set; }

            [Parameter(new[] { "p", "pid" },
                Description = "PID of connected USB device. Used for update and recovery as well as for identifyiong Bluetooth dongle for ota update (multiple -p arguments allowed)")]
            [NumberStyle(NumberStyles.HexNumber)]
            [RequireSet(DeviceIdentifierSet)]
            public int[] InitialProductIds { get; set; }
            List<int> productIds;

            /// <summary>
            /// Copies InitialProductIds into a list on first read and returns that same list
            /// afterwards, so later changes to InitialProductIds are not seen; InitialProductIds
            /// must be set by then.
            /// </summary>
            public List<int> ProductIds => productIds ?? (productIds = new List<int>(InitialProductIds));

            [Parameter("dfupid", Description = "Firmware update mode PID of connected USB device. Used for automated test when normal mode PID might not be known")]
            [NumberStyle(NumberStyles.HexNumber)]
            [RequireSet(DeviceIdentifierSet)]
            [Hidden]
            public int[] DfuProductIds { get; set; }

            [Parameter("esn", Description = "Electronic serial number of the device. The preferred way of uniquely identifying a device connected to the system")]
            [RequireSet(DeviceIdentifierSet)]
            public string SerialNumber { get; set; }
        }
    }
