// A stand-in for the FMOD sound engine, no sound output: a sound read from WAV data and a channel that plays it by the clock.
using System;
using System.Diagnostics;
using System.Text;

namespace FMOD
{
    public class Sound
    {
        internal float[] samples; // mono mix, -1..1
        internal int rate;

        internal double LengthMs { get { return samples.Length * 1000.0 / rate; } }

        /// <summary>
        /// Reads a RIFF WAVE holding 8 or 16 bit PCM, mono or stereo, from the first length bytes.
        /// </summary>
        internal static RESULT fromWav(byte[] d, int length, ref Sound sound)
        {
            if (length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return RESULT.ERR_FORMAT;
            int format = 0, channels = 0, rate = 0, bits = 0, dataPos = -1, dataLen = 0;
            for (int p = 12; p + 8 <= length; )
            {
                string id = Encoding.ASCII.GetString(d, p, 4);
                int size = BitConverter.ToInt32(d, p + 4);
                if (size < 0) break;
                if (id == "fmt " && size >= 16 && p + 24 <= length)
                {
                    format = BitConverter.ToInt16(d, p + 8);
                    channels = BitConverter.ToInt16(d, p + 10);
                    rate = BitConverter.ToInt32(d, p + 12);
                    bits = BitConverter.ToInt16(d, p + 22);
                }
                else if (id == "data")
                {
                    dataPos = p + 8;
                    dataLen = Math.Min(size, length - dataPos);
                    break;
                }
                p += 8 + size + (size & 1);
            }
            if (format != 1 || (channels != 1 && channels != 2) || (bits != 8 && bits != 16) || rate <= 0 || dataPos < 0) return RESULT.ERR_FORMAT;
            Sound s = new Sound();
            s.rate = rate;
            int blockAlign = channels * bits / 8;
            s.samples = new float[dataLen / blockAlign];
            for (int i = 0; i < s.samples.Length; i++)
            {
                float sum = 0;
                for (int c = 0; c < channels; c++)
                {
                    int o = dataPos + i * blockAlign + c * bits / 8;
                    sum += bits == 8 ? (d[o] - 128) / 128f : BitConverter.ToInt16(d, o) / 32768f;
                }
                s.samples[i] = sum / channels;
            }
            sound = s;
            return RESULT.OK;
        }

        /// <summary>
        /// lengthtype is ignored and the length is always in milliseconds in this stub, unlike
        /// FMOD, which gives it in the unit asked for, such as PCM samples.
        /// </summary>
        public RESULT getLength(ref uint length, TIMEUNIT lengthtype)
        {
            length = (uint)LengthMs;
            return RESULT.OK;
        }

        /// <summary>
        /// Nothing is freed in this stub, whereas FMOD's release frees the sound.
        /// </summary>
        public RESULT release()
        {
            return RESULT.OK;
        }
    }

    /// <summary>
    /// The play position is the position at the last seek or pause change plus the time the
    /// stopwatch has run since, up to the end of the sound.
    /// </summary>
    public class Channel
    {
        private Sound sound;
        private double baseMs;
        private bool paused;
        private Stopwatch watch = new Stopwatch();
        internal bool Stopped;

        internal Channel(Sound sound, bool paused)
        {
            this.sound = sound;
            this.paused = paused;
            if (!paused) watch.Start();
        }

        private double PositionMs { get { return Math.Min(sound.LengthMs, baseMs + watch.Elapsed.TotalMilliseconds); } }

        internal bool Audible { get { return !Stopped && !paused && PositionMs < sound.LengthMs; } }

        private void restart(double ms)
        {
            baseMs = ms;
            watch.Reset();
            if (!paused) watch.Start();
        }

        /// <summary>
        /// Adds numvalues samples from the play position on to buf; past the end adds nothing.
        /// </summary>
        internal void addSamples(float[] buf)
        {
            long start = (long)(PositionMs * sound.rate / 1000);
            for (int i = 0; i < buf.Length && start + i < sound.samples.Length; i++) buf[i] += sound.samples[start + i];
        }

        public RESULT setPaused(bool paused)
        {
            if (Stopped) return RESULT.ERR_INVALID_HANDLE;
            double pos = PositionMs;
            this.paused = paused;
            restart(pos);
            return RESULT.OK;
        }

        public RESULT isPlaying(ref bool isplaying)
        {
            isplaying = !Stopped && PositionMs < sound.LengthMs;
            return Stopped ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>
        /// postype is ignored and the position is always in milliseconds, unlike FMOD.
        /// </summary>
        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            if (Stopped) return RESULT.ERR_INVALID_HANDLE;
            position = (uint)PositionMs;
            return RESULT.OK;
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            if (Stopped) return RESULT.ERR_INVALID_HANDLE;
            if (position > sound.LengthMs) return RESULT.ERR_INVALID_POSITION;
            restart(position);
            return RESULT.OK;
        }

        public RESULT getFrequency(ref float frequency)
        {
            if (Stopped) return RESULT.ERR_INVALID_HANDLE;
            frequency = sound.rate;
            return RESULT.OK;
        }

        public RESULT stop()
        {
            if (Stopped) return RESULT.ERR_INVALID_HANDLE;
            Stopped = true;
            watch.Stop();
            return RESULT.OK;
        }
    }
}
