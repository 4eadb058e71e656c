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
    // the screen's labels, buttons, sliders, toggles and focus, the screen mode, the music and the console's new lines.
    public static class View
    {
        static readonly Dictionary<string, string> _shown = new Dictionary<string, string>();
        static string _scene;
        static int _consoleLines;

        public static void Reset()
        {
            _shown.Clear();
            _scene = null;
            _consoleLines = 0;
        }

        public static void Show()
        {
            string scene = SceneManager.GetActiveScene().name;
            if (scene != _scene)
            {
                _scene = scene;
                foreach (string key in _shown.Keys.Where(k => k.Contains('#')).ToList())
                    _shown.Remove(key);
                Print("== scene " + scene);
            }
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
            See("screen", Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : " windowed"));
            var music = Object.FindObjectOfType<MusicPlayer>();
            var source = music == null ? null : music.GetComponent<AudioSource>();
            See("music", source == null || !source.isPlaying ? "none" : source.clip.name);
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
            ZoneContent.Show();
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
