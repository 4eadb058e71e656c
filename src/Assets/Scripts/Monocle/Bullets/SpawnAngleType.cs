namespace Alsatix.Monocles
{
    public enum SpawnAngleType
    {
        FixedAngle,
        InheritRotation
    }
}
