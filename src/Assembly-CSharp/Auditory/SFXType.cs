namespace Auditory
{
    // How a sound effect uses its clips
    public enum SFXType
    {
        Single,     // plays its first clip
        Random,     // plays one of its clips at random
        Sequence    // start clip, looped clip, optional end clip (PlaySequence/StopSequence)
    }
}
