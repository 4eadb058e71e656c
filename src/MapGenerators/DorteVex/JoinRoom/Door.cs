/*
 * Records a link between two join-room rooms: each room's side, the tile P where the opening sits,
 * and a locked flag. B and BDir stay unset until the generator attaches a second room.
 */
using Mapgen.Common;

namespace Mapgen.Generators.JoinRoom
{
    public class Door
    {
        public Room A;
        public Direction ADir;
        public Room B;
        public Direction BDir;
        public bool IsLocked;
        public Point P;

        public Door()
        {
        }

        public override string ToString()
        {
            return string.Format("[Door A: {0} B: {1} ADir: {2}, BDir: {3}, Point: {4}, Locked: {5}]",
                A == null ? "-" : A.Id.ToString(),
                B == null ? "-" : B.Id.ToString(), ADir, BDir, P == null ? "-" : P.ToString(), IsLocked);
        }
    }
}
