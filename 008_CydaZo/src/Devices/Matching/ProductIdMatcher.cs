using System.Collections.Generic;
using System.Linq;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Matches a device whose product id is one of the given ones.
    /// </summary>
    public class ProductIdMatcher : Matcher
    {
        private readonly IReadOnlyCollection<int> productIds;

        public ProductIdMatcher(IReadOnlyCollection<int> productIds)
        {
            this.productIds = productIds;
        }

        public override bool Matches(MatchingDevice device)
        {
            return productIds.Contains(device.ProductId.Value);
        }
    }
}
