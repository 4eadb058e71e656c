namespace Alsatix.Monocles
{
    public enum EnemyGenerationDensity
    {
        Low,
        Medium,
        High
    }

    public enum GenerationType
    {
        Weighted
    }
}
