using System;
using System.Globalization;
using Alsatix.Monocles;
using UnityEngine;

namespace Monocles.Example
{
    // The kiosk (a show floor's machine): with MONOCLES_ATTRACT_MODE=<seconds> set, the title turns to attract_mode after
    // that long, where a movie loops with its sound until a button is pressed, and Escape (PAXShortcuts) quits the game.
    public static partial class Scenes
    {
        static void RegisterKiosk()
        {
            Register("attract_mode", () =>
            {
                var movie = New("AttractMovie");
                var player = movie.AddComponent<MoviePlayer>();
                player.MovieRenderer = movie.AddComponent<MeshRenderer>();
                player.MovieRenderer.sharedMaterial = new Material((Shader)null)
                {
                    mainTexture = new MovieTexture { name = "attract_movie", audioClip = AudioClip.Create("attract_movie_sound", 44100, 1, 44100, false) },
                };
                player.MovieAudio = movie.AddComponent<AudioSource>();
            });
        }

        // The title of a kiosk, when the setting is there.
        static void AddKiosk(TitleScreen title)
        {
            string setting = Environment.GetEnvironmentVariable("MONOCLES_ATTRACT_MODE");
            if (float.TryParse(setting, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            {
                title.UseAttractMode = true;
                title.AttractModeTime = seconds;
                title.gameObject.AddComponent<PAXShortcuts>().Code = KeyCode.Escape;
            }
        }
    }
}
