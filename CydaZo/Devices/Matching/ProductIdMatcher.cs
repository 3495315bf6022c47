using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Matches a device whose product id, the one the selector reads (normal or firmware update
    /// mode), is one of the given ones.
    /// </summary>
    public class ProductIdMatcher : Matcher
    {
        private readonly IReadOnlyCollection<int> productIds;
        private readonly Func<MatchingDevice, ProductId> productIdOf;

        public ProductIdMatcher(IReadOnlyCollection<int> productIds, Func<MatchingDevice, ProductId> productIdOf)
        {
            this.productIds = productIds;
            this.productIdOf = productIdOf;
        }

        public override bool Matches(MatchingDevice device)
        {
            return productIds.Contains(productIdOf(device).Value);
        }
    }
}
