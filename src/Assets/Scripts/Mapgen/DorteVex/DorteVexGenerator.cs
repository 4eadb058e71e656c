/*
 * Builds a room-and-door map in stages that share the generator's fields. Generate seeds rooms at
 * random free spots, grows them until none can grow, finds wall stretches where two rooms touch,
 * and links all rooms with a random spanning tree of doors. The rooms become a floor layer and
 * cells, exits go at the ends of the path with the most nodes, and some unused stretches are
 * reopened as loops. A null result means growth or linking failed.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using Mapgen.Common;

namespace Mapgen.DorteVex
{
	public class DorteVexGenerator
	{
		
		public DorteVexGenerator (Random rand)
		{
			_rand = rand;
		}
			
		public Map Generate(DorteVexParameters param) {
			_params = param;
			Console.WriteLine ("Starting generation...");
			Console.WriteLine (param);

			GenerateRooms ();
			bool success = ExpandRooms ();
			if (!success) {
				return null;
			}
			DeterminePotentialConnections ();
			// Fails when the remaining rooms have no door into the connected set.
			if (!CreateDoors ()) {
				return null;
			}

			Map m = new Map(param.AreaWidth, param.AreaHeight, MapType.DorteVex);
			MapLayer layer = new MapLayer (param.AreaWidth, param.AreaHeight);
			FillLayer (layer, "floor");
			m.AddLayer (layer);
			m.Cells = CreateCells ();

			// PlaceExits sets StartCell and EndCell, which PlaceLoops reads, so it must run first.
			PlaceExits (m);
			PlaceLoops (m);
			return m;
		}

		/// <summary>
		/// Makes one cell per room with the room's Id and a copy of its bounds, then one Connection
		/// per door. Each door sits in both rooms' Doors lists, so the second sighting is skipped
		/// and both cells share one Connection.
		/// </summary>
		private List<Cell> CreateCells() {
			List<Cell> result = new List<Cell> ();
			foreach (Room r in _rooms) {
				Cell c = new Cell ();
				c.Bounds = new Rect (r.GetBounds ());
				c.Id = r.Id;
				result.Add (c);
			}

			foreach (Room r in _rooms) {
				foreach (Door d in r.Doors) {
					Cell ca = FindCell (result, d.A.Id);
					Cell cb = FindCell (result, d.B.Id);
					if (ca.GetConnectionTo (cb) != null || cb.GetConnectionTo (ca) != null) {
						continue;
					}
					Connection conn = new Connection ();
					conn.A = ca;
					conn.B = cb;
					conn.Points = new List<Point> (d.Location);
					ca.Connections.Add (conn);
					cb.Connections.Add (conn);
				}
			}
			return result;
		}

		private Cell FindCell(List<Cell> cells, int id) {
			foreach (Cell curr in cells) {
				if (curr.Id == id) {
					return curr;
				}
			}
			return null;
		}

		/// <summary>
		/// Per room, the whole bounds become floor, walls are drawn over them, then door points are
		/// turned back into floor so each door is open.
		/// </summary>
		private void FillLayer(MapLayer layer, string name) {
			layer.Name = name;
			foreach (Room r in _rooms) {
				Rect area = r.GetBounds ();
				for (int x = area.A.X; x <= area.B.X; x++) {
					for (int y = area.A.Y; y <= area.B.Y; y++) {
						layer.SetTile (x, y, TileType.Floor);
					}
				}

				ICollection<Wall> walls = r.Walls.Values;
				foreach (Wall w in walls) {
					foreach (Point p in w.Points) {
						layer.SetTile (p.X, p.Y, TileType.Wall);
					}
				}

				foreach (Door d in r.Doors) {
					foreach (Point p in d.Location) {
						layer.SetTile (p.X, p.Y, TileType.Floor);
					}
				}
			}
		}

		/// <summary>
		/// Grows a spanning tree from one random room: each pass picks a random unconnected room
		/// and, if it has a candidate door into the connected set, opens the one whose far room
		/// already has the most doors. Rooms without one are retried in later passes. Leftover
		/// candidates become _rejectedDoors for the loop phase.
		/// </summary>
		private bool CreateDoors () {
			List<Room> connected = new List<Room> ();
			List<Room> unconnected = new List<Room> ();
			unconnected.AddRange (_rooms);
			Room firstRoom = unconnected [_rand.Next (0, unconnected.Count)];
			connected.Add (firstRoom);
			unconnected.Remove (firstRoom);

			List<PotentialDoor> choices = new List<PotentialDoor> ();
			choices.AddRange (_potentialDoors);
			while (unconnected.Count > 0) {
				// Without this check the loop could spin forever when no unconnected room can
				// reach the connected set.
				if (!unconnected.Exists (u => FindViableDoors (u, connected, choices).Count > 0)) {
					return false;
				}
				Room r = unconnected [_rand.Next (0, unconnected.Count)];
				List<PotentialDoor> viable = FindViableDoors (r, connected, choices);
				if (viable.Count > 0) {
					PotentialDoor door = GetDoorThatMaximizesConnections (r, viable);
					Door d = new Door (door.A, door.B, door.GetDoorLocation ());
					door.A.AddDoor (d);
					door.B.AddDoor (d);
					choices.Remove (door);
					unconnected.Remove (r);
					connected.Add (r);
				}
			}
			_rejectedDoors.AddRange (choices);
			return true;
		}

		/// <summary>
		/// Tries each rejected door as an extra link, first in the node graph: it stays if the
		/// start-to-end path keeps its node count or has at least 5 nodes, so a baseline of 7
		/// dropping to 4 is undone. Doors touching the end cell are skipped, and a kept link is
		/// undone again if fewer than 3 leaf cells remain.
		/// </summary>
		private void PlaceLoops(Map map) {
			UnityEngine.Debug.LogFormat ("Checking {0} doors for possible loops", _rejectedDoors.Count);
			if (_rejectedDoors.Count == 0) {
				return;
			}
			if (map.GetLeafCells (true).Count < 3) {
				return;
			}

			MapGraph graph = new MapGraph ();
			graph.AddMap (map);
			Node start = graph.NodeForCell (map.StartCell);
			Node end = graph.NodeForCell (map.EndCell);

			DijkstraSolver solver = new DijkstraSolver ();
			solver.Initialize (graph.Nodes);
			int pathLength = solver.Solve (start, end).Count;
			MapLayer layer = map.FindLayer ("floor");
			int addedDoors = 0;
			foreach (PotentialDoor pd in _rejectedDoors) {
				Cell a = map.FindCell (pd.A.Id);
				if (a == map.EndCell) {
					continue;
				}
				Cell b = map.FindCell (pd.B.Id);
				if (b == map.EndCell) {
					continue;
				}
				Node na = graph.NodeForCell (a);
				Node nb = graph.NodeForCell (b);

				na.Connections.Add (nb);
				nb.Connections.Add (na);

				int pl = solver.Solve (start, end).Count;
				if (pl == pathLength || pl >= 5) {
					Connection c = new Connection ();
					c.A = a;
					c.B = b;
					List<Point> doorLoc = pd.GetDoorLocation ();
					c.Points.AddRange (doorLoc);
					a.Connections.Add (c);
					b.Connections.Add (c);
					if (map.GetLeafCells(true).Count < 3) {
						UnityEngine.Debug.Log ("Loop drops leaf cells to zero, disallowing");
						a.Connections.Remove(c);
						b.Connections.Remove(c);
						na.Connections.Remove (nb);
						nb.Connections.Remove (na);
						continue;
					}

					UnityEngine.Debug.Log ("Adding a loop!");
					UnityEngine.Debug.LogFormat ("Door has {0} points", doorLoc.Count);
					addedDoors++;
					foreach (Point p in doorLoc) {
						UnityEngine.Debug.LogFormat ("Point: {0}", p);
						// Tiles are carved only after every check passes; undone links leave these
						// points as wall.
						layer.SetTile (p.X, p.Y, TileType.Floor);
					}
				} else {
					na.Connections.Remove (nb);
					nb.Connections.Remove (na);
				}
			}
			UnityEngine.Debug.LogFormat ("Added {0} doors in loop phase", addedDoors);
		}

		/// <summary>
		/// Sorts the viable list, a fresh one from FindViableDoors, by the far room's door count,
		/// descending: far rooms with 0, 2 and 1 doors put the 2 first. Ties fall in no set order,
		/// since List.Sort is unstable.
		/// </summary>
		private PotentialDoor GetDoorThatMaximizesConnections(Room room, List<PotentialDoor> pickList) {
			pickList.Sort(delegate(PotentialDoor a, PotentialDoor b) {
				Room oa = (a.A == room) ? a.B : a.A;
				Room ob = (b.A == room) ? b.B : b.A;
				return ob.Doors.Count.CompareTo (oa.Doors.Count);
			});
			return pickList [0];
		}

		private List<PotentialDoor> FindViableDoors(Room room, List<Room> connected, List<PotentialDoor> choices) {
			List<PotentialDoor> doors = new List<PotentialDoor> ();
			foreach (PotentialDoor pd in choices) {
				if (room == pd.A) {
					if (connected.Contains (pd.B)) {
						doors.Add (pd);
					}
				} else if (room == pd.B) {
					if (connected.Contains (pd.A)) {
						doors.Add (pd);
					}
				}
			}
			return doors;
		}

		/// <summary>
		/// For each non-corner wall point of every room, steps one tile outward; if that tile lies
		/// in another room, the point becomes a door location for that unordered pair. Both rooms
		/// scan, so a pair collects points from both walls.
		/// </summary>
		private void DeterminePotentialConnections() {
			_potentialDoors = new List<PotentialDoor> ();
			_rejectedDoors = new List<PotentialDoor> ();
			foreach (Room r in _rooms) {
				foreach (Direction dir in DirUtils.All) {
					Wall w = r.Walls [dir];
					Point increment = w.GetIncrement ();
					foreach (Point testPoint in w.Points) {
						if (r.IsCorner (testPoint)) {
							continue;
						}
						Point next = testPoint + increment;
						Room other = FindRoomWithPoint (next);
						if (other != null) {
							PotentialDoor pd = FindPotentialDoor (_potentialDoors, r, other);
							if (pd == null) {
								pd = new PotentialDoor (r, other);
								_potentialDoors.Add (pd);
							}
							pd.AddPossibleLocation (testPoint);
						}
					}
				}
			}
			FilterDoors ();
			Console.WriteLine ("# of potential doors: {0}", _potentialDoors.Count);

			foreach (PotentialDoor pd in _potentialDoors) {
				Console.WriteLine("\t{0}", pd);
			}
		}

		private void FilterDoors() {
			// Walks backwards so RemoveAt does not skip the element after a removed one.
			for (int i=_potentialDoors.Count-1; i >=0; i--) {
				PotentialDoor door = _potentialDoors [i];
				if (door.GetLength () < 5) {
					_potentialDoors.RemoveAt (i);
				}
			}
		}

		private Room FindRoomWithPoint(Point p) {
			foreach (Room r in _rooms) {
				if (r.ContainsPoint (p)) {
					return r;
				}
			}
			return null;
		}

		private PotentialDoor FindPotentialDoor(List<PotentialDoor> toCheck, Room a, Room b) {
			foreach (PotentialDoor pd in toCheck) {
				if ((pd.A == a && pd.B == b) || (pd.A == b && pd.B == a)) {
					return pd;
				}
			}
			return null;
		}

		/// <summary>
		/// Room ids run from 0 to RoomSeeds - 1 and CreateCells reuses them as cell ids. A failed
		/// placement is redrawn until it is in bounds and clear of all earlier rooms.
		/// </summary>
		private void GenerateRooms() {
			_rooms = new List<Room> ();
			for (int i = 0; i < _params.RoomSeeds; i++) {
				Room room = new Room (i, GetRandomStartingPosition (), _params.RoomStartingSize);
				while(_params.ViolatesBounds(room) || OverlapsExistingRoom(room)) {
					room = new Room (i, GetRandomStartingPosition (), _params.RoomStartingSize);
				}
				_rooms.Add (room);
			}
		}

		/// <summary>
		/// Each step asks a random growing room for a direction; if the strip it would take leaves
		/// the area, hits an invalid area or overlaps another room, that direction is marked
		/// finished, otherwise the room expands. After 10000 steps it returns false.
		/// </summary>
		private bool ExpandRooms() {
			List<Room> candidates = new List<Room> ();
			candidates.AddRange (_rooms);

			int numSteps = 0;
			while (candidates.Count > 0) {
				if (numSteps > 10000) {
					Console.WriteLine ("WARNING: Exceeded max step count in generation, bailing");
					return false;
				}
				numSteps++;
				Room r = candidates [_rand.Next () % candidates.Count];
				Direction dir = r.GetPotentialExpansionDirection (_rand);
				if (dir == Direction.Invalid) {
					candidates.Remove (r);
				} else {
					Rect testBounds = r.GetExpansionTestBounds (dir);
					if (_params.ViolatesBounds (testBounds) || BoundsOverlapRoom (testBounds, r)) {
						r.MarkDirectionFinished (dir);
					} else {
						r.Expand (dir);
					}
				}
			}
			Console.WriteLine ("Total steps: " + numSteps);
			return true;
		}

		private bool OverlapsExistingRoom(Room toAdd) {
			foreach (Room r in _rooms) {
				if (toAdd.Overlaps (r)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The growing room is excluded so its own area is not counted as an overlap.
		/// </summary>
		private bool BoundsOverlapRoom(Rect bounds, params Room[] toExclude) {
			List<Room> remaining = new List<Room> ();
			remaining.AddRange (_rooms);
			foreach (Room exclude in toExclude) {
				remaining.Remove (exclude);
			}
			foreach (Room r in remaining) {
				if (r.Overlaps (bounds)) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Keeps seeds RoomStartingSize away from each edge: width 50 and size 4 give X in 4..45.
		/// </summary>
		private Point GetRandomStartingPosition() {
			return GetRandomPosition (_params.RoomStartingSize, _params.AreaWidth - _params.RoomStartingSize, _params.RoomStartingSize, _params.AreaHeight - _params.RoomStartingSize);
		}

		private Point GetRandomPosition(int minX, int maxX, int minY, int maxY) {
			return new Point (minX + (_rand.Next () % (maxX - minX)), minY + (_rand.Next () % (maxY - minY)));
		}

		/// <summary>
		/// With more than one cell, start and end are the first and last cells of the longest path
		/// GetPaths returns, placed at cell centres; a single cell leaves both unset.
		/// </summary>
		private void PlaceExits(Map m) {
			MapGraph graph = new MapGraph ();
			graph.AddMap (m);
			if (m.Cells.Count > 1) {
				List<List<Node>> paths = graph.GetPaths (null);
				paths.Sort(delegate(List<Node> a, List<Node> b) {
					return b.Count.CompareTo(a.Count);
				});
				List<Node> best = paths [0];

				m.StartCell = best [0].GetData<Cell> ("cell");
				m.StartingPosition = m.StartCell.GetCenter ();
				m.EndCell = best [best.Count - 1].GetData<Cell> ("cell");
				m.EndingPosition = m.EndCell.GetCenter ();
			}
		}

		private DorteVexParameters _params;
		private List<PotentialDoor> _potentialDoors = null;
		/// <summary>
		/// Shared across Generate calls, so repeated calls continue one random sequence.
		/// </summary>
		private readonly System.Random _rand;
		private List<PotentialDoor> _rejectedDoors = null;
		private List<Room> _rooms = null;
	}
}
