/*
 * Pairs a set name with its back-facing and forward-facing sprite animations.
 */
using System;

[Serializable]
public class AnimationSet
{
    public String Name;
    public SpriteAnimation Backward;
    public SpriteAnimation Forward;
}
