/*
 * Stand-in for winmm.dll (the Windows sound card and MIDI ports) on machines that have neither.
 * Mono loads it as libwinmm.so from beside the program. It has only the functions that NAudio 2.2.1
 * calls for WaveOutEvent, MidiOut and MidiIn, in the signatures NAudio imports.
 *
 * Sound output: a write marks its buffer done at once, so WaveOutEvent keeps pulling from the
 *   mixer at its own pace (about real time). Where WINMM_WAVE_OUT_FILE names a file, each written
 *   buffer's bytes are appended to it: raw samples in the format given at open.
 * MIDI output: one device, "Stand-in GS Wavetable". Where WINMM_MIDI_OUT_FILE names a file, each
 *   short message sent is appended to it as one line of hex bytes, e.g. "90 3C 64".
 * MIDI input: one device, "Stand-in MIDI Keyboard". Once started it reads lines of hex bytes from
 *   the file or FIFO that WINMM_MIDI_IN_FILE names and hands each to NAudio's callback as MIM_DATA,
 *   as a keyboard would. A file is followed like tail -f until the input is stopped.
 */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define WHDR_DONE 0x01
#define WHDR_PREPARED 0x02
#define WHDR_INQUEUE 0x10
#define MIM_DATA 0x3C3

/* WAVEHDR, as NAudio's WaveHeader lays it out */
typedef struct {
    char *data;
    int32_t bufferLength;
    int32_t bytesRecorded;
    intptr_t user;
    int32_t flags;
    int32_t loops;
    intptr_t next;
    intptr_t reserved;
} WaveHeader;

typedef void (*MidiInCallback)(intptr_t handle, int32_t message, intptr_t instance, intptr_t param1,
                               intptr_t param2);

static const char MidiOutName[] = "Stand-in GS Wavetable";
static const char MidiInName[] = "Stand-in MIDI Keyboard";

static void append_to(const char *variable, const void *bytes, size_t length)
{
    const char *path = getenv(variable);
    if (path == NULL || *path == '\0') return;
    FILE *f = fopen(path, "ab");
    if (f == NULL) return;
    fwrite(bytes, 1, length, f);
    fclose(f);
}

/* Fills a MIDIOUTCAPS or MIDIINCAPS. The size tells whether the name is 8-bit or UTF-16. */
static int fill_caps(void *caps, int size, int tailBytes, const char *name)
{
    memset(caps, 0, size);
    char *field = (char *)caps + 8;
    int wide = size > 8 + 32 + tailBytes;
    for (int i = 0; name[i] != '\0' && i < 31; i++) {
        if (wide) ((uint16_t *)field)[i] = (unsigned char)name[i];
        else field[i] = name[i];
    }
    return MMSYSERR_NOERROR;
}

/* ---- sound output ---- */

int waveOutOpen(intptr_t *handle, intptr_t device, const void *format, intptr_t callback,
                intptr_t instance, int flags)
{
    *handle = 1;
    return MMSYSERR_NOERROR;
}

