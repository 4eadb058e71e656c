namespace Alsatix.Monocles
{
    public enum FogState
    {
        Unseen,
        Active,
        Seen
    }
}
