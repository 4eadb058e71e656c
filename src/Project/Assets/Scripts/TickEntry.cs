/*
 * A serializable record pairing a player with a float time that starts at zero.
 */
using System;

namespace Alsatix.Monocles {

    [Serializable]
    public class TickEntry
    {

        public Player Player;
        public float Time;

        public TickEntry(Player p)
        {
            Player = p;
            Time = 0;
        }
    }
}
