using System.Collections.Generic;
using System.Linq;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Matches a device whose firmware update mode product id is one of the given ones.
    /// </summary>
    public class DfuProductIdMatcher : Matcher
    {
        private readonly IReadOnlyCollection<int> dfuProductIds;

        public DfuProductIdMatcher(IReadOnlyCollection<int> dfuProductIds)
        {
            this.dfuProductIds = dfuProductIds;
        }

        public override bool Matches(MatchingDevice device)
        {
            return dfuProductIds.Contains(device.DfuProductId.Value);
        }
    }
}
