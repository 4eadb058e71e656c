namespace Mapgen.CellularAutomata
{
    public enum BoardEntry
    {
        Empty,
        Wall,
        Floor
    }
}
