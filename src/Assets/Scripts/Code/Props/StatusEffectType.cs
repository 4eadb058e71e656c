namespace Alsatix.Monocles {
    public enum StatusEffectType {
        Poison,
        Speed
    }
}
