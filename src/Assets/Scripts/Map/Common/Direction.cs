namespace Mapgen.Common
{
    public enum Direction
    {
        North,
        South,
        East,
        West,
        Invalid
    }
}
