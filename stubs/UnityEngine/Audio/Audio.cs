// Stand-in for Unity's audio: AudioClip (a length, read from WAV and Ogg headers), AudioSource (plays nothing but keeps its state: playing until the clip's length has passed in game time), AudioListener.
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }

        // The length in seconds of a WAV (data size over byte rate) or Ogg Vorbis (last granule
        // position over sample rate) file; 0 when the header is not understood.
        internal static float ReadLength(byte[] data)
        {
            if (data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
            {
                int byteRate = 0;
                for (int at = 12; at + 8 <= data.Length;)
                {
                    string id = Encoding.ASCII.GetString(data, at, 4);
                    int size = BitConverter.ToInt32(data, at + 4);
                    if (id == "fmt " && at + 20 <= data.Length) byteRate = BitConverter.ToInt32(data, at + 16);
                    if (id == "data") return byteRate > 0 ? (float)size / byteRate : 0f;
                    at += 8 + size + (size & 1);
                }
                return 0f;
            }
            if (data.Length >= 44 && Encoding.ASCII.GetString(data, 0, 4) == "OggS")
            {
                // The first page holds the Vorbis identification header, the sample rate 12 bytes into it.
                int rate = BitConverter.ToInt32(data, 27 + data[26] + 12);
                for (int at = data.Length - 14; at >= 0; at--)
                    if (data[at] == 'O' && data[at + 1] == 'g' && data[at + 2] == 'g' && data[at + 3] == 'S')
                        return rate > 0 ? BitConverter.ToInt64(data, at + 6) / (float)rate : 0f;
            }
            return 0f;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float endTime = float.NegativeInfinity;
        float oneShotEndTime = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get { return Time.time < endTime || Time.time < oneShotEndTime; }
        }

        public void Play()
        {
            endTime = clip == null ? float.NegativeInfinity : Time.time + clip.length;
        }

        public void Stop()
        {
            endTime = oneShotEndTime = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShotEndTime = Mathf.Max(oneShotEndTime, Time.time + clip.length);
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
