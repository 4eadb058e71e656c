namespace Alsatix.Monocles
{
    public enum TrapState
    {
        Idle,
        Active
    }
}
