using System;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Matches the device whose identifier, the one the selector reads (instance id or electronic
    /// serial number), is the given one, ignoring case.
    /// </summary>
    public class IdentifierMatcher : Matcher
    {
        private readonly string identifier;
        private readonly Func<MatchingDevice, string> identifierOf;

        public IdentifierMatcher(string identifier, Func<MatchingDevice, string> identifierOf)
        {
            this.identifier = identifier;
            this.identifierOf = identifierOf;
        }

        public override bool Matches(MatchingDevice device)
        {
            return string.Equals(identifierOf(device), identifier, StringComparison.OrdinalIgnoreCase);
        }
    }
}
