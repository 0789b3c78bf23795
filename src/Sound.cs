/*
 * Plays a music file through FMOD and gives the editor timing and spectrum data from it. The
 * constructor streams the file, while load reads the whole file into memory and builds a sample;
 * both leave one channel started but paused, so its position can be read and set before start or
 * pause(false). An empty file name leaves the FMOD system null, and most methods then do nothing
 * or return 0 or null. The level helpers turn spectrum bins into 0..1 values, and ticks holds time
 * marks written and read by saveToFile and loadFromFile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FMOD;
using System.IO;

namespace DemoEditor
{
    public class Sound
    {
        /// <summary>
        /// Number of bins requested by getSpectrum and samples by getWaveform; the frequency and
        /// index mappings also scale by this count.
        /// </summary>
        const int SPECTRUMSIZE = 256;
        const int WAVEDATASIZE = 256;

        FMOD.System system = null;
        FMOD.Sound sound = null;
        FMOD.Channel channel = null;
        /// <summary>
        /// Holds the code of the latest checked FMOD call; ERRCHECK reads only this field, so a
        /// call is checked only when its return value is assigned here first.
        /// </summary>
        FMOD.RESULT result;

        private float[] spectrum = new float[SPECTRUMSIZE];
        private float[] wavedata = new float[WAVEDATASIZE];

        /// <summary>
        /// Time marks searched by getClosestTick and persisted by saveToFile and loadFromFile.
        /// </summary>
        public List<float> ticks = new List<float>();

        public Sound(String file)
        {
            // With an empty name no FMOD system is created, which the later system == null checks
            // rely on.
            if (file == "") return;

            initSoundSystem();
            Helper.verboseLine("Loading music " + file);
            
            result = system.createStream(file, FMOD.MODE.SOFTWARE | FMOD.MODE.CREATECOMPRESSEDSAMPLE | FMOD.MODE.LOOP_OFF | FMOD.MODE._2D, ref sound);
            ERRCHECK();

            result = system.playSound(FMOD.CHANNELINDEX.FREE, sound, false, ref channel);
            ERRCHECK();
            channel.setPaused(true);
        }

        /// <summary>
        /// Runs only when the object is finalized; the sound is released before the system that
        /// created it is closed and released.
        /// </summary>
        ~Sound()
        {
            
            if (sound != null)
            {
                result = sound.release();
                ERRCHECK();
            }
            if (system != null)
            {
                result = system.close();
                ERRCHECK();
                result = system.release();
                ERRCHECK();
            }
        }

        unsafe void initSoundSystem()
        {
            uint version = 0;

            result = Factory.System_Create(ref system);
            ERRCHECK();

            result = system.getVersion(ref version);
            ERRCHECK();

            // A version below the required minimum stops the program through Helper.errorExit.
            if (version < 0x00040601)
            {
                Helper.errorExit("Error!  You are using an old version of FMOD " + version.ToString("X") + ".  This program requires " + 0x00040601.ToString("X") + ".");
            }

            result = system.init(2, FMOD.INITFLAG.NORMAL, (IntPtr)null);
            ERRCHECK();
        }

        /// <summary>
        /// Any code other than OK in result goes to Helper.errorExit with FMOD's text for that
        /// code.
        /// </summary>
        private void ERRCHECK()
        {
            if (result != FMOD.RESULT.OK)
            {
                Helper.errorExit("FMOD error! " + result + " - " + FMOD.Error.String(result));
            }
        }

        public void syncToTime(double time)
        {
            if (system == null) return;
            uint curpos = 0;
            channel.getPosition(ref curpos, FMOD.TIMEUNIT.MS);

            // Milliseconds to seconds.
            double curtime = (double)curpos / 1000;

            // Seeks only when the channel has drifted at least epsilonSound seconds from the
            // requested time: with time 5.0 and the channel at 4.95 nothing happens, at 4.85 it
            // jumps to 5000 ms. Small timing differences therefore never cause a reseek.
            if (Math.Abs(time - curtime) >= Configuration.epsilonSound)
            {
                channel.setPosition((uint)(time * 1000), FMOD.TIMEUNIT.MS);
            }
        }

        public void start()
        {
            if (system == null) return;
            // When a channel exists, starting means unpausing it.
            if (channel != null)
            {
                pause(false);
                return;
            }
            bool isPlaying = false;
            if (channel != null)
            channel.isPlaying(ref isPlaying);
            if (!isPlaying)
                channel.setPaused(false);
        }

        public void pause(bool setPaused)
        {
            if (system == null) return;
            channel.setPaused(setPaused);
        }

        public float[] getSpectrum()
        {
            if (system == null) return null;
            // The same buffer is refilled and returned on every call, so callers see it change on
            // the next call; getAverage(int, ...) reads this buffer too.
            system.getSpectrum(spectrum, SPECTRUMSIZE, 0, DSP_FFT_WINDOW.TRIANGLE);
            return spectrum;
        }

        public float[] getWaveform()
        {
            if (system == null) return null;
            system.getWaveData(wavedata, WAVEDATASIZE, 0);
            return wavedata;
        }



        /// <summary>
        /// Returns the channel's playback frequency, or 0 without a system or channel.
        /// </summary>
        public float getSampleRate()
        {
            if (system == null) return 0;
            if (channel == null) return 0;
            float freq = 0;
            channel.getFrequency(ref freq);
            return freq;
        }

        public float getFrequencyForIndex(int index)
        {
            if (system == null) return 0;
            if (channel == null) return 0;
            //can't get to linear frequency because of encapsulation...
            //so i use the parabolic approach of matching with max freq at index 256 and min at 0
            float fraction = (float)index / (float)SPECTRUMSIZE;
            // Maps bins quadratically onto 0 to half the sample rate: at 44100 Hz, index 128 gives
            // 0.5² × 22050 = 5512.5 Hz and index 256 gives 22050 Hz.
            return fraction*fraction*(getSampleRate() / 2f);
        }

        public float getIndexForFrequency(float freq)
        {
            if (system == null) return 0;
            if (channel == null) return 0;

            // Inverse of getFrequencyForIndex through a linear bin first: 5512.5 Hz at 44100 Hz is
            // bin 64 of 256 bins each about 86.13 Hz wide, fraction 0.25, square root 0.5, result
            // 128. The int cast truncates, so results move in steps.
            int bin = (int)(freq / ((getSampleRate() / 2f) / SPECTRUMSIZE));
            float fraction = (float)bin / (float)SPECTRUMSIZE;
            return (float)Math.Sqrt(fraction)*SPECTRUMSIZE;
        }

        public void load(String file)
        {
            if (file == "") return;
            // Stops and drops any previous channel and sound before a new system is made and the
            // file is loaded.
            if (channel != null)
            {
                result = channel.stop();
                ERRCHECK();
                
                channel = null;
            }
            if (sound != null)
            {
                result = sound.release();
                ERRCHECK();
                sound = null;
            }

            initSoundSystem();


            
            // The whole file is read into audiodata and passed with OPENMEMORY, with exinfo.length
            // giving the byte count FMOD reads from that array.
            System.IO.Stream s = FileSystem.getStreamForFilename(file);           
            BinaryReader br = new BinaryReader(s);
            audiodata = new byte[s.Length];

            br.Read(audiodata, 0, (int)s.Length);
            
            FMOD.CREATESOUNDEXINFO exinfo = new FMOD.CREATESOUNDEXINFO();
            exinfo.cbsize = System.Runtime.InteropServices.Marshal.SizeOf(exinfo);
            exinfo.length = (uint)s.Length;

            result = system.createSound(audiodata, FMOD.MODE.OPENMEMORY | FMOD.MODE.CREATESAMPLE | FMOD.MODE.SOFTWARE | FMOD.MODE.LOOP_OFF | FMOD.MODE._2D, ref exinfo, ref sound);
            br.Close();            
            ERRCHECK();

            result = system.playSound(FMOD.CHANNELINDEX.FREE, sound, false, ref channel);
            ERRCHECK();
            channel.setPaused(true);
        }

        /// <summary>
        /// Keeps the file bytes from load referenced until the next load.
        /// </summary>
        byte[] audiodata;

        public float getLength()
        {
            if (system == null) return 0;
            if (sound == null) return 0;

            uint length=0;
            sound.getLength(ref length, TIMEUNIT.MS);
            // Milliseconds to seconds; 0 without a system or sound.
            return (float)length / 1000f;
        }

        public float getPosition()
        {
            if (system == null) return 0;
            if (channel == null) return 0;

            uint pos = 0;
            channel.getPosition(ref pos, TIMEUNIT.MS);
            return (float)pos / 1000f;
        }

        /// <summary>
        /// Averages the normalized levels of bins leftIndex..rightIndex inclusive, then maps
        /// bottomLevel..topLevel onto 0..1 with clamping: an average of 0.7 with bottom 0.5 and top
        /// 0.9 gives (0.7 − 0.5) / 0.4 = 0.5. Both indices must lie inside the array.
        /// </summary>
        public float getAverage(float[] spectrum, int leftIndex, int rightIndex, float bottomLevel, float topLevel)
        {
            if (spectrum == null) return 0;

            float average=0;
            for (int i = leftIndex; i <= rightIndex; i++)
            {
                average += getNormLevel(spectrum[i]);
            }
             
            average /= (rightIndex - leftIndex + 1);
            average -= bottomLevel;
            if (average < 0) average = 0;
            average /= (topLevel-bottomLevel);
            if (average > 1) average = 1;
            return average;
        }

        /// <summary>
        /// Same calculation on the internal spectrum buffer, which holds whatever the last
        /// getSpectrum call filled in.
        /// </summary>
        public float getAverage(int leftIndex, int rightIndex, float bottomLevel, float topLevel)
        {
            if (spectrum == null) return 0;

            float average = 0;
            for (int i = leftIndex; i <= rightIndex; i++)
            {
                average += getNormLevel(spectrum[i]);
            }

            average /= (rightIndex - leftIndex + 1);
            average -= bottomLevel;
            if (average < 0) average = 0;
            average /= (topLevel - bottomLevel);
            if (average > 1) average = 1;
            return average;
        }

        public float getNormLevel(float val)
        {
            // Converts an amplitude to a log scale where 1 maps to 1 and 10^-8.5 maps to 0: 0.01
            // gives −2 / 8.5 + 1 ≈ 0.765. Zero or negative input, whose logarithm is negative
            // infinity or NaN, is treated as −8.5 and gives 0.
            float ret = (float)Math.Log10(val);
            if (float.IsNaN(ret) || float.IsNegativeInfinity(ret)) ret = -8.5f;
            ret = (ret / 8.5f) + 1;
            return ret;
        }

        /// <summary>
        /// triggeredLevel is the caller's state kept between frames; it is both updated and
        /// returned.
        /// </summary>
        public float getTriggeredLevel(float threshold, int leftIndex, int rightIndex, float fallDownTime, float deltaTime, ref float triggeredLevel)
        {
            // The scaled average reaches exactly 1 only when the band level is at or above
            // threshold, since bottom is 0 and top is threshold; the level then jumps to 1.
            if (getAverage(leftIndex, rightIndex, 0, threshold) == 1)
            {
                triggeredLevel = 1;
            }
            else
            {
                // Otherwise it falls by deltaTime / fallDownTime per call: with fallDownTime 0.5
                // and deltaTime 0.1 it drops 0.2 each call, from 1 to 0 in five calls.
                triggeredLevel -= (1 / fallDownTime * deltaTime);
            }
            if (triggeredLevel < 0) triggeredLevel = 0;
            return triggeredLevel;
        }

        

        public float getFilteredLevel(int leftIndex, int rightIndex, float bottomLevel, float topLevel, ref float lastSumLevel)
        {
            // Exponential smoothing with 10 % of the new band average and 90 % of the previous
            // value, so from 0 a steady input of 1 gives 0.1, then 0.19, then 0.271.
            lastSumLevel = (getAverage(leftIndex, rightIndex, bottomLevel, topLevel) * 0.1f + lastSumLevel * 0.9f);
            return lastSumLevel;
        }

        public float getClosestTick(float pos)
        {
            // −10000 is a start value far from normal positions; a negative result, including this
            // start value when ticks is empty, returns pos unchanged. With ticks 1.0 and 2.5, pos
            // 2.2 returns 2.5.
            float closestFloat = -10000;
            foreach (float tick in ticks)
            {
                if (Math.Abs(tick - pos) < Math.Abs(closestFloat - pos))
                {
                    closestFloat = tick;
                }
            }
            if (closestFloat < 0) return pos;
            return closestFloat;
        }

        /**
        * saves the ticks to file
        */
        public void saveToFile(BinaryWriter bw)
        {
            // Format is an int count followed by that many floats, matching loadFromFile.
            bw.Write(ticks.Count);
            for (int i = 0; i < ticks.Count; i++)
            {
                bw.Write(ticks[i]);
            }
        }

        public void loadFromFile(BinaryReader br)
        {            
            int count = br.ReadInt32();
            // Existing ticks are replaced, not merged.
            ticks.Clear();
            for (int i = 0; i < count; i++)
            {
                ticks.Add(br.ReadSingle());
            }
        }


    }
}
