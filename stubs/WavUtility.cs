// Stand-in for the third-party WAV helper (WavUtility) that the audio tools call: WAV files to and
// from AudioClips, handing on to NAudio.Core.
using System.IO;
using NAudio.Wave;
using UnityEngine;

public static class WavUtility
{
    /// <summary>
    /// Reads a WAV file (any format NAudio reads) into a clip with its channels and rate.
    /// </summary>
    public static AudioClip ToAudioClip(string filePath)
    {
        using (WaveFileReader reader = new WaveFileReader(filePath))
        {
            ISampleProvider provider = reader.ToSampleProvider();
            int channels = reader.WaveFormat.Channels;
            float[] samples = new float[reader.SampleCount * channels];
            int read = 0;
            while (read < samples.Length)
            {
                int n = provider.Read(samples, read, samples.Length - read);
                if (n == 0)
                {
                    break;
                }
                read += n;
            }
            AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(filePath), read / channels, channels, reader.WaveFormat.SampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }

    /// <summary>
    /// Writes a clip as a 16-bit PCM WAV file's bytes.
    /// </summary>
    public static byte[] FromAudioClip(AudioClip clip)
    {
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        MemoryStream stream = new MemoryStream();
        using (WaveFileWriter writer = new WaveFileWriter(stream, new WaveFormat(clip.frequency, 16, clip.channels)))
        {
            writer.WriteSamples(samples, 0, samples.Length);
        }
        return stream.ToArray();
    }
}
