using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alsatix.Monocles;
using Auditory;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Monocles.Example
{
    // Prints what a player would see change after a frame: the scene, the objects kept across scenes,
    // the screen's labels, buttons, sliders, toggles and focus, the screen mode, the music, the console's new lines, the heat bars,
    // and the mods' particle effects and animations that have emitted or played in this scene; and, as the renderer's stand-in,
    // the world rounded to tiles: each player's floor, tile and health, and on the players' floors each enemy, loot, prop and
    // bullet appearing, its tile when it moves a tile, and its going.
    public static partial class View
    {
        static readonly Dictionary<string, string> _shown = new Dictionary<string, string>();
        static readonly Dictionary<Component, (int id, string tile)> _things = new Dictionary<Component, (int, string)>(ReferenceEqualityComparer.Instance);
        static readonly SortedSet<string> _particles = new SortedSet<string>(), _animations = new SortedSet<string>();
        static int _nextThing;
        static string _scene;
        static int _consoleLines;

        public static void Reset()
        {
            _shown.Clear();
            _scene = null;
            _consoleLines = 0;
            _things.Clear();
            _nextThing = 0;
            _particles.Clear();
            _animations.Clear();
        }

        public static void Show()
        {
            string scene = SceneManager.GetActiveScene().name;
            if (scene != _scene)
            {
                _scene = scene;
                foreach (string key in _shown.Keys.Where(k => k.Contains('#')).ToList())
                    _shown.Remove(key);
                _things.Clear();
                _particles.Clear();
                _animations.Clear();
                Print("== scene " + scene);
            }
            ShowWorld();
            var roots = SceneManager.GetActiveScene().GetRootGameObjects();
            var kept = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && !roots.Contains(t.gameObject)).Select(t => t.name);
            See("kept", string.Join(", ", kept.OrderBy(n => n)));
            foreach (var b in Object.FindObjectsOfType<UIButton>())
                See(b, "button " + b.name, "click " + string.Join(", ", b.onClick.Select(d => d.methodName)));
            foreach (var l in Object.FindObjectsOfType<UILabel>())
                See(l, l.name, l.text);
            foreach (var s in Object.FindObjectsOfType<UISlider>())
                See(s, s.name, s.value.ToString("0.0"));
            foreach (var t in Object.FindObjectsOfType<UIToggle>())
                See(t, t.name, t.value ? "on" : "off");
            foreach (var r in Object.FindObjectsOfType<ResolutionList>())
                See(r, "selected", r.CurrentSelection == null ? "none" : r.CurrentSelection.Label.text);
            foreach (var f in Object.FindObjectsOfType<FocusManager>())
                See(f, "focus", f.GetCurrent().name);
            foreach (var l in Object.FindObjectsOfType<LoopGameIndicators>().Where(l => l.transform.childCount > 0))
                See(l, "seals", l.transform.childCount.ToString());
            See("screen", Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : " windowed"));
            var music = Object.FindObjectOfType<MusicPlayer>();
            var source = music == null ? null : music.GetComponent<AudioSource>();
            See("music", source == null || !source.isPlaying ? "none" : source.clip.name);
            ShowMore();
            Enemies.Show();
            var console = Object.FindObjectOfType<CommandExecutor>();
            if (console != null)
            {
                var lines = console.OutputList.paragraphs;
                if (lines.Count < _consoleLines)
                {
                    Print("console: (cleared)");
                    _consoleLines = 0;
                }
                for (; _consoleLines < lines.Count; _consoleLines++)
                    Print("console: " + Regex.Replace(lines[_consoleLines], @"\[([0-9A-Fa-f]{6}|-)\]", "").TrimEnd());
            }
            foreach (var o in Object.FindObjectsOfType<OverheatUI>())
                See(o, o.name, !o.Backing.enabled ? "no gun" : o.OverheatIcon.enabled ? "OVERHEAT" : "ok");
            _particles.UnionWith(Object.FindObjectsOfType<DataDrivenParticleEffect>().Where(p => p.Particles != null && p.Particles.Any(x => x.Alive)).Select(p => p.Data.Name));
            See("particles emitted", string.Join(", ", _particles));
            _animations.UnionWith(Object.FindObjectsOfType<ActorAnimator>().Where(a => a.IsPlaying && a.AnimInfo != null && a.AnimInfo.Count > 0).Select(a => a.ActiveAnimationSet.Forward.Name)
                .Concat(Object.FindObjectsOfType<SpriteAnimator>().Where(a => a.ToPlay != null).Select(a => a.ToPlay.Name)));
            See("animations played", string.Join(", ", _animations));
            ZoneContent.Show();
        }

        static string Tile(Component c) => Mathf.RoundToInt(c.transform.position.x) + "," + Mathf.RoundToInt(c.transform.position.y);

        static void ShowWorld()
        {
            var players = Object.FindObjectsOfType<Player>();
            foreach (var p in players.Where(p => p.IsDead || p.GetDestroyable().CurrentHP > 0))
            {
                var bubble = p.GetComponentInChildren<TombstoneBubble>();
                See(p, "P" + (p.GetPlayerNumber() + 1), "floor " + (p.gameObject.layer - 8) + ", tile " + Tile(p) + ", health " + p.GetDestroyable().CurrentHP
                    + (p.IsDead ? ", dead" : "") + (bubble != null && bubble.Renderer.enabled ? ", tombstone bubble" : ""));
            }
            var floors = players.Select(p => p.gameObject.layer).ToHashSet();
            var seen = Object.FindObjectsOfType<Enemy>().Cast<Component>().Concat(Object.FindObjectsOfType<LootPickup>()).Concat(Object.FindObjectsOfType<Prop>())
                .Concat(Object.FindObjectsOfType<Bullet>()).Where(c => c is Bullet || floors.Contains(c.gameObject.layer)).ToHashSet();
            Forget(_things, (c, known) => Print(Kind(c) + " " + known.id + " gone"));
            foreach (var c in _things.Keys.Where(c => !seen.Contains(c)).ToList())
            {
                _things.Remove(c);
            }
            foreach (var c in seen)
            {
                string tile = Tile(c);
                if (!_things.TryGetValue(c, out var known))
                {
                    _things[c] = (++_nextThing, tile);
                    string name = c is LootPickup loot && loot.LootInfo != null ? loot.LootInfo.Name : c is Enemy e ? e.VisibleName : c.name.Replace("(Clone)", "");
                    Print(Kind(c) + " " + _nextThing + " (" + name.Substring(name.IndexOf('-') + 1) + ") at " + tile);
                }
                else if (known.tile != tile)
                {
                    _things[c] = (known.id, tile);
                    Print(Kind(c) + " " + known.id + " at " + tile);
                }
            }
        }

        static string Kind(Component c) => c is Enemy ? "enemy" : c is LootPickup ? "loot" : c is Prop ? "prop" : "bullet";

        // A printer's objects that are destroyed: each is told with what the printer held of it, and forgotten.
        internal static void Forget<TObject, TValue>(Dictionary<TObject, TValue> known, System.Action<TObject, TValue> tell) where TObject : Object
        {
            foreach (var gone in known.Keys.Where(k => k == null).ToList())
            {
                tell(gone, known[gone]);
                known.Remove(gone);
            }
        }

        static void See(Object source, string what, string value)
        {
            if (_shown.TryGetValue(what + "#" + source.GetInstanceID(), out string old) && old == value)
                return;
            _shown[what + "#" + source.GetInstanceID()] = value;
            Print(what + ": " + value);
        }

        static void See(string what, string value)
        {
            if (_shown.TryGetValue(what, out string old) && old == value)
                return;
            _shown[what] = value;
            Print(what + ": " + value);
        }

        static void Print(string text)
        {
            System.Console.WriteLine(text);
        }
    }
}
