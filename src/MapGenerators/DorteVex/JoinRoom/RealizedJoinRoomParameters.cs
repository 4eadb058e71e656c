/*
 * Fixes the values for one generation run. Room counts are drawn once from their ranges with the
 * given Random. The two area ranges are kept as ranges so each room can draw its own area.
 */
using Mapgen.Common;
using System;

namespace Mapgen.Generators.JoinRoom {
    public class RealizedJoinRoomParameters {
        public IntRange HiddenRoomArea;
        public int NumHiddenPassages;
        public int NumHiddenRooms;
        public int NumRooms;
        public IntRange RoomArea;

        public RealizedJoinRoomParameters(JoinRoomParameters ranges, Random rand) {
            RoomArea = ranges.RoomArea;
            HiddenRoomArea = ranges.HiddenRoomArea;
            // The draws happen in a fixed order, so the same Random seed yields the same three
            // counts.
            NumRooms = ranges.NumRooms.GetRandomValue(rand);
            NumHiddenRooms = ranges.NumHiddenRooms.GetRandomValue(rand);
            NumHiddenPassages = ranges.NumHiddenPassages.GetRandomValue(rand);
        }

        public override string ToString() {
            string ret = "map params:\n" +
                     "\troom_area: {0},\n" +
                     "\thidden_room_area: {1},\n" +
                     "\tnum_rooms: {2},\n" +
                     "\tnum_hidden_rooms: {3},\n" +
                     "\tnum_hidden_passages: {4}";
            return string.Format(ret, RoomArea, HiddenRoomArea, NumRooms, NumHiddenRooms, NumHiddenPassages);
        }
    }
}
