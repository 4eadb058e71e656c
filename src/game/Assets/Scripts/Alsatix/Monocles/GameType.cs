namespace Alsatix.Monocles
{
    public enum GameType
    {
        LocalMP,
        NetworkMP,
        SinglePlayer,
        LocalSP
    }
}
