/*
 * Builds a join-room map. Rooms of random area and shape are made with one to three doors on
 * distinct sides. Each is then placed by attaching it to an open door of an already placed room
 * and sliding it along that door until it overlaps no placed room. Unjoined doors are then dropped
 * and all rooms are shifted so coordinates are non-negative. Finally, floors and door tiles are
 * painted onto one map layer sized to fit. The steps share _params, _rand and _rooms, so Generate
 * must run them in its fixed order.
 */
using System;
using System.Collections.Generic;
using Mapgen.Common;

namespace Mapgen.Generators.JoinRoom {
    public class JoinRoomGenerator {

        private RealizedJoinRoomParameters _params;
        private readonly Random _rand;
        private List<Room> _rooms;

        public JoinRoomGenerator(Random rand) {
            _rand = rand;
        }

        public Map Generate(RealizedJoinRoomParameters mp) {
            _params = mp;
            Console.WriteLine(_params);
            GenerateRooms();
            PlaceRooms();
            // Pruning comes before AdjustOrigins because AdjustOrigins shifts the P of every
            // remaining door, and a door never joined may have no P yet.
            RemoveUnusedDoors();
            AdjustOrigins();

            foreach (var room in _rooms) {
                Console.WriteLine(room);
            }
            // Measured after AdjustOrigins, when all origins are non-negative, so the largest room
            // extent can serve as the map's width and height.
            var mapLim = DetermineSize();
            var map = new Map(mapLim.X, mapLim.Y, MapType.JoinRoom);

            WriteRoomsToMap(map);
            return map;
        }

        /// <summary>
        /// Floor covers each room from its origin up to, but not including, origin plus size. Door
        /// tiles lie one tile outside a wall, in the gap between two rooms. A shared door is
        /// written once from each room onto the same tile.
        /// </summary>
        private void WriteRoomsToMap(Map map) {
            var layer = new MapLayer(map.Width, map.Height);
            for (int index = 0; index < _rooms.Count; index++) {
                var room = _rooms[index];
                var start = room.Origin;
                var end = start + new Point(room.Width, room.Height);

                for (int x = start.X; x < end.X; x++) {
                    for (int y = start.Y; y < end.Y; y++) {
                        layer.SetTile(x, y, TileType.Floor);
                    }
                }

                foreach (var door in room.Doors) {
                    layer.SetTile(door.P.X, door.P.Y, TileType.Door);
                }
            }

            map.AddLayer(layer);
        }

        private Point DetermineSize() {
            var point = new Point();
            foreach (var room in _rooms) {
                var ext = room.Origin + new Point(room.Width, room.Height) + 1;
                if (ext.X > point.X) {
                    point.X = ext.X;
                }

                if (ext.Y > point.Y) {
                    point.Y = ext.Y;
                }
            }

            return point;
        }

        private void GenerateRooms() {
            _rooms = new List<Room>();
            for (int i = 0; i < _params.NumRooms; i++) {
                var room = CreateRoom(i);
                _rooms.Add(room);
            }
        }

        /// <summary>
        /// Width is drawn around the square root of the area, and height takes whatever area is
        /// left. For area 36, s is 6 and w falls in [3,12); a draw of 0.5 gives w = (int)(3 + 4.5)
        /// = 7 and h = 36/7 = 5. Width and height are then swapped half the time.
        /// </summary>
        private Room CreateRoom(int id) {
            var area = _params.RoomArea.GetRandomValue(_rand);
            var s = (int)Math.Sqrt(area);
            var w = (int)(s / 2f + 1.5f * s * _rand.NextDouble());
            var h = area / w;
            Room room;
            if (_rand.NextDouble() < .5) {
                room = new Room(id, w, h);
            } else {
                room = new Room(id, h, w);
            }

            // At most three doors are made, so each CreateDoor still finds one of the four sides
            // free on a fresh room.
            var numDoors = 1 + _rand.Next() % 3;
            for (int i = 0; i < numDoors; i++) {
                CreateDoor(room);
            }

            return room;
        }

        /// <summary>
        /// Only the A end is filled here, on a side this room has not used. B, BDir and P are set
        /// when another room is attached to it.
        /// </summary>
        private void CreateDoor(Room room) {
            var d = new Door();
            d.A = room;
            d.ADir = room.GetAvailableDoorDirection(_rand);
            room.Doors.Add(d);
        }

        /// <summary>
        /// Sorting by door count, highest first, puts the room with the most doors at (0,0) as the
        /// anchor. This gives later rooms the most open doors to attach to.
        /// </summary>
        private void PlaceRooms() {
            _rooms.Sort(Room.SortByDoorCount);
            _rooms[0].Origin = new Point();
            for (int i = 0; i < _rooms.Count; i++) {
                var room = _rooms[i];
                if (room.HasOrigin()) {
                    continue;
                }

                // PlaceRoom appended the joining door last to room.Doors, so removing that door
                // from both rooms undoes the attempt. Clearing Origin keeps the room out of
                // overlap and door searches. A fresh door on some other placed room then gives the
                // next attempt a new option.
                while (!PlaceRoom(room)) {
                    //we couldn't find a valid trajectory for this room, my options to improve on this are not many,
                    //I could try to also move the room it's intersecting with, but even that might not work,
                    //but at least it's a little less brute force then global reset
                    room.Origin = null;
                    var door = room.Doors[room.Doors.Count - 1];
                    door.A.Doors.Remove(door);
                    door.B.Doors.Remove(door);
                    CreateDoor(GetPlacedRoomWithAvailableWall(room));
                }
            }
        }

