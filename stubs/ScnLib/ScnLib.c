/*
 * Stand-in for ScnLib (ScnLib.dll), the Windows-only screen and webcam recording engine, so that
 * LanleVel.Record runs on Linux. It is no recording engine: it captures no screen and encodes
 * nothing. A recording writes text lines to the video path instead: at the start what is recorded,
 * the frame rate, the quality and the microphone; then each webcam frame pushed (its size and the
 * sum of its bytes) and each capture region set while recording. The microphones are the names in
 * the environment variable SCNLIB_MICROPHONES, separated by ';'. The licence is always refused.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Win32 BOOL, as .NET marshals bool. */
typedef int BOOL;

static BOOL initialized, recordAudio, webcamOnly;
static int microphone, videoWidth, videoHeight, quality, level;
static int region[4];
static double frameRate;
static char videoPath[4096];
static FILE *video;

/* Converts a string between UTF-16 (ScnLib's W functions) and UTF-8; returns the bytes written. */
static size_t convert(const char *to, const char *from, char *in, size_t inSize, char *out, size_t outSize)
{
    char *start = out;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, &in, &inSize, &out, &outSize);
    iconv_close(cd);
    return out - start;
}

/* Copies the index-th name of SCNLIB_MICROPHONES into name; false when there is none. */
static BOOL microphoneName(int index, char *name, size_t size)
{
    const char *list = getenv("SCNLIB_MICROPHONES");
    if (!list || !*list || index < 0) return 0;
    for (; index > 0; index--) {
        if (!(list = strchr(list, ';'))) return 0;
        list++;
    }
    size_t length = strcspn(list, ";");
    if (length >= size) length = size - 1;
    memcpy(name, list, length);
    name[length] = 0;
    return 1;
}

BOOL ScnLib_CheckComponents(void) { return 1; }

/* Refuses every name, email and key: no licence passes the stand-in. */
BOOL ScnLib_SetLicenseW(const uint16_t *name, const uint16_t *email, const uint16_t *key) { return 0; }

BOOL ScnLib_Initialize(void) { return initialized = 1; }

/* Encoding nothing, the stand-in has no use for the audio bitrate or the webcam direction. */
void ScnLib_SetAudioBitrate(int kbps) { }

int ScnLib_GetAudioSourceDeviceCount(BOOL playback)
{
    char name[300];
    int count = 0;
    while (!playback && microphoneName(count, name, sizeof name)) count++;
    return count;
}

/* device is the caller's buffer of 300 UTF-16 characters. */
BOOL ScnLib_GetAudioSourceDeviceW(BOOL playback, int index, uint16_t *device)
{
    char name[300];
    if (playback || !microphoneName(index, name, sizeof name)) return 0;
    device[convert("UTF-16LE", "UTF-8", name, strlen(name), (char *)device, 299 * 2) / 2] = 0;
    return 1;
}

void ScnLib_SelectAudioSourceDevice(BOOL playback, int index) { if (!playback) microphone = index; }

void ScnLib_RecordAudioSource(BOOL playback, BOOL enable) { if (!playback) recordAudio = enable; }

/* A level from 1 to 100 that moves on each read while the microphone is recorded. */
int ScnLib_GetAudioSourceVolumeLevel(BOOL playback)
{
    if (playback || !recordAudio) return 0;
    return level = (level + 37) % 100 + 1;
}

void ScnLib_SetVideoPathW(const uint16_t *path)
{
    size_t length = 0;
    while (path[length]) length++;
    videoPath[convert("UTF-8", "UTF-16LE", (char *)path, length * 2, videoPath, sizeof videoPath - 1)] = 0;
}

void ScnLib_SetVideoResolution(int width, int height) { videoWidth = width; videoHeight = height; }

void ScnLib_SetVideoQuality(int crf) { quality = crf; }

void ScnLib_SetVideoFrameRate(double fps) { frameRate = fps; }

void ScnLib_SetCaptureRegion(int left, int top, int right, int bottom)
{
    region[0] = left; region[1] = top; region[2] = right; region[3] = bottom;
    if (video) fprintf(video, "region %d,%d,%d,%d\n", left, top, right, bottom);
}

void ScnLib_RecordWebcamOnly(BOOL enable) { webcamOnly = enable; }

void ScnLib_SetWebcamDirection(BOOL mirror, BOOL flip) { }

void ScnLib_InputWebcamFrame(const unsigned char *rgb, int width, int height, int bitCount)
{
    unsigned long long sum = 0;
    size_t size = (size_t)width * height * bitCount / 8;
    if (!video || !webcamOnly) return;
    for (size_t i = 0; i < size; i++) sum += rgb[i];
    fprintf(video, "frame %dx%d %d bit, sum %llu\n", width, height, bitCount, sum);
}

BOOL ScnLib_StartRecording(void)
{
    char name[300];
    if (!initialized || video || !(video = fopen(videoPath, "w"))) return 0;
    if (webcamOnly) fprintf(video, "webcam %dx%d", videoWidth, videoHeight);
    else fprintf(video, "screen %d,%d,%d,%d", region[0], region[1], region[2], region[3]);
    fprintf(video, ", %g fps, quality %d, %s\n", frameRate, quality,
            recordAudio && microphoneName(microphone, name, sizeof name) ? name : "no audio");
    return 1;
}

BOOL ScnLib_IsRecording(void) { return video != NULL; }

void ScnLib_StopRecording(void)
{
    if (video) fclose(video);
    video = NULL;
}
