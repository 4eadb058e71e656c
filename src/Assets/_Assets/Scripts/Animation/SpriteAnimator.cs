/*
 * Runs a list of sprite animations on a SpriteRenderer from its own Update, keeping track of the
 * animation, the frame and the time passed. Play or PlaySpecificAnimation picks an animation and
 * shows its starting sprite. Update then steps frames, plays sound effects from the catalog at
 * this object's position and sends frame messages to EventHandler. With FallThroughOnFinish, a
 * finished one-shot hands over to the next animation in the list. HandleVisibility hides the
 * renderer when playback ends and shows it when playback starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Alsatix.Monocles;
using Auditory;

public class SpriteAnimator : MonoBehaviour
{
    public List<SpriteAnimation> AnimationList;
    public GameObject EventHandler;
    public bool FallThroughOnFinish = false;
    public bool HandleVisibility = false;
    public bool PlayOnStart;
    public SpriteRenderer Renderer;
    public SpriteAnimation ToPlay;

    /// <summary>
    /// Index into AnimationList of the animation being played.
    /// </summary>
    private int _currentAnim;
    private bool _done = true;
    private int _currentFrame;
    private float _timeSinceLastFrame;

    /// <summary>
    /// Replaces the list with a single catalog animation and shows its first sprite, but does not
    /// start playback; call Play or set PlayOnStart.
    /// </summary>
    public void ConfigWithAssetName(string asset)
    {
        SpriteAnimation scriptableAnim = Catalog<SpriteAnimation>.GetEntryByName(asset);
        AnimationList = new List<SpriteAnimation>() { scriptableAnim };
        ToPlay = scriptableAnim;
        
        Renderer.sprite = scriptableAnim.Frames[0].Sprite;
    }

    void Start()
    {
        if (PlayOnStart)
        {
            Play();
        }
    }
    
    void Update()
    {
        if (_done)
        {
            return;
        }

        // Uses the same timing as ActorAnimator: at most one frame step per Update, with the
        // overshoot carried over.
        _timeSinceLastFrame += Time.deltaTime;

        SpriteAnimationFrame frame = GetCurrentAnimation().Frames[_currentFrame];

        if(_timeSinceLastFrame >= frame.Duration)
        {
            _timeSinceLastFrame -= frame.Duration;
            _currentFrame++;
            UpdateFrame();
        }
    }

    private void UpdateFrame()
    {
        SpriteAnimation curAnim = GetCurrentAnimation();
        if (_currentFrame >= curAnim.Frames.Count)
        {
            if (curAnim.Type == SpriteAnimationType.OneShot)
            {
                // Chaining stops at the last entry in the list, which then ends like any one-shot.
                if(FallThroughOnFinish && _currentAnim < AnimationList.Count - 1)
                {
                    // play the next animation!
                    PlayNextAnimation();
                    return;
                }

                _done = true;

                if(EventHandler != null)
                    EventHandler.SendMessage("OnAnimationComplete", this);

                // The renderer is hidden only at the end of a one-shot chain; Stop leaves it
                // visible.
                if(HandleVisibility)
                    Renderer.enabled = false;
                return;
            }
            else if (curAnim.Type == SpriteAnimationType.Loop)
            {
                _currentFrame = 0;
            }
            
        }

        // The sound plays before the sprite changes, and the message is sent after it.
        if (!String.IsNullOrEmpty(curAnim.Frames[_currentFrame].SFX))
        {
            SoundEffect sfx = Catalog<SoundEffect>.GetEntryByName(curAnim.Frames[_currentFrame].SFX);
            sfx.PlayAtPosition(transform.position);
        }

        UpdateCurrentFrame();
        if (EventHandler != null && !String.IsNullOrEmpty(curAnim.Frames[_currentFrame].Message))
        {
            EventHandler.SendMessage(curAnim.Frames[_currentFrame].Message, this);
        }
    }

    private void UpdateCurrentFrame()
    {
        Renderer.sprite = GetCurrentAnimation().Frames[_currentFrame].Sprite;
    }

    /// <summary>
    /// When there is no list, falls back to ToPlay and logs a warning on every call.
    /// </summary>
    private SpriteAnimation GetCurrentAnimation()
    {
        if (AnimationList == null || AnimationList.Count == 0)
        {
            Debug.LogWarning("Invalid SpriteAnimator settings on: " + name);
            return ToPlay;
        }

        return AnimationList[_currentAnim];
    }

    private void PlayNextAnimation()
    {
        _currentAnim++;
        _currentFrame = 0;
        SpriteAnimation curAnim = GetCurrentAnimation();

        if (curAnim.RandomizeStartingFrame)
        {
            _currentFrame = UnityEngine.Random.Range(0, curAnim.Frames.Count);
        }

        _timeSinceLastFrame = 0.0f;
        // Only the sprite is set here, so the starting frame's SFX and Message do not fire; frames
        // reached later through Update do fire them.
        UpdateCurrentFrame();
        if (HandleVisibility)
        {
            Renderer.enabled = true;
        }
        _done = false;
    }

    public void Play()
    {
        // Always resolves to index 0, since the search returns the first entry whose name matches.
        PlaySpecificAnimation(AnimationList[0].name);
    }

    public void PlaySpecificAnimation(string animName)
    {
        // An unknown name logs a warning and falls back to the first animation.
        _currentAnim = FindIndexForAnimation(animName);
        _currentFrame = 0;
        SpriteAnimation curAnim = GetCurrentAnimation();

        if (curAnim.RandomizeStartingFrame)
        {
            _currentFrame = UnityEngine.Random.Range(0, curAnim.Frames.Count);
        }

        _timeSinceLastFrame = 0.0f;
        UpdateCurrentFrame();
        if (HandleVisibility)
        {
            Renderer.enabled = true;
        }
        _done = false;
    }

    /// <summary>
    /// Freezes on the current sprite without hiding it or sending OnAnimationComplete.
    /// </summary>
    public void Stop()
    {
        _done = true;
    }

    private int FindIndexForAnimation(string toFind)
    {
        for(int i = 0; i < AnimationList.Count; i++)
        {
            // Matches the Unity object name, which SpriteAnimation.LoadInfo sets equal to Name.
            // The first match wins.
            if(AnimationList[i].name == toFind)
            {
                return i;
            }
        }

        Debug.LogWarning("Sprite Animator couldn't find animation " + toFind + " on object " + name);
        return 0;
    }
}