        /// <summary>
        /// Picks a placed room with an unjoined door, and gives one a door first if there is none.
        /// It then fixes the door tile, joins toPlace on the opposite side and searches for an
        /// origin.
        /// </summary>
        private bool PlaceRoom(Room toPlace) {
            var a = FindPlacedRoom();
            //required if the first room is created with no doors
            if (a == null) {
                a = GetPlacedRoomWithAvailableWall(toPlace);
                CreateDoor(a);
            }

            var door = a.GetAvailableDoor(_rand);
            door.B = toPlace;
            door.BDir = DirUtils.GetOppositeDirection(door.ADir);
            // Each side carries one door, so toPlace drops its own planned door on the side that
            // now holds the shared one.
            toPlace.RemoveDoorForDirection(door.BDir);
            //the door location can't be used for this room, because it will form two conterminous doors, whether it's filled or not is not important
            toPlace.Doors.Add(door);
            return FindNewOrigin(toPlace, door);
        }

        /// <summary>
        /// Finds the smallest origin coordinates, which are at most zero because p starts at (0,0),
        /// then negates them to get a shift. A smallest origin of (-7,-3) gives a shift of (7,3)
        /// before the small extra margin.
        /// </summary>
        private void AdjustOrigins() {
            var p = new Point();
            foreach (var room in _rooms) {
                if (room.Origin.X < p.X) {
                    p.X = room.Origin.X;
                }

                if (room.Origin.Y < p.Y) {
                    p.Y = room.Origin.Y;
                }
            }

            p = -p;
            p += 1;//move off the edge a little
            foreach (var room in _rooms) {
                room.Origin += p;
                foreach (var door in room.Doors) {
                    // A shared door sits in both rooms' lists, so it is shifted only through its A
                    // room to avoid moving it twice.
                    if (door.A == room) {
                        door.P += p;
                    }
                }
            }
        }


        /// <summary>
        /// Origin is assigned while candidates are tried. On failure it is left at the last
        /// candidate, and PlaceRooms resets it to null.
        /// </summary>
        private bool FindNewOrigin(Room toPlace, Door door) {
            var potentialOrigins = toPlace.GetPotentialOrigins(door.P, door.BDir);
            potentialOrigins.Shuffle(_rand);
            foreach (var origin in potentialOrigins) {
                toPlace.Origin = origin;
                if (!OverlapsPlacedRooms(toPlace)) {
                    Console.WriteLine("Using origin " + toPlace.Origin);
                    return true;
                }
            }
            Console.WriteLine("WARNING: No valid origin, need to do something here");
            return false;
        }

        /// <summary>
        /// Walks backward so RemoveAt does not skip entries. The rooms are re-sorted because door
        /// counts changed.
        /// </summary>
        private void RemoveUnusedDoors() {
            foreach (var room in _rooms) {
                for (int i = room.Doors.Count - 1; i >= 0; i--) {
                    if (room.Doors[i].A == null || room.Doors[i].B == null) {
                        room.Doors.RemoveAt(i);
                    }
                }
            }
            _rooms.Sort(Room.SortByDoorCount);
        }

        /// <summary>
        /// Returns null when no placed room still has an unjoined door, which sends PlaceRoom to
        /// create one.
        /// </summary>
        private Room FindPlacedRoom() {
            var placedWithAvailableDoor = new List<Room>(_rooms);
            foreach (var room in _rooms) {
                if (!room.HasOrigin() || !room.HasAvailableDoors()) {
                    placedWithAvailableDoor.Remove(room);
                }
            }

            if (placedWithAvailableDoor.Count == 0) {
                Console.WriteLine("WARNING: No unplaced rooms left to pick from in MapGenerator::FindPlacedRoom");
                return null;
            }

            return placedWithAvailableDoor[_rand.Next() % placedWithAvailableDoor.Count];
        }

        /// <summary>
        /// Skips the room itself and unplaced rooms, whose null origin would make Overlaps return
        /// false anyway.
        /// </summary>
        private bool OverlapsPlacedRooms(Room toCheck) {
            foreach (var room in _rooms) {
                if (toCheck == room || !room.HasOrigin()) {
                    continue;
                }

                if (room.Overlaps(toCheck)) {
                    Console.WriteLine("Room {0} and {1} overlap with {0} at {2}", toCheck.Id, room.Id, toCheck.Origin);
                    return true;
                }
            }

            return false;
        }

        private Room GetRandomRoom(params Room[] exclude) {
            var options = new List<Room>(_rooms);
            foreach (var room in exclude) {
                options.Remove(room);
            }

            if (options.Count == 0) {
                Console.WriteLine("WARNING: No rooms left to choose from in MapGenerator::GetRandomRoom");
                return null;
            }

            return options[_rand.Next() % options.Count];
        }

        /// <summary>
        /// Shuffling first and taking the first room with a free side gives a random choice among
        /// qualifying rooms. The result is null if none qualifies.
        /// </summary>
        private Room GetPlacedRoomWithAvailableWall(params Room[] exclude) {
            var options = new List<Room>(_rooms);
            foreach (var room in exclude) {
                options.Remove(room);
            }

            foreach (var room in _rooms) {
                //we can only place new doors on rooms that are placed
                if (!room.HasOrigin()) {
                    options.Remove(room);
                }
            }

            if (options.Count == 0) {
                Console.WriteLine("WARNING: No rooms left to choose from in MapGenerator::GetRandomRoom");
                return null;
            }

            //this is suboptimal, would be better to not use rejection sampling here
            options.Shuffle(_rand);
            foreach (var room in options) {
                if (room.CanGenerateDoor()) {
                    return room;
                }
            }

            return null;
        }

        private Room FindRoom(int id) {
            foreach (var room in _rooms) {
                if (room.Id == id) {
                    return room;
                }
            }

            return null;
        }
    }
}
