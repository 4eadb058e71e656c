/*
 * Plays named pairs of directional sprite animations on an Actor, choosing the forward or backward
 * animation each tick from Actor.BackFacing. Awake turns the sets into a dictionary keyed by name.
 * Play selects a set and shows its first frame. This component has no Update of its own, so frames
 * only advance when the owner calls UpdateAnimator, which adds up time and steps frames. Each
 * frame it shows can send a message to EventHandler and the Actor, play a sound through the Actor
 * and swap the sprite, and finishing a one-shot raises OnAnimationComplete.
 */
using System;
using System.Collections.Generic;
using Alsatix.Monocles;
using UnityEngine;

public class ActorAnimator : MonoBehaviour
{
    public AnimationSet ActiveAnimationSet;
    public Actor Actor;
    public List<AnimationSet> Animations;
    public List<AnimationSetInfo> AnimInfo;
    public GameObject EventHandler;

    /// <summary>
    /// The direction variant currently on screen. It is compared with the Actor's facing on each
    /// tick to detect a turn.
    /// </summary>
    private SpriteAnimation _activeAnimation;
    private Dictionary<String, AnimationSet> _animDict;
    /// <summary>
    /// Starts true, so nothing advances until Play runs.
    /// </summary>
    private bool _done = true;
    private int _currentFrame;
    private float _timeSinceLastFrame;

    public bool IsPlaying
    {
        get
        {
            return !_done;
        }
    }

    /// <summary>
    /// When AnimInfo has entries, rebuilds Animations from catalog lookups and replaces any list
    /// assigned in the inspector. Otherwise Animations is left as it is.
    /// </summary>
    public void LoadAnimationsFromInfo()
    {
        if (AnimInfo == null || AnimInfo.Count == 0)
            return;

        Animations = new List<AnimationSet>();
        foreach (AnimationSetInfo animInfo in AnimInfo)
        {
            AnimationSet animSet = new AnimationSet();
            animSet.Name = animInfo.Name;
            animSet.Forward = Catalog<SpriteAnimation>.GetEntryByName(animInfo.ForwardAnimName);
            animSet.Backward = Catalog<SpriteAnimation>.GetEntryByName(animInfo.BackwardAnimName);
            Animations.Add(animSet);
        }
    }

    void Awake()
    {
        LoadAnimationsFromInfo();

        // Keyed by set name; if a name repeats, the last set in the list wins.
        _animDict = new Dictionary<string, AnimationSet>();
        foreach (AnimationSet animSet in Animations)
        {
            _animDict[animSet.Name] = animSet;
        }
    }

    public void UpdateAnimator()
    {
        if (_done)
            return;

        SpriteAnimation current = Actor.BackFacing ?
            ActiveAnimationSet.Backward :
            ActiveAnimationSet.Forward;

        // A change of facing restarts the other direction at frame 0. This tick is spent only on
        // showing it, so no time is added.
        if (current != _activeAnimation)
        {
            // we've changed directions! reset to first frame on new direction!
            _activeAnimation = current;
            _currentFrame = 0;
            _timeSinceLastFrame = 0.0f;
            UpdateMaterialIfNeeded();
            UpdateFrame();
            return;
        }

        // Advances at most one frame per call and keeps the overshoot: with a 0.08333 s frame and
        // 0.1 s of delta, 0.01667 s carries into the next frame.
        _timeSinceLastFrame += Time.deltaTime;
        SpriteAnimationFrame frame = _activeAnimation.Frames[_currentFrame];
        if (_timeSinceLastFrame >= frame.Duration)
        {
            _timeSinceLastFrame -= frame.Duration;
            _currentFrame++;
            UpdateFrame();
        }
    }

    private void UpdateMaterialIfNeeded()
    {
        if (_activeAnimation.HasMaterial())
        {
            Material mat = MaterialCatalog.GetMaterial(_activeAnimation.MaterialName);
            Actor.GetComponent<Renderer>().material = mat;
            Actor.PopulateMaterial();
        }
    }

    private void UpdateFrame()
    {
        // Past the last frame, a OneShot stops and leaves its final sprite in place, while a Loop
        // wraps to frame 0.
        if (_currentFrame >= _activeAnimation.Frames.Count)
        {
            // Animator is done!
            if (_activeAnimation.Type == SpriteAnimationType.OneShot)
            {
                // The completion is reported to EventHandler, if one is set, and always to the
                // Actor.
                _done = true;
                if (EventHandler != null)
                    EventHandler.SendMessage("OnAnimationComplete", this, SendMessageOptions.DontRequireReceiver);
                Actor.ProcessEvent("OnAnimationComplete");
                return;
            }
            else if (_activeAnimation.Type == SpriteAnimationType.Loop)
            {
                _currentFrame = 0;
            }
        }

        SpriteAnimationFrame frame = _activeAnimation.Frames[_currentFrame];
        // The frame's message reaches the Actor only when EventHandler is also set.
        if (EventHandler != null && !String.IsNullOrEmpty(frame.Message))
        {
            EventHandler.SendMessage(frame.Message, this, SendMessageOptions.DontRequireReceiver);
            Actor.ProcessEvent(frame.Message);
        }

        if (!String.IsNullOrEmpty(frame.SFX))
        {
            Actor.PlaySFX(frame.SFX);
        }

        Actor.Renderer.sprite = frame.Sprite;
    }


    public void Play(String key)
    {
        if (!_animDict.ContainsKey(key))
        {
            Debug.LogWarning(name + " has no animation named " + key);
            return;
        }

        AnimationSet animSet = _animDict[key];
        // Asking again for the active set while it runs is ignored, but a finished one-shot can be
        // restarted.
        if (animSet == ActiveAnimationSet && IsPlaying)
        {
            // don't restart this
            return;
        }

        ActiveAnimationSet = _animDict[key];

        _activeAnimation = Actor.BackFacing ?
            ActiveAnimationSet.Backward :
            ActiveAnimationSet.Forward;

		if (_activeAnimation.RandomizeStartingFrame)
		{
			// Range with integer bounds excludes the maximum, so the start is from 0 to Count - 1.
			_currentFrame = UnityEngine.Random.Range(0, _activeAnimation.Frames.Count);
		}
		else
		{

			_currentFrame = 0;
		}
		// The material is applied before the first frame, and UpdateFrame fires that frame's
		// message and sound at once.
		UpdateMaterialIfNeeded();
        UpdateFrame();
        // The timer and flag are reset after the first frame is shown, so the next UpdateAnimator
        // times that frame from zero.
        _timeSinceLastFrame = 0.0f;
        _done = false;
    }

    public float GetAnimationLength(String key)
    {
        if (_animDict.ContainsKey(key))
        {
            AnimationSet animSet = _animDict[key];
            // The length always comes from the forward variant; an unknown key gives 0.
            return animSet.Forward.GetLength();
        }

        return 0.0f;
    }

    public String GetActiveAnimationName()
    {
        return ActiveAnimationSet.Name;
    }
}
