/* Stand-in for the Windows winmm.dll MIDI input calls DemoEditor makes through DllImport (midiIn*):
   one virtual input device fed from the file or FIFO named by the environment variable
   DEMOEDITOR_MIDI_IN, one short message a line as hex bytes ("E0 7F 07"). */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define MIM_OPEN 0x3C1
#define MIM_CLOSE 0x3C2
#define MIM_DATA 0x3C3
#define CALLBACK_TYPEMASK 0x70000
#define CALLBACK_FUNCTION 0x30000
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_ALLOCATED 4
#define MMSYSERR_INVALHANDLE 5
#define DEVICE_HANDLE 0x4D49

typedef void (*MidiInProc)(void *h, unsigned int msg, void *instance, uintptr_t param1, uintptr_t param2);

static MidiInProc callback;
static void *instance;
static int isOpen;
static pthread_t thread;
static volatile int running, stopping;

static const char *source(void)
{
    const char *s = getenv("DEMOEDITOR_MIDI_IN");
    return s && *s ? s : NULL;
}

static void send(unsigned int msg, uintptr_t p1, uintptr_t p2)
{
    if (callback) callback((void *)(uintptr_t)DEVICE_HANDLE, msg, instance, p1, p2);
}

/* Runs the callback for one MIM_DATA message (param1, param2). */
static void *deliver(void *params)
{
    send(MIM_DATA, ((uintptr_t *)params)[0], ((uintptr_t *)params)[1]);
    return NULL;
}

/* Sends one line as MIM_DATA: status | data1 << 8 | data2 << 16, time in ms since start. The
   callback runs on a thread of its own that ends with it: a thread that has entered the runtime
   is waited for at exit, and the reader runs until it is stopped. */
static void sendLine(char *line, struct timespec *t0)
{
    unsigned int msg = 0;
    int n = 0;
    char *p = line, *end;
    while (n < 3) {
        unsigned long b = strtoul(p, &end, 16);
        if (end == p) break;
        msg |= (unsigned int)(b & 0xFF) << (8 * n++);
        p = end;
    }
    if (!n) return;
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    uintptr_t params[2] = { msg, (uintptr_t)((t.tv_sec - t0->tv_sec) * 1000 + (t.tv_nsec - t0->tv_nsec) / 1000000) };
    pthread_t callbackThread;
    if (pthread_create(&callbackThread, NULL, deliver, params) == 0) pthread_join(callbackThread, NULL);
}

/* Reads without blocking so a stop request is seen: a file ends at its end, a FIFO is read until stopped. */
static void *reader(void *arg)
{
    struct timespec t0;
    struct stat st;
    char buf[256];
    size_t len = 0;
    clock_gettime(CLOCK_MONOTONIC, &t0);
    int fd = open(source(), O_RDONLY | O_NONBLOCK);
    int fifo = fd >= 0 && fstat(fd, &st) == 0 && S_ISFIFO(st.st_mode);
    while (fd >= 0 && !stopping) {
        ssize_t r = read(fd, buf + len, sizeof buf - 1 - len);
        if (r > 0) {
            len += r;
            buf[len] = 0;
            char *nl;
            while ((nl = memchr(buf, '\n', len))) {
                *nl = 0;
                sendLine(buf, &t0);
                len -= nl + 1 - buf;
                memmove(buf, nl + 1, len);
            }
            if (len == sizeof buf - 1) len = 0; /* an over-long line is dropped */
        } else if (r == 0 && !fifo) {
            if (len) { buf[len] = 0; sendLine(buf, &t0); }
            break;
        } else {
            usleep(10000);
        }
    }
    if (fd >= 0) close(fd);
    return NULL;
}

static void stopThread(void)
{
    if (!running) return;
    stopping = 1;
    if (pthread_equal(thread, pthread_self())) pthread_detach(thread);
    else pthread_join(thread, NULL);
    running = 0;
}

unsigned int midiInGetNumDevs(void)
{
    return source() ? 1 : 0;
}

unsigned int midiInOpen(void **phMidiIn, uintptr_t deviceId, MidiInProc dwCallback, void *dwInstance, unsigned int flags)
{
    if (phMidiIn) *phMidiIn = NULL;
    if (!source() || deviceId != 0) return MMSYSERR_BADDEVICEID;
    if (isOpen) return MMSYSERR_ALLOCATED;
    isOpen = 1;
    callback = (flags & CALLBACK_TYPEMASK) == CALLBACK_FUNCTION ? dwCallback : NULL;
    instance = dwInstance;
    if (phMidiIn) *phMidiIn = (void *)(uintptr_t)DEVICE_HANDLE;
    send(MIM_OPEN, 0, 0);
    return 0;
}

unsigned int midiInStart(unsigned int h)
{
    if (!isOpen || h != DEVICE_HANDLE) return MMSYSERR_INVALHANDLE;
    if (running) return 0;
    stopping = 0;
    running = 1;
    pthread_create(&thread, NULL, reader, NULL);
    return 0;
}

unsigned int midiInStop(unsigned int h)
{
    if (!isOpen || h != DEVICE_HANDLE) return MMSYSERR_INVALHANDLE;
    stopThread();
    return 0;
}

unsigned int midiInReset(unsigned int h)
{
    return midiInStop(h);
}

unsigned int midiInClose(unsigned int h)
{
    if (!isOpen || h != DEVICE_HANDLE) return MMSYSERR_INVALHANDLE;
    stopThread();
    send(MIM_CLOSE, 0, 0);
    isOpen = 0;
    callback = NULL;
    return 0;
}
