namespace Mapgen.Common {
	public enum MapType {
		CellularAutomata,
		DorteVex,
		Hub,
		JoinRoom,
		Sectioned
	}
}
