// A stand-in for the FMOD sound engine, no sound output: the system that makes sounds and channels and analyses what plays.
using System;
using System.Collections.Generic;
using System.IO;

namespace FMOD
{
    public class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class System
    {
        private bool initialised;
        private List<Channel> channels = new List<Channel>();

        public RESULT getVersion(ref uint version)
        {
            version = 0x00040601;
            return RESULT.OK;
        }

        /// <summary>
        /// maxchannels is ignored, so any number of channels can play at once in this stub, while
        /// FMOD limits them to maxchannels.
        /// </summary>
        public RESULT init(int maxchannels, INITFLAG flags, IntPtr extradriverdata)
        {
            initialised = true;
            return RESULT.OK;
        }

        /// <summary>
        /// The whole file is read and decoded at once and mode is ignored, where FMOD streams from
        /// the file as it plays.
        /// </summary>
        public RESULT createStream(string name, MODE mode, ref Sound sound)
        {
            if (!initialised) return RESULT.ERR_UNINITIALIZED;
            byte[] data;
            try
            {
                data = File.ReadAllBytes(name);
            }
            catch (FileNotFoundException) { return RESULT.ERR_FILE_NOTFOUND; }
            catch (DirectoryNotFoundException) { return RESULT.ERR_FILE_NOTFOUND; }
            catch (Exception) { return RESULT.ERR_FILE_BAD; }
            return Sound.fromWav(data, data.Length, ref sound);
        }

        public RESULT createSound(byte[] data, MODE mode, ref CREATESOUNDEXINFO exinfo, ref Sound sound)
        {
            if (!initialised) return RESULT.ERR_UNINITIALIZED;
            if ((mode & MODE.OPENMEMORY) == 0 || data == null || exinfo.length > data.Length) return RESULT.ERR_INVALID_PARAM;
            return Sound.fromWav(data, (int)exinfo.length, ref sound);
        }

        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            if (!initialised) return RESULT.ERR_UNINITIALIZED;
            if (sound == null) return RESULT.ERR_INVALID_PARAM;
            channels.RemoveAll(c => c.Stopped);
            channel = new Channel(sound, paused);
            channels.Add(channel);
            return RESULT.OK;
        }

        /// <summary>
        /// The mono mix of the audible (playing, unpaused) channels, numvalues samples from each
        /// one's play position on.
        /// </summary>
        private float[] mix(int numvalues)
        {
            float[] buf = new float[numvalues];
            foreach (Channel c in channels)
            {
                if (c.Audible) c.addSamples(buf);
            }
            return buf;
        }

        /// <summary>
        /// channeloffset is ignored and the mix of all channels, clamped to -1..1, is given, while
        /// FMOD gives the wave of the output channel at that offset.
        /// </summary>
        public RESULT getWaveData(float[] wavearray, int numvalues, int channeloffset)
        {
            if (wavearray == null || numvalues < 0 || numvalues > wavearray.Length) return RESULT.ERR_INVALID_PARAM;
            float[] buf = mix(numvalues);
            for (int i = 0; i < numvalues; i++) wavearray[i] = Math.Max(-1f, Math.Min(1f, buf[i]));
            return RESULT.OK;
        }

        /// <summary>
        /// Magnitudes of the first numvalues bins of an FFT over 2*numvalues samples, scaled so a
        /// full-scale sine on a bin gives 1 there.
        /// </summary>
        public RESULT getSpectrum(float[] spectrumarray, int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype)
        {
            if (spectrumarray == null || numvalues < 1 || numvalues > spectrumarray.Length || (numvalues & (numvalues - 1)) != 0) return RESULT.ERR_INVALID_PARAM;
            int n = numvalues * 2;
            float[] x = mix(n);
            double[] re = new double[n], im = new double[n];
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double w = 1 - Math.Abs(2.0 * i / (n - 1) - 1); // triangle window
                re[i] = x[i] * w;
                sum += w;
            }
            fft(re, im);
            for (int k = 0; k < numvalues; k++)
            {
                spectrumarray[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) * 2 / sum);
            }
            return RESULT.OK;
        }

        /// <summary>
        /// In-place radix-2 FFT; the length is a power of two.
        /// </summary>
        private static void fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(ang * k), wi = Math.Sin(ang * k);
                        int p = i + k, q = p + len / 2;
                        double xr = re[q] * wr - im[q] * wi, xi = re[q] * wi + im[q] * wr;
                        re[q] = re[p] - xr; im[q] = im[p] - xi;
                        re[p] += xr; im[p] += xi;
                    }
                }
            }
        }

        public RESULT close()
        {
            foreach (Channel c in channels) c.stop();
            channels.Clear();
            initialised = false;
            return RESULT.OK;
        }

        public RESULT release()
        {
            return close();
        }
    }
}
