using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Alsatix.Monocles;
using UnityEngine;

namespace Auditory
{
    public class SoundEffect : ICatalogEntry, IModResource
    {
        public string Name;
        public SFXType Type;
        public List<string> Clips;
        public float Volume = 1f;
        public float PitchVariance;
        public string source;

        private readonly List<AudioClip> _clips = new List<AudioClip>();

        public string GetName()
        {
            return Name;
        }

        public string GetModFile()
        {
            return source;
        }

        // Loads the clips named in the file from the mod folder, sharing clips already loaded
        public void LoadSounds(string folder, Dictionary<string, AudioClip> loaded)
        {
            _clips.Clear();
            foreach (var file in Clips)
            {
                var path = Path.Combine(folder, file);
                AudioClip clip;
                if (!loaded.TryGetValue(path, out clip) && File.Exists(path))
                {
                    clip = LoadWav(path);
                    loaded[path] = clip;
                }
                _clips.Add(clip);
            }
        }

        // 16-bit PCM wav with the canonical 44-byte header
        private static AudioClip LoadWav(string path)
        {
            var bytes = File.ReadAllBytes(path);
            int channels = BitConverter.ToInt16(bytes, 22);
            int frequency = BitConverter.ToInt32(bytes, 24);
            var data = new float[(bytes.Length - 44) / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = BitConverter.ToInt16(bytes, 44 + i * 2) / 32768f;
            }
            var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), data.Length / channels, channels, frequency, false);
            clip.SetData(data, 0);
            return clip;
        }

        public bool Validate(List<ValidationError> errors)
        {
            bool isValid = true;
            if (string.IsNullOrEmpty(Name))
            {
                isValid = false;
                errors.Add(new ValidationError(this, "invalid Name property"));
            }

            if (Clips == null || Clips.Count == 0)
            {
                isValid = false;
                errors.Add(new ValidationError(this, "sound effects must have at least one clip"));
                return isValid;
            }

            for (int i = 0; i < _clips.Count; i++)
            {
                if (_clips[i] == null)
                {
                    isValid = false;
                    errors.Add(new ValidationError(this, "missing sound file " + Clips[i]));
                }
            }
            return isValid;
        }

        private AudioClip PickClip()
        {
            if (Type == SFXType.Random)
            {
                return _clips[UnityEngine.Random.Range(0, _clips.Count)];
            }
            return _clips[0];
        }

        private void Play(AudioSource source, AudioClip clip, float pitch)
        {
            source.clip = clip;
            source.volume = Volume;
            source.pitch = pitch + UnityEngine.Random.Range(-PitchVariance, PitchVariance);
            source.Play();
        }

        public void Play(AudioSource source)
        {
            Play(source, PickClip(), 1f);
        }

        public void Stop(AudioSource source)
        {
            source.Stop();
        }

        // Plays on a temporary source at the position, removed once the clip is over
        public void PlayAtPosition(Vector3 position, float pitch = 1f)
        {
            var go = new GameObject("SFX " + Name);
            go.transform.position = position;
            var audioSource = go.AddComponent<AudioSource>();
            var clip = PickClip();
            Play(audioSource, clip, pitch);
            UnityEngine.Object.Destroy(go, clip != null ? clip.length / Mathf.Abs(audioSource.pitch) : 0f);
        }

        // Start clip once, then the loop clip until StopSequence
        public IEnumerator PlaySequence(AudioSource source)
        {
            source.loop = false;
            if (_clips.Count > 1)
            {
                Play(source, _clips[0], 1f);
                yield return new WaitForSeconds(_clips[0] != null ? _clips[0].length : 0f);
            }
            source.loop = true;
            Play(source, _clips[_clips.Count > 1 ? 1 : 0], 1f);
        }

        // Ends the loop, with the end clip if there is one
        public void StopSequence(AudioSource source)
        {
            source.loop = false;
            if (_clips.Count > 2)
            {
                Play(source, _clips[2], 1f);
            }
            else
            {
                source.Stop();
            }
        }
    }
}
