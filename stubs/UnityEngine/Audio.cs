// Part of the stand-in for the Unity engine: audio sources and clips; there is no sound device, clips hold their samples.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Interleaved samples, channels values per sample frame.
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return (float)samples / frequency; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        // offsetSamples counts sample frames; past the end of the clip the copy wraps round to its start.
        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            }
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(offsetSamples * channels + i) % this.data.Length];
            }
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        [NonSerialized]
        bool playing;
        [NonSerialized]
        float startTime;

        // A clip plays for its length (shortened or lengthened by pitch) from Play unless it loops or is stopped.
        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Time.time - startTime < clip.length / Math.Abs(pitch)); }
        }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
