/*
 * Describes one cell in a grid of map sections. It records which of its four sides open to a
 * neighbour, its start, end, main-path, frozen and visited flags, and its grid position x,y.
 * Openings can be read from a string of the letters n, s, e and w and written back the same way.
 * ConnectTo and IsConnected keep the flags of two cells one step apart consistent with each other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mapgen.SectionedMap {
	public class SectionRequirements {
		public bool North, South, East, West;
		public bool Start, End;
		public bool MainPath;
		public bool Frozen;
		public bool Visited;
		public int x, y;

		public SectionRequirements() {
			North = false;
			South = false;
			East = false;
			West = false;
		}

		/// <summary>
		/// Letters may appear in any order and other characters are ignored, so "wn" opens north
		/// and west; ToString then writes it back as "nw".
		/// </summary>
		public SectionRequirements(string path) {
			North = path.IndexOf('n') > -1;
			South = path.IndexOf('s') > -1;
			East = path.IndexOf('e') > -1;
			West = path.IndexOf('w') > -1;
		}

		public int GetConnectionCount() {
			int count = 0;
			if (North) {
				++count;
			}

			if (South) {
				++count;
			}

			if (East) {
				++count;
			}

			if (West) {
				++count;
			}

			return count;
		}

		/// <summary>
		/// Requires the two cells to be one step apart, counting x and y steps together. Diagonal
		/// or distant cells are only logged. A larger y counts as north here: a neighbour at y+1
		/// gets South while this cell gets North.
		/// </summary>
		public void ConnectTo(SectionRequirements neighbor) {
			int dx = (neighbor.x - x);
			int dy = (neighbor.y - y);
			int dist = Math.Abs(dx) + Math.Abs(dy);
			if (dist != 1) {
				Debug.LogErrorFormat("Can't connect sections at {0},{1} and {2},{3}", x, y, neighbor.x, neighbor.y);
				return;
			}

			// we're only going to connect, not disconnect
			if (dx == 1) {//east-west
				East = true;
				neighbor.West = true;
			} else if (dx == -1) {
				West = true;
				neighbor.East = true;
			} else if (dy == 1) {//north-south
				North = true;
				neighbor.South = true;
			} else if (dy == -1) {
				South = true;
				neighbor.North = true;
			}
		}

		/// <summary>
		/// Both flags must be set, so a one-sided opening reads as not connected.
		/// </summary>
		public bool IsConnected(SectionRequirements neighbor) {
			int dx = (neighbor.x - x);
			int dy = (neighbor.y - y);
			int dist = Math.Abs(dx) + Math.Abs(dy);
			if (dist != 1) {
				Debug.LogErrorFormat("Can't connect sections at {0},{1} and {2},{3}", x, y, neighbor.x, neighbor.y);
				return false;
			}

			if (dx == 1) {//east-west
				return East && neighbor.West;
			} else if (dx == -1) {
				return West && neighbor.East;
			} else if (dy == 1) {//north-south
				return North && neighbor.South;
			} else if (dy == -1) {
				return South && neighbor.North;
			}

			return false;
		}

		/// <summary>
		/// Returns true as soon as any cell in the list is one step away; an empty list gives
		/// false.
		/// </summary>
		public bool IsAdjacentTo(List<SectionRequirements> toCheck) {
			foreach (var r in toCheck) {
				if (IsAdjacentTo(r)) {
					return true;
				}
			}

			return false;
		}

		public bool IsAdjacentTo(SectionRequirements toCheck) {
			int dx = (toCheck.x - x);
			int dy = (toCheck.y - y);
			int dist = Math.Abs(dx) + Math.Abs(dy);
			return dist == 1;
		}

		public override string ToString() {
			var s = new StringBuilder(4);
			if (North) {
				s.Append('n');
			}

			if (South) {
				s.Append('s');
			}

			if (East) {
				s.Append('e');
			}

			if (West) {
				s.Append('w');
			}

			return s.ToString();
		}
	}
}