int waveOutPrepareHeader(intptr_t handle, WaveHeader *header, int size)
{
    header->flags |= WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

int waveOutUnprepareHeader(intptr_t handle, WaveHeader *header, int size)
{
    header->flags &= ~WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

int waveOutWrite(intptr_t handle, WaveHeader *header, int size)
{
    append_to("WINMM_WAVE_OUT_FILE", header->data, header->bufferLength);
    header->flags = (header->flags & ~WHDR_INQUEUE) | WHDR_DONE;
    return MMSYSERR_NOERROR;
}

int waveOutReset(intptr_t handle) { return MMSYSERR_NOERROR; }
int waveOutPause(intptr_t handle) { return MMSYSERR_NOERROR; }
int waveOutRestart(intptr_t handle) { return MMSYSERR_NOERROR; }
int waveOutClose(intptr_t handle) { return MMSYSERR_NOERROR; }

/* ---- MIDI output ---- */

int midiOutGetNumDevs(void) { return 1; }

int midiOutGetDevCaps(intptr_t device, void *caps, int size)
{
    if (device != 0) return MMSYSERR_BADDEVICEID;
    /* MIDIOUTCAPS: ids and version, the name, then 12 bytes of technology, voices and support */
    return fill_caps(caps, size, 12, MidiOutName);
}

int midiOutOpen(intptr_t *handle, intptr_t device, void *callback, intptr_t instance, int flags)
{
    if (device != 0) return MMSYSERR_BADDEVICEID;
    *handle = 1;
    return MMSYSERR_NOERROR;
}

int midiOutShortMsg(intptr_t handle, int message)
{
    int status = message & 0xFF;
    int count = (status >= 0xC0 && status <= 0xDF) ? 2 : 3;
    char line[16];
    int length = 0;
    for (int i = 0; i < count; i++)
        length += sprintf(line + length, i == 0 ? "%02X" : " %02X", (message >> (8 * i)) & 0xFF);
    line[length++] = '\n';
    append_to("WINMM_MIDI_OUT_FILE", line, length);
    return MMSYSERR_NOERROR;
}

int midiOutReset(intptr_t handle) { return MMSYSERR_NOERROR; }
int midiOutClose(intptr_t handle) { return MMSYSERR_NOERROR; }

/* ---- MIDI input ---- */

static MidiInCallback in_callback;
static intptr_t in_instance;
static pthread_t in_thread;
static volatile int in_running;

int midiInGetNumDevs(void) { return 1; }

int midiInGetDevCaps(intptr_t device, void *caps, int size)
{
    if (device != 0) return MMSYSERR_BADDEVICEID;
    /* MIDIINCAPS: ids and version, the name, then 4 bytes of support */
    return fill_caps(caps, size, 4, MidiInName);
}

int midiInOpen(intptr_t *handle, intptr_t device, MidiInCallback callback, intptr_t instance, int flags)
{
    if (device != 0) return MMSYSERR_BADDEVICEID;
    in_callback = callback;
    in_instance = instance;
    *handle = 1;
    return MMSYSERR_NOERROR;
}

static long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000L;
}

static void *read_input(void *unused)
{
    const char *path = getenv("WINMM_MIDI_IN_FILE");
    int fd = (path != NULL && *path != '\0') ? open(path, O_RDONLY | O_NONBLOCK) : -1;
    long start = now_ms();
    char line[256];
    int length = 0;
    while (in_running) {
        char c;
        if (fd < 0 || read(fd, &c, 1) != 1) {
            usleep(5000);
            continue;
        }
        if (c != '\n') {
            if (length < (int)sizeof line - 1) line[length++] = c;
            continue;
        }
        line[length] = '\0';
        length = 0;
        /* up to three hex bytes: status, data 1, data 2 */
        unsigned int bytes[3] = { 0, 0, 0 };
        int count = sscanf(line, "%x %x %x", &bytes[0], &bytes[1], &bytes[2]);
        if (count <= 0) continue;
        intptr_t message = (bytes[0] & 0xFF) | (bytes[1] & 0xFF) << 8 | (bytes[2] & 0xFF) << 16;
        in_callback(1, MIM_DATA, in_instance, message, now_ms() - start);
    }
    if (fd >= 0) close(fd);
    return NULL;
}

int midiInStart(intptr_t handle)
{
    if (in_running) return MMSYSERR_NOERROR;
    in_running = 1;
    pthread_create(&in_thread, NULL, read_input, NULL);
    return MMSYSERR_NOERROR;
}

int midiInStop(intptr_t handle)
{
    if (!in_running) return MMSYSERR_NOERROR;
    in_running = 0;
    pthread_join(in_thread, NULL);
    return MMSYSERR_NOERROR;
}

int midiInReset(intptr_t handle) { return midiInStop(handle); }
int midiInClose(intptr_t handle) { return midiInStop(handle); }
