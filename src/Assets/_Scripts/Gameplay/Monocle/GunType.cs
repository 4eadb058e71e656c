namespace Alsatix.Monocles {
  public enum GunType {
    Projectile,
    Stream
  }
}
