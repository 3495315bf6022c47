using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Matches the available devices against every identifier of a query. An entry of a device
    /// group matches on its own, and the group yields its first matching entry.
    /// </summary>
    public class DeviceMatcher : IDeviceMatcher
    {
        private readonly IMatchingDeviceRepository deviceRepository;

        public DeviceMatcher(IMatchingDeviceRepository deviceRepository)
        {
            this.deviceRepository = deviceRepository;
        }

        /// <summary>
        /// Throws NoMatchingDeviceException when nothing matches and
        /// AmbiguousDeviceIdentificationException when more than one device does.
        /// </summary>
        public MatchingDevice GetMatchingDevice(DeviceQuery query)
        {
            var matchingDevices = GetAllMatchingDevices(query).ToList();

            if (matchingDevices.Count == 0)
            {
                throw new NoMatchingDeviceException();
            }

            if (matchingDevices.Count > 1)
            {
                throw new AmbiguousDeviceIdentificationException();
            }

            return matchingDevices[0];
        }

        /// <summary>
        /// Throws DeviceMatchingException when each identifier matches some device but no device
        /// matches them all.
        /// </summary>
        public IEnumerable<MatchingDevice> GetAllMatchingDevices(DeviceQuery query)
        {
            var matchers = CreateMatchers(query).ToList();
            var devices = deviceRepository.GetAvailableDevices();
            var matchingDevices = devices.Select(d => Match(d, matchers)).Where(d => d != null).ToList();

            if (matchingDevices.Count == 0 && matchers.Count > 1 &&
                matchers.All(matcher => devices.Any(d => Match(d, new[] { matcher }) != null)))
            {
                throw new DeviceMatchingException("The provided device identification parameters are in conflict with each other.");
            }

            return matchingDevices;
        }

        private static MatchingDevice Match(MatchingDevice device, IReadOnlyCollection<Matcher> matchers)
        {
            IEnumerable<MatchingDevice> entries = device is DeviceGroup group ? group : new[] { device };
            return entries.FirstOrDefault(entry => matchers.All(matcher => matcher.Matches(entry)));
        }

        private static IEnumerable<Matcher> CreateMatchers(DeviceQuery query)
        {
            if (!string.IsNullOrEmpty(query.DeviceInstanceId)) yield return new IdentifierMatcher(query.DeviceInstanceId, d => d.DeviceInstanceId?.ToString());
            if (query.ProductIds?.Count > 0) yield return new ProductIdMatcher(query.ProductIds, d => d.ProductId);
            if (query.DfuProductIds?.Count > 0) yield return new ProductIdMatcher(query.DfuProductIds, d => d.DfuProductId);
            if (!string.IsNullOrEmpty(query.SerialNumber)) yield return new IdentifierMatcher(query.SerialNumber, d => d.SerialNumber?.Value);
        }
    }
}
