/*
 * Opens winmm MIDI input device 0 with a callback, and caches per-channel state from the incoming
 * short messages. Note-on and note-off set a pressed flag for each of 16 channels. Pitch bend
 * stores a 0..1 value with a changed flag. Control change is only logged. Callers construct the
 * object, call startMIDI, then poll getMIDIValue and getButtonState, while the callback writes on
 * winmm's thread. The finalizer resets, stops and closes the handle, which is static and so shared
 * by all instances.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace DemoEditor
{
    public class MIDI
    {
        #region Importing Winmm.DLL Methods

        [DllImport("Winmm.dll")]
        private static extern uint midiInGetNumDevs();

        [DllImport("winmm.dll")]
        private static extern uint midiInOpen(out System.IntPtr lphMidiIn, System.IntPtr uDeviceID, MidiInProc dwCallback, System.IntPtr dwInstance, uint dwFlags);

        [DllImport("winmm.dll")]
        private static extern uint midiInStart(uint hMidiIn);

        [DllImport("winmm.dll")]
        private static extern uint midiInReset(uint hMidiIn);

        [DllImport("winmm.dll")]
        private static extern uint midiInStop(uint hMidiIn);

        [DllImport("winmm.dll")]
        private static extern uint midiInClose(uint hMidiIn);

        public delegate void MidiInProc(IntPtr hMidiIn, uint wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);

        #endregion

        /// <summary>
        /// winmm message codes the callback tells apart: device opened, device closed, and short
        /// data received.
        /// </summary>
        private const uint MM_MIM_OPEN = 0x3C1;
        private const uint MM_MIM_CLOSE = 0x3C2;
        private const uint MM_MIM_DATA = 0x3C3;

        /// <summary>
        /// CALLBACK_FUNCTION tells midiInOpen that dwCallback is a function. MIDI_IO_STATUS also
        /// delivers status messages to it.
        /// </summary>
        private const uint CALLBACK_FUNCTION = 0x30000;
        private const uint MIDI_IO_STATUS = 0x20;

        /// <summary>
        /// midiInOpen return codes that startMIDI reports by name.
        /// </summary>
        private const uint MMSYSERR_BADDEVICEID = 2;
        private const uint MMSYSERR_ALLOCATED = 4;
        private const uint MMSYSERR_NOMEM = 7;
        private const uint MMSYSERR_INVALFLAG = 10;
        private const uint MMSYSERR_INVALPARAM = 11;

        /// <summary>
        /// Divisor for the 14-bit pitch-bend value, so its full range 0..16383 maps to 0..1.
        /// </summary>
        private const float maxValueProvided = 16383;


        // prevent collection
        private MidiInProc mipd;

        // handle
        private static System.IntPtr hMidi;

        Form1 owner;

        // last 16 knob values are cached
        private float[] knobValues;
        private bool[] knobValueHasChanged;
        // button states are cached
        private bool[] buttonIsPressed;

        /// <summary>
        /// Called by winmm on its own thread; a knob value and its changed flag are written and
        /// read together under a lock on knobValues.
        /// </summary>
        private void mip(System.IntPtr hMidiIn, uint wMsg, System.IntPtr dwInstance, System.IntPtr dwParam1, System.IntPtr dwParam2)
        {
            switch (wMsg)
            {
                case MM_MIM_OPEN:
                    Helper.verboseLine("midi opened");
                    break;
                case MM_MIM_CLOSE:
                    Helper.verboseLine("midi closed");
                    break;
                case MM_MIM_DATA:
                    // Decode the incoming MIDI data
                    Int32 dw = dwParam1.ToInt32();
                    // The low byte of a short message is the status byte, with the command in its
                    // high nibble and the channel in its low nibble. Example: dw = 0x00403A90
                    // gives command 9, channel 0, data1 0x3A and data2 0x40.
                    int midiCommand = (dw & 0x000000F0) >> 4;
                    int channel = dw & 0x0000000F;
                    int data1 = (dw & 0x0000FF00) >> 8;
                    int data2 = (dw & 0x00FF0000) >> 16;

                    switch (midiCommand)
                    {
                        case 0x09:
                            // A note-on with velocity 0 is treated as a release, as in MIDI
                            // running-status practice.
                            if (data2 == 0)
                                buttonIsPressed[channel] = false;
                            else
                            {
                                buttonIsPressed[channel] = true;
                            }
                            break;
                        case 0x08:
                            buttonIsPressed[channel] = false;
                            break;
                        // Control-change messages only produce a log line; no state is cached for
                        // them.
                        case 0x0B:
                            Helper.verboseLine("control " + data1 + " vel " + data2);
                            break;
                        case 0x0E:
                            // Pitch bend joins two 7-bit bytes into a 14-bit value, data2 high and
                            // data1 low; data1 0x7F with data2 0x7F gives 16383, which divides to
                            // 1.0.
                            lock (knobValues)
                            {
                                knobValues[channel] = (data2 << 7 | data1) / maxValueProvided;
                                knobValueHasChanged[channel] = true;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    Helper.verboseLine("unknown msg " + wMsg + " inst " + dwInstance + " par1 " + dwParam1 + " par2 " + dwParam2);
                    break;
            }
        }
        
        public MIDI(Form1 owner)
        {
            this.owner = owner;
            // The first device count is discarded; only the second call is logged.
            MIDI.midiInGetNumDevs();
            Helper.verboseLine("MIDI devices " + MIDI.midiInGetNumDevs());
            // init cache
            knobValues = new float[16];
            knobValueHasChanged = new bool[16];
            buttonIsPressed = new bool[16];
            for (int i = 0; i < 16; i++)
            {
                // 0.5 matches the centre of pitch bend: 8192 divided by 16383 is about 0.5.
                knobValues[i] = 0.5f;
                knobValueHasChanged[i] = false;
                buttonIsPressed[i] = false;
            }
        }

        ~MIDI()
        {
            // Runs on the finalizer thread. The handle is narrowed to uint through ToInt32 for
            // each call.
            Helper.verboseLine("stopping midi input");
            uint err = midiInReset((uint)hMidi.ToInt32());
            if (err != 0)
                Helper.verboseLine("ERROR IN midiInReset " + err);

            err = midiInStop((uint)hMidi.ToInt32());
            if (err != 0)
                Helper.verboseLine("ERROR IN midiInStop " + err);

            err = midiInClose((uint)hMidi.ToInt32());
            if (err != 0)
                Helper.verboseLine("ERROR IN midiInClose " + err);

        }

        // returns true if the value has changed since the last call
        public bool getMIDIValue(int channel, out float value)
        {
            // Reading clears the flag, so a second call returns false until the next pitch bend
            // arrives on that channel. The channel must be 0..15, or the array access throws.
            lock (knobValues)
            {
                bool ret = knobValueHasChanged[channel];
                knobValueHasChanged[channel] = false;
                value = knobValues[channel];
                return ret;
            }
        }

        public bool getButtonState(int channel)
        {
            // Reads a single bool without taking the lock, so the result is whatever the callback
            // last wrote.
            return buttonIsPressed[channel];
        }

        public void startMIDI()
        {
            // Kept in a field so the garbage collector does not free the delegate while winmm
            // still holds its pointer (the finalizer closes the device before both go).
            mipd = new MidiInProc(mip);

            // Zero serves as both the device ID, which selects the first input device, and the
            // instance data passed to the callback.
            IntPtr nPtr = new IntPtr(0);
            uint retCode = midiInOpen(out hMidi, nPtr, mipd, nPtr, CALLBACK_FUNCTION | MIDI_IO_STATUS);
            // Errors are only logged. midiInStart is still called whatever code came back.
            switch (retCode)
            {
                case 0:
                    Helper.verboseLine("midiInOpen successful. handle=" + hMidi);
                    break;
                case MMSYSERR_ALLOCATED:
                    Helper.verboseLine("allocated");
                    break;
                case MMSYSERR_BADDEVICEID:
                    Helper.verboseLine("bad device");
                    break;
                case MMSYSERR_INVALFLAG:
                    Helper.verboseLine("invalid flag");
                    break;
                case MMSYSERR_INVALPARAM:
                    Helper.verboseLine("invalid param");
                    break;
                case MMSYSERR_NOMEM:
                    Helper.verboseLine("no memory");
                    break;
                default:
                    Helper.verboseLine("unknown error code " + retCode);
                    break;
            }

            retCode = midiInStart((uint)hMidi.ToInt32());
            if (retCode != 0)
                Helper.verboseLine("ERROR IN midiInStart " + retCode);
        }
    }
}
