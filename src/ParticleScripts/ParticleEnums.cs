namespace Alsatix.Monocles
{
    public enum EmitterType { Circle, Square }
    public enum ParticleEmitType { Burst, Time }
    public enum ParticleColorType { None, Gradient, Fixed }
    public enum ParticleScaleType { None, Curve, Fixed }
    public enum ParticleSpriteType { Fixed, Random, Animation }
    public enum ParticleAngularVelocityType { None, ExplicitAngularVelocity }
    public enum ParticleRotationType { ExplicitRotation, InheritFromHeading }
    public enum ParticleHeadingBasis { Random, FromCenter, ExplicitVelocity }
    public enum ParticleForceType { Multiplier, Explicit }
    public enum ParticleAngularForceType { ExplicitAngularForce }
}
