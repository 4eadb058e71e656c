// Stand-in for the GoKit Unity tween library: Go.to moves the named properties (or fields) of any object to their targets
// over the tween's duration, eased, on the engine's frames (a hidden "GoKit" object's Update), then calls its completion handler.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType
{
    Linear, QuadIn, QuadOut, QuadInOut, CubicOut, ElasticInOut, BounceOut,
}

public static class Go
{
    internal static readonly List<GoTween> Tweens = new List<GoTween>();
    static GoRunner _runner;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        if (_runner == null)
        {
            Tweens.Clear();
            var go = new GameObject("GoKit");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<GoRunner>();
        }
        var tween = new GoTween(target, duration, config);
        Tweens.Add(tween);
        return tween;
    }
}

class GoRunner : MonoBehaviour
{
    void Update()
    {
        foreach (var tween in Go.Tweens.ToArray())
        {
            if (tween.Step(Time.deltaTime))
                Go.Tweens.Remove(tween);
        }
    }
}

public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> Properties = new List<GoTweenProperty>();
    internal GoEaseType EaseType;
    internal float Delay;

    GoTweenConfig Add(string name, object end, bool isRelative)
    {
        Properties.Add(new GoTweenProperty { Name = name, End = end, IsRelative = isRelative });
        return this;
    }

    public GoTweenConfig localPosition(Vector3 end, bool isRelative = false) => Add("localPosition", end, isRelative);
    public GoTweenConfig position(Vector3 end, bool isRelative = false) => Add("position", end, isRelative);
    public GoTweenConfig scale(Vector3 end, bool isRelative = false) => Add("localScale", end, isRelative);
    public GoTweenConfig scale(float end, bool isRelative = false) => scale(new Vector3(end, end, end), isRelative);
    public GoTweenConfig colorProp(string propertyName, Color end, bool isRelative = false) => Add(propertyName, end, isRelative);

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        EaseType = easeType;
        return this;
    }

    public GoTweenConfig setDelay(float delay)
    {
        Delay = delay;
        return this;
    }
}

class GoTweenProperty
{
    public string Name;
    public object End;
    public bool IsRelative;
    object _start;

    public void Begin(object target)
    {
        _start = Get(target);
        if (IsRelative)
            End = Lerp(_start, End, 1f, true);
    }

    public void Apply(object target, float t)
    {
        Set(target, Lerp(_start, End, t, false));
    }

    static object Lerp(object a, object b, float t, bool add)
    {
        float s = add ? 1f : t, k = add ? 1f : 1f - t;
        if (a is Color ca && b is Color cb)
            return new Color(ca.r * k + cb.r * s, ca.g * k + cb.g * s, ca.b * k + cb.b * s, ca.a * k + cb.a * s);
        Vector3 va = (Vector3)a, vb = (Vector3)b;
        return new Vector3(va.x * k + vb.x * s, va.y * k + vb.y * s, va.z * k + vb.z * s);
    }

    object Get(object target)
    {
        var p = target.GetType().GetProperty(Name);
        return p != null ? p.GetValue(target) : target.GetType().GetField(Name).GetValue(target);
    }

    void Set(object target, object value)
    {
        var p = target.GetType().GetProperty(Name);
        if (p != null)
            p.SetValue(target, value);
        else
            target.GetType().GetField(Name).SetValue(target, value);
    }
}

public class GoTween
{
    readonly object _target;
    readonly float _duration;
    readonly GoTweenConfig _config;
    float _elapsed;
    bool _started, _complete;
    Action<GoTween> _onComplete;

    internal GoTween(object target, float duration, GoTweenConfig config)
    {
        _target = target;
        _duration = duration;
        _config = config;
    }

    public void setOnCompleteHandler(Action<GoTween> onComplete)
    {
        _onComplete = onComplete;
    }

    public IEnumerator waitForCompletion()
    {
        while (!_complete)
            yield return null;
    }

    // Advances the tween by one frame; true once it has completed.
    internal bool Step(float deltaTime)
    {
        _elapsed += deltaTime;
        if (_elapsed < _config.Delay)
            return false;
        if (!_started)
        {
            _started = true;
            foreach (var p in _config.Properties)
                p.Begin(_target);
        }
        float t = _duration > 0f ? Mathf.Clamp01((_elapsed - _config.Delay) / _duration) : 1f;
        float eased = t >= 1f ? 1f : Ease(_config.EaseType, t);
        foreach (var p in _config.Properties)
            p.Apply(_target, eased);
        if (t < 1f)
            return false;
        _complete = true;
        _onComplete?.Invoke(this);
        return true;
    }

    static float Ease(GoEaseType type, float t)
    {
        switch (type)
        {
            case GoEaseType.QuadIn: return t * t;
            case GoEaseType.QuadOut: return t * (2f - t);
            case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case GoEaseType.CubicOut: return 1f - (1f - t) * (1f - t) * (1f - t);
            case GoEaseType.ElasticInOut:
                if (t <= 0f)
                    return 0f;
                float w = (float)(2 * Math.PI / 0.45);
                float u = 2f * t - 1f;
                return u < 0f
                    ? -0.5f * (float)(Math.Pow(2, 10 * u) * Math.Sin((u - 0.1125f) * w))
                    : 0.5f * (float)(Math.Pow(2, -10 * u) * Math.Sin((u - 0.1125f) * w)) + 1f;
            case GoEaseType.BounceOut:
                if (t < 1f / 2.75f) return 7.5625f * t * t;
                if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
            default: return t;
        }
    }
}
