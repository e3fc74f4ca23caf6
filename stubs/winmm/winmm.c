/*
 * Stand-in for Windows' winmm.dll MIDI output, for machines with no winmm and no MIDI device.
 * It offers two output ports and, when the environment variable SCOREROL_MIDI_LOG names a file,
 * appends every message it receives there as the port number and the hex bytes, one per line.
 * Built as libwinmm.dll.so, the name Mono tries first beside an assembly for "winmm.dll".
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint32_t UINT;
typedef uint32_t DWORD;
typedef uintptr_t DWORD_PTR;

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALPARAM 11
#define MHDR_DONE 1
#define MHDR_PREPARED 2
#define PORT_COUNT 2

typedef struct {
    uint16_t wMid;
    uint16_t wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint16_t wTechnology;
    uint16_t wVoices;
    uint16_t wNotes;
    uint16_t wChannelMask;
    uint32_t dwSupport;
} MIDIOUTCAPSA;

typedef struct midihdr_tag {
    unsigned char *lpData;
    DWORD dwBufferLength;
    DWORD dwBytesRecorded;
    DWORD_PTR dwUser;
    DWORD dwFlags;
    struct midihdr_tag *lpNext;
    DWORD_PTR reserved;
    DWORD dwOffset;
    DWORD_PTR dwReserved[8];
} MIDIHDR;

typedef struct {
    UINT port;
} port_handle;

static void log_message(const port_handle *h, const unsigned char *bytes, size_t count)
{
    const char *path = getenv("SCOREROL_MIDI_LOG");
    FILE *f;
    size_t i;
    if (path == NULL || (f = fopen(path, "a")) == NULL)
        return;
    fprintf(f, "%u", h->port);
    for (i = 0; i < count; i++)
        fprintf(f, " %02X", bytes[i]);
    fputc('\n', f);
    fclose(f);
}

UINT midiOutGetNumDevs(void)
{
    return PORT_COUNT;
}

UINT midiOutGetDevCapsA(uintptr_t id, MIDIOUTCAPSA *caps, UINT size)
{
    if (id >= PORT_COUNT)
        return MMSYSERR_BADDEVICEID;
    if (caps == NULL || size < sizeof(MIDIOUTCAPSA))
        return MMSYSERR_INVALPARAM;
    memset(caps, 0, sizeof(MIDIOUTCAPSA));
    snprintf(caps->szPname, sizeof(caps->szPname), "Stand-in MIDI Out %u", (unsigned)id + 1);
    caps->wVoices = 128;
    caps->wNotes = 128;
    caps->wChannelMask = 0xFFFF;
    return MMSYSERR_NOERROR;
}

UINT midiOutOpen(port_handle **handle, UINT id, DWORD_PTR callback, DWORD_PTR instance, DWORD flags)
{
    if (id >= PORT_COUNT)
        return MMSYSERR_BADDEVICEID;
    *handle = malloc(sizeof(port_handle));
    (*handle)->port = id;
    return MMSYSERR_NOERROR;
}

UINT midiOutShortMsg(port_handle *handle, DWORD message)
{
    unsigned char bytes[3] = { message & 0xFF, (message >> 8) & 0xFF, (message >> 16) & 0xFF };
    log_message(handle, bytes, (bytes[0] >= 0xC0 && bytes[0] < 0xE0) ? 2 : 3);
    return MMSYSERR_NOERROR;
}

UINT midiOutPrepareHeader(port_handle *handle, MIDIHDR *header, UINT size)
{
    header->dwFlags = (header->dwFlags | MHDR_PREPARED) & ~MHDR_DONE;
    return MMSYSERR_NOERROR;
}

UINT midiOutLongMsg(port_handle *handle, MIDIHDR *header, UINT size)
{
    log_message(handle, header->lpData, header->dwBufferLength);
    header->dwFlags |= MHDR_DONE;
    return MMSYSERR_NOERROR;
}

UINT midiOutUnprepareHeader(port_handle *handle, MIDIHDR *header, UINT size)
{
    header->dwFlags &= ~MHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

UINT midiOutClose(port_handle *handle)
{
    free(handle);
    return MMSYSERR_NOERROR;
}
