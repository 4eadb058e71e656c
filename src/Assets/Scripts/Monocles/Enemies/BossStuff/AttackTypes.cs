namespace Alsatix.Monocles
{
    public enum AttackTypes
    {
        ClawAttack,
        WaveAttack,
        SprayAttack,
        RadialAttack
    }
}
