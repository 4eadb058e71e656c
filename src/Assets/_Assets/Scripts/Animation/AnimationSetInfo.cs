/*
 * Holds the catalog names that LoadAnimationsFromInfo resolves into an AnimationSet.
 */
using System;

[Serializable]
public class AnimationSetInfo
{
    public String Name;
    public String BackwardAnimName;
    public String ForwardAnimName;
}
