using System.Linq;
using System.Reflection;
using System.Text;
using Alsatix.Monocles;
using UnityEngine;

namespace Monocles.Example
{
    public static partial class View
    {
        // What the keyboard player, the kiosk and the testers show: the console's state and its input line, the movie,
        // the keyboard player (where, its aim, firing), UI texts, fields and lists, the particle tester's effects, and DJMTest's pathing map (as the inspector shows it).
        static void ShowMore()
        {
            var console = Object.FindObjectOfType<CommandExecutor>();
            if (console != null)
            {
                See("console shown", console.Root.gameObject.activeSelf ? "yes" : "no");
                if (console.Root.gameObject.activeSelf)
                    See("console input", console.InputField.value);
            }
            foreach (var p in Object.FindObjectsOfType<Player>().Where(p => p.Device != null && p.Device.Name == KeyboardControls.KeyboardControlsName && p.Gun != null))
                See(p, "keyboard player", "at " + Mathf.RoundToInt(p.transform.position.x) + ", " + Mathf.RoundToInt(p.transform.position.y)
                    + ", aiming at " + Mathf.RoundToInt(p.Gun.GetAngle() / 5f) * 5 + " degrees" + (p.Gun.IsFiring ? ", firing" : ""));
            foreach (var m in Object.FindObjectsOfType<MoviePlayer>())
            {
                var movie = (MovieTexture)m.MovieRenderer.sharedMaterial.mainTexture;
                See(m, "movie", movie.name + (movie.isPlaying ? " playing" : " stopped") + (movie.loop ? ", looping" : "") + (m.MovieAudio.isPlaying ? ", sound " + m.MovieAudio.clip.name : ""));
            }
            foreach (var t in Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.enabled))
                See(t, t.name, t.text);
            foreach (var f in Object.FindObjectsOfType<UnityEngine.UI.InputField>())
                See(f, f.name, f.text);
            foreach (var d in Object.FindObjectsOfType<UnityEngine.UI.Dropdown>().Where(d => d.options.Count > 0))
                See(d, d.name, d.options[d.value].text + " (of " + string.Join(", ", d.options.Select(o => o.text)) + ")");
            foreach (var p in Object.FindObjectOfType<ParticleSystemTester>() == null ? new DataDrivenParticleEffect[0] : Object.FindObjectsOfType<DataDrivenParticleEffect>())
                See(p, "particle " + p.name, (p.IsPlaying ? "playing" : "stopped") + " at " + p.transform.position);
            foreach (var test in Object.FindObjectsOfType<DJMTest>())
            {
                var map = (DijkstraMap)typeof(DJMTest).GetField("dm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(test);
                if (map != null)
                    See(test, "pathing map", PathingMap(map));
            }
        }

        // One character a tile, top row first: '#' not walkable, the distance from the goal ('0'-'9', then 'a'-'z').
        static string PathingMap(DijkstraMap map)
        {
            const string steps = "0123456789abcdefghijklmnopqrstuvwxyz";
            var text = new StringBuilder(map.GetWidth() + "x" + map.GetHeight());
            for (int y = map.GetHeight() - 1; y >= 0; y--)
            {
                text.Append('\n');
                for (int x = 0; x < map.GetWidth(); x++)
                {
                    float weight = map.GetWeight(x, y);
                    text.Append(weight < 0 ? '#' : steps[System.Math.Min(steps.Length - 1, (int)weight)]);
                }
            }
            return text.ToString();
        }
    }
}
