using System.Collections.Generic;

namespace Alsatix.Monocles.Gen2
{
    // One floor of a zone: its steps, run in priority order.
    public class Phase
    {
        public List<Step> Steps = new List<Step>();
    }
}
