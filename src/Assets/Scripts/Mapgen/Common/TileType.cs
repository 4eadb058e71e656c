namespace Mapgen.Common {
	public enum TileType {
		Empty,
		Floor,
		Wall,
		Door,
		SecretFloor,
		SecretWall,
		SecretDoor,
		HalfHighWall,
		Misc0, Misc1, Misc2, Misc3, Misc4, Misc5, Misc6, Misc7, Misc8, Misc9,
		MiscA, MiscB, MiscC, MiscD, MiscE, MiscF
	}
}
