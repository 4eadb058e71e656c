/*
 * Records a door between two rooms as the list of wall points it opens. Equals also needs the same
 * Location list instance, since List compares by reference.
 */
using System.Collections.Generic;
using Mapgen.Common;

namespace Mapgen.DorteVex
{
	public class Door
	{
		public Door(Room a, Room b, List<Point> l) {
			A = a;
			B = b;
			Location = l;
		}

		public override bool Equals (object obj)
		{
			Door d = obj as Door;
			return d != null && A == d.A && B == d.B && Location == d.Location;
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		public override string ToString ()
		{
			return string.Format ("[Door A: {0} B: {1} Loc: {2}]", A.Id, B.Id, Location);
		}


		public Room A;
		public Room B;
		public List<Point> Location;
	}
}
