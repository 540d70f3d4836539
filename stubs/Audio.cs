// A stand-in of the Unity engine's audio, not Unity itself: nothing is heard, but clips,
// sources and the mixer keep their state, and playback advances with the engine's frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        /// <summary>A blank clip of lengthSamples samples at frequency samples a second.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, frequency = frequency };
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        double position;
        double clock;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }
        public int timeSamples { get => (int)position; set => position = value; }

        /// <summary>The one-shots still playing, with their volume scale.</summary>
        public readonly List<(AudioClip clip, float volumeScale, double endsAt)> oneShots = new();

        public void Play()
        {
            position = 0;
            isPlaying = clip;
        }

        public void Stop()
        {
            position = 0;
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip) oneShots.Add((clip, volumeScale, clock + clip.length));
        }

        internal void Advance(float seconds)
        {
            clock += seconds;
            oneShots.RemoveAll(shot => shot.endsAt <= clock);
            if (!isPlaying) return;
            position += (double)seconds * clip.frequency * pitch;
            if (position < clip.samples) return;
            if (loop) position %= clip.samples;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new();

        /// <summary>A mixer that exposes the named parameters, and no others.</summary>
        public AudioMixer(params string[] exposedParameters)
        {
            foreach (var parameter in exposedParameters) parameters[parameter] = 0f;
        }

        public bool SetFloat(string name, float value)
        {
            if (!parameters.ContainsKey(name)) return false;
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public sealed class AudioMixerGroup : Object { }
}
