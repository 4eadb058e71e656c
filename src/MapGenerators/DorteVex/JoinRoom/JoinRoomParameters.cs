/*
 * Configurable ranges for join-room generation, from which RealizedJoinRoomParameters draws
 * concrete counts.
 */
using Mapgen.Common;

namespace Mapgen.Generators.JoinRoom {
    [System.Serializable]
    public class JoinRoomParameters : MapParameters {
        public IntRange HiddenRoomArea;
        public IntRange NumHiddenPassages;
        public IntRange NumHiddenRooms;
        public IntRange NumRooms;
        public IntRange RoomArea;
    }
}
