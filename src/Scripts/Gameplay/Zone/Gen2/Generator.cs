using System.Collections.Generic;
using System.Linq;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles.Gen2
{
    public class Generator
    {
        public List<Phase> Phases = new List<Phase>();

        [TinyJSON.Exclude]
        public Context Context;

        [TinyJSON.Exclude]
        public Zone Zone;

        public bool IsAuthority()
        {
            return !NetworkManager.IsNetworkedGame || NetworkManager.IsServer;
        }

        public Zone Generate()
        {
            var info = Context.GetData<ZoneInfo>(Context.INFO);
            Zone = new Zone { ShowIntro = info.ShowLevelIntro, LevelPrefix = info.LevelPrefix, VisibleName = info.VisibleName };
            foreach (var phase in Phases)
            {
                foreach (var step in phase.Steps.OrderBy(s => s.Priority))
                {
                    if (!step.Process(this, Context))
                    {
                        Debug.LogErrorFormat("Generation step {0} failed", step.GetType().Name);
                        return null;
                    }
                }
            }

            return Zone;
        }
    }
}
