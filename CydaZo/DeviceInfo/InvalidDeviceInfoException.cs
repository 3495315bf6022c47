/*
 * Exception for device info that is not valid, built from a plain message or from an XmlException
 * whose message gets an "XML exception: " prefix.
 */
using System;
using System.Xml;

namespace CydaZo.DeviceInfo
{
    public class InvalidDeviceInfoException : Exception
    {
        public InvalidDeviceInfoException(string message) : base(message)
        {           
        }

        public InvalidDeviceInfoException(XmlException ex)
            : base(String.Concat("XML exception: ", ex.Message))
        {
        }
    }
}
