namespace Alsatix.Monocles
{
    public enum SpriteAnimationType
    {
        OneShot,
        Loop
    }
}
