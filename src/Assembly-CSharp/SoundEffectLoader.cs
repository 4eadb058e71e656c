/*
 * Loads sound effects from each file in the index's "sounds" array, has each one load its audio
 * through the shared clip cache, and adds it to the sound catalog. DestroyAllClips empties that
 * cache, and Validate checks the catalog.
 */
using System.Collections.Generic;
using System.IO;
using TinyJSON;

namespace Alsatix.Monocles
{
    public class SoundEffectLoader : BaseLoader
    {

        /// <summary>
        /// Shared across all sound collections and kept until DestroyAllClips, which ModLoader
        /// calls before reloading sounds.
        /// </summary>
        public static Dictionary<string, UnityEngine.AudioClip> LoadedClips = new Dictionary<string, UnityEngine.AudioClip>();
        public static void LoadCollection(Variant indexObj, string baseModName, string modName, string path)
        {
            ProxyArray soundFiles = indexObj["sounds"] as ProxyArray;
            foreach (var file in soundFiles)
            {
                var fileName = file.ToString();
                LoadSoundEffect(path, fileName);
            }
        }

        public static void LoadSoundEffect(string path, string file)
        {
            string filePath = Path.Combine(path, file);
            var variant = ReadJsonFile(filePath);
            Auditory.SoundEffect sfx = variant.Make<Auditory.SoundEffect>();
            sfx.source = filePath;
            // Unlike the other loaders, no resource scan or mod name prefix runs here.
            sfx.LoadSounds(path, LoadedClips);
            Catalog<Auditory.SoundEffect>.Add(sfx);
        }

        public static void DestroyAllClips()
        {
            var keys = LoadedClips.Keys;
            foreach(var key in keys)
            {
                var clip = LoadedClips[key];
                UnityEngine.Object.Destroy(clip);
            }
            // Cleared only after the loop, because changing the dictionary while enumerating its
            // keys would throw.
            LoadedClips.Clear();
        }

        public static void Validate(List<ValidationError> errors)
        {
            List<Auditory.SoundEffect> soundEffects = Catalog<Auditory.SoundEffect>.GetAllEntries();

            foreach (Auditory.SoundEffect soundEffect in soundEffects)
            {
                soundEffect.Validate(errors);
            }
        }

    }
}
