/*
 * Settings for the generator: area size, number of room seeds, starting room size and rectangles
 * rooms must avoid. ViolatesBounds rejects a rect that leaves the area or overlaps any invalid
 * area.
 */
using System;
using System.Collections.Generic;
using Mapgen;
using Mapgen.Common;


namespace Mapgen.DorteVex
{
	[Serializable]
	public class DorteVexParameters : MapParameters
	{
		public DorteVexParameters ()
		{

		}

		public bool ViolatesBounds(Room toCheck) {
			return ViolatesBounds (toCheck.GetBounds ());
		}

		public bool ViolatesBounds(Rect toCheck) {

			if (BoundsExceedMap (toCheck)) {
				return true;
			}
			foreach (Rect area in InvalidAreas) {
				if (toCheck.Overlaps (area)) {
					return true;
				}
			}
			return false;
		}

		public bool BoundsExceedMap(Rect toCheck) {
			// B is inclusive, so in an area 50 wide B.X may reach 49.
			return toCheck.A.X < 0 || toCheck.A.Y < 0 || toCheck.B.X >= AreaWidth || toCheck.B.Y >= AreaHeight;
		}

		public override string ToString ()
		{
			return string.Format("[DorteVexParameters Area Size: ({0}x{1}), Seeds: {2}, RoomStartSize: {3}]", AreaWidth, AreaHeight, RoomSeeds, RoomStartingSize);
		}

		public int AreaWidth;
		public int AreaHeight;
		public int RoomSeeds;
		public int RoomStartingSize;
		public List<Rect> InvalidAreas = new List<Rect>();
	}
}
