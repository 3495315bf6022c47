/*
 * Defines device-matching exceptions and the abstract Matcher, whose subclasses each decide
 * through Matches whether a given MatchingDevice meets their criterion.
 */
using System;

namespace CydaZo.Devices.Matching
{
    public class DeviceMatchingException : Exception
    {
        public DeviceMatchingException(string message) : base(message)
        {
        }
    }

    public class AmbiguousDeviceIdentificationException : Exception
    {
        public AmbiguousDeviceIdentificationException() : base($"Multiple devices match the provided device identifiers")
        {
        }
    }

    public abstract class Matcher
    {
        public abstract bool Matches(MatchingDevice device);
    }
}
