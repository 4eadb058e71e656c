/*
 * Writes a map to the console as text, one line per row. Each tile type maps to a Characters
 * member whose numeric value is cast to the printed char. A decoration hint on the first layer
 * wins over the tile at that cell; otherwise the map's topmost tile is drawn. TestPrint fills a
 * fixed-size screen with random characters from the same set.
 */
using System;
using System.Collections.Generic;

namespace Mapgen.Common {
	public class MapPrinter {


		public enum Characters {
			Empty = 32,
			Floor = 46,
			Wall = 35,
			Door = 43,
			SecretFloor = 95,
			SecretWall = 126,
			SecretDoor = 37,		
			Misc0 = 48,
			Misc1 = 49, 
			Misc2 = 50,
			Misc3 = 51, 
			Misc4 = 52,
			Misc5 = 53, 
			Misc6 = 54,
			Misc7 = 55,
			Misc8 = 56,
			Misc9 = 57,
			MiscA = 65,
			MiscB = 66,
			MiscC = 67,
			MiscD = 68,
			MiscE = 69,
			MiscF = 70,
			HalfHighWall = 110
		}

		/// <summary>
		/// Public, so callers can add or change mappings after construction; any type missing from
		/// it prints as '.'.
		/// </summary>
		public Dictionary<TileType, Characters> m_tilemapping;

		public MapPrinter ()
		{
			// Each TileType is added only once, since Dictionary.Add throws on a repeated key.
			Dictionary<TileType, Characters> tm = new Dictionary<TileType, Characters> ();
			tm.Add (TileType.Empty, Characters.Empty);
			tm.Add (TileType.Floor, Characters.Floor);
			tm.Add (TileType.Wall, Characters.Wall);
			tm.Add (TileType.Door, Characters.Door);
			tm.Add (TileType.SecretFloor, Characters.SecretFloor);
			tm.Add (TileType.SecretWall, Characters.SecretWall);
			tm.Add (TileType.SecretDoor, Characters.SecretDoor);
			tm.Add (TileType.HalfHighWall, Characters.HalfHighWall);

			tm.Add (TileType.Misc0, Characters.Misc0);
			tm.Add (TileType.Misc1, Characters.Misc1);
			tm.Add (TileType.Misc2, Characters.Misc2);
			tm.Add (TileType.Misc3, Characters.Misc3);
			tm.Add (TileType.Misc4, Characters.Misc4);
			tm.Add (TileType.Misc5, Characters.Misc5);
			tm.Add (TileType.Misc6, Characters.Misc6);
			tm.Add (TileType.Misc7, Characters.Misc7);
			tm.Add (TileType.Misc8, Characters.Misc8);
			tm.Add (TileType.Misc9, Characters.Misc9);
			tm.Add (TileType.MiscA, Characters.MiscA);
			tm.Add (TileType.MiscB, Characters.MiscB);
			tm.Add (TileType.MiscC, Characters.MiscC);
			tm.Add (TileType.MiscD, Characters.MiscD);
			tm.Add (TileType.MiscE, Characters.MiscE);
			tm.Add (TileType.MiscF, Characters.MiscF);

			m_tilemapping = tm;
		}
			
		public void Print(Map m) {
			// Only layer 0's hints are consulted, while the tiles come from every layer through
			// GetTopmostTile.
			MapLayer layer = m.Layers [0];
			DecorationHints dh = layer.DecorationHints;
			for (int y = 0; y < m.Height; y++) {
				for (int x = 0; x < m.Width; x++) {
					if (dh.HasHint (x, y)) {
						Console.Write (dh.GetHint (x, y));
					} else {
						Console.Write (GetTileCharacter (m.GetTopmostTile (x, y)));
					}
				}
				Console.WriteLine ();
			}
		}

		private char GetTileCharacter(TileType toDraw) {
			return !m_tilemapping.ContainsKey (toDraw) ? '.' : (char)m_tilemapping [toDraw];
		}
			
		/// <summary>
		/// 24 rows of 80 characters, each drawn independently.
		/// </summary>
		public void TestPrint(Random rand) {
			const int ROWS = 24;
			const int COLS = 80;

			for (int y = 0; y < ROWS; y++) {
				for (int x = 0; x < COLS; x++) {
					Console.Write (GetRandomTestCharacter (rand));
				}
				Console.WriteLine ();
			}
		}

		public char GetRandomTestCharacter(Random rand) {
			Array vals = Enum.GetValues (typeof(Characters));
			// Picks one of the enum's member values at random.
			int tileval = (int)vals.GetValue (rand.Next () % vals.Length);
			return (char)tileval;
		}
	}
}
