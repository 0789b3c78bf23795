// A stand-in for the FMOD sound engine, no sound output: the result codes, flags and structures Sound.cs uses.
using System;

namespace FMOD
{
    /// <summary>
    /// Only these codes exist here, numbered 0 to 7 in this order, so their numbers differ from
    /// FMOD's.
    /// </summary>
    public enum RESULT
    {
        OK,
        ERR_FILE_BAD,
        ERR_FILE_NOTFOUND,
        ERR_FORMAT,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_INVALID_POSITION,
        ERR_UNINITIALIZED
    }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0,
        LOOP_OFF = 0x1,
        _2D = 0x8,
        CREATESTREAM = 0x80,
        CREATESAMPLE = 0x100,
        CREATECOMPRESSEDSAMPLE = 0x200,
        OPENMEMORY = 0x800,
        SOFTWARE = 0x40000
    }

    public enum TIMEUNIT
    {
        MS = 1
    }

    public enum INITFLAG
    {
        NORMAL = 0
    }

    public enum CHANNELINDEX
    {
        FREE = -1
    }

    public enum DSP_FFT_WINDOW
    {
        TRIANGLE = 1
    }

    /// <summary>
    /// Extra information for createSound; with OPENMEMORY, length is the size of the data.
    /// </summary>
    public struct CREATESOUNDEXINFO
    {
        public int cbsize;
        public uint length;
    }

    public class Error
    {
        public static string String(RESULT result)
        {
            switch (result)
            {
                case RESULT.OK: return "No errors.";
                case RESULT.ERR_FILE_BAD: return "Error loading file.";
                case RESULT.ERR_FILE_NOTFOUND: return "File not found.";
                case RESULT.ERR_FORMAT: return "Unsupported file or audio format.";
                case RESULT.ERR_INVALID_HANDLE: return "An invalid object handle was used.";
                case RESULT.ERR_INVALID_PARAM: return "An invalid parameter was passed to this function.";
                case RESULT.ERR_INVALID_POSITION: return "An invalid seek position was passed to this function.";
                case RESULT.ERR_UNINITIALIZED: return "This command failed because System::init was not called.";
                default: return "Unknown error.";
            }
        }
    }
}
