using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// One switch or parameter of a settings type, with the object it is set on during a parse.
    /// </summary>
    internal class OptionInfo
    {
        public PropertyInfo Property { get; set; }

        /// <summary>
        /// The settings or group object the property is set on; null when only the type is read.
        /// </summary>
        public object Target { get; set; }

        public string[] Names { get; set; }

        public bool IsSwitch { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The Description of the enclosing parameter group, or null at the top level.
        /// </summary>
        public string Group { get; set; }

        public bool IsRequired { get; set; }

        public string RequireSet { get; set; }

        public NumberStyles NumberStyle { get; set; } = NumberStyles.Integer;

        public bool IsHidden { get; set; }

        public bool IsGiven { get; set; }

        public string DisplayName => "-" + Names[0];

        public bool HasName(string name) => Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }
}
