/*
 * Defines timed sprite frames and an animation asset built from them that can be looked up in a
 * catalog. LoadInfo fills an animation from a reference and resolves each frame's sprite by name.
 * Validate then reports missing names, materials, frames and sprites, and GetLength adds up frame
 * durations for callers such as ActorAnimator.
 */
using System;
using System.Collections.Generic;
using Alsatix.Monocles;
using UnityEngine;
using Auditory;

[Serializable]
public class SpriteAnimationFrame
{
    public String Message;
    public String SFX;
    public String SpriteName;
    /// <summary>
    /// The default is about one twelfth of a second, which is twelve frames per second.
    /// </summary>
    public float Duration = 0.08333f;
    public Sprite Sprite;
}

public class SpriteAnimation : ScriptableObject, ICatalogEntry, IModResource
{
    public List<SpriteAnimationFrame> Frames;
    public string MaterialName;
    public string Name;
    /// <summary>
    /// When set, the players start from a random frame instead of frame 0.
    /// </summary>
    public bool RandomizeStartingFrame = false;
    public string source;
    /// <summary>
    /// A Loop wraps to the first frame at its end, while a OneShot stops and reports completion.
    /// </summary>
    public SpriteAnimationType Type = SpriteAnimationType.Loop;

    public string GetName()
    {
        return Name;
    }

    public string GetModFile()
    {
        return source;
    }

    /// <summary>
    /// Checks every rule and adds one error per problem instead of stopping at the first. It
    /// returns false if any problem was found.
    /// </summary>
    public bool Validate(List<ValidationError> errors)
    {
        bool status = true;
        
        if (String.IsNullOrEmpty(Name))
        {
            status = false;
            errors.Add(new ValidationError(this, "invalid Name property"));
        }

        if (!String.IsNullOrEmpty(MaterialName))
        {
            if (MaterialCatalog.GetMaterial(MaterialName) == null)
            {
                status = false;
                errors.Add(new ValidationError(this, "invalid MaterialName property"));
            }
        }

        if (Frames.Count == 0)
        {
            status = false;
            errors.Add(new ValidationError(this, "sprite animation must contain at least one frame"));
        }

        // Sprites are only resolved by LoadInfo, so a frame whose sprite name was not found shows
        // up here under its SpriteName.
        foreach(SpriteAnimationFrame frame in Frames)
        {
            if (frame.Sprite == null)
            {
                status = false;
                errors.Add(new ValidationError(this, "couldn't find sprite for name: " + frame.SpriteName));
            }
        }

        return status;
    }

    public float GetLength()
    {
        float totalTime = 0.0f;
        for (int i = 0; i < Frames.Count; i++)
        {
            // Example: three frames of 0.1 s each add up to 0.3 s.
            totalTime += Frames[i].Duration;
        }

        return totalTime;
    }

    public bool HasMaterial()
    {
        return !String.IsNullOrEmpty(MaterialName);
    }

    public void LoadInfo(Alsatix.Monocles.AnimationReference reference)
    {
        // Both the Unity object name and Name are set, since SpriteAnimator looks animations up by
        // the object name.
        name = reference.Name;
        Name = reference.Name;
        Type = reference.Type;
        MaterialName = reference.MaterialName;
        RandomizeStartingFrame = reference.RandomizeStartingFrame;
        // Frames is rebuilt from scratch, so calling LoadInfo again throws away the earlier
        // frames.
        Frames = new List<SpriteAnimationFrame>();
        foreach (AnimationFrameReference frameReference in reference.Frames)
        {
            SpriteAnimationFrame spriteAnimationFrame = new SpriteAnimationFrame();
            spriteAnimationFrame.SpriteName = frameReference.SpriteName;
            spriteAnimationFrame.Sprite = SpriteCatalog.Instance.GetSprite(frameReference.SpriteName);
            spriteAnimationFrame.Duration = frameReference.Duration;
            spriteAnimationFrame.Message = frameReference.Message;
            spriteAnimationFrame.SFX = frameReference.SFX;
            Frames.Add(spriteAnimationFrame);
        }
    }
}
