using System.Globalization;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser.Tests
{
    /// <summary>
    /// A parameter group whose options all belong to one required set.
    /// </summary>
    public class DeviceSettings
    {
        [Parameter("p", "pid", Description = "Product id (hex)")]
        [NumberStyle(NumberStyles.HexNumber)]
        [RequireSet("Device Identifier")]
        public int[] ProductIds { get; set; }

        [Parameter("esn")]
        [RequireSet("Device Identifier")]
        [Hidden]
        public string SerialNumber { get; set; }
    }
}
