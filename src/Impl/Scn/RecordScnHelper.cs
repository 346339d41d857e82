using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LanleVel.Record.Impl.Scn
{
    /// <summary>
    /// The native calls of ScnLib (ScnLib.dll) that Record_Scn makes. BOOL is marshalled as bool;
    /// the first bool of the audio calls is playback, so false means the microphone.
    /// </summary>
    public static class RecordScnHelper
    {
        private const string ScnLib = "ScnLib.dll";

        /// <summary>
        /// Loads ScnLib and binds every entry point below, so that a missing library or function
        /// fails here with the runtime's own exception.
        /// </summary>
        public static void LoadScnLibrary()
        {
            Marshal.PrelinkAll(typeof(RecordScnHelper));
        }

        [DllImport(ScnLib)]
        public static extern bool ScnLib_CheckComponents();

        [DllImport(ScnLib, CharSet = CharSet.Unicode)]
        public static extern bool ScnLib_SetLicenseW(string name, string email, string key);

        [DllImport(ScnLib)]
        public static extern bool ScnLib_Initialize();

        [DllImport(ScnLib)]
        public static extern void ScnLib_SetAudioBitrate(int kbps);

        [DllImport(ScnLib)]
        public static extern int ScnLib_GetAudioSourceDeviceCount(bool playback);

        [DllImport(ScnLib, CharSet = CharSet.Unicode)]
        public static extern bool ScnLib_GetAudioSourceDeviceW(bool playback, int index, StringBuilder device);

        [DllImport(ScnLib)]
        public static extern void ScnLib_SelectAudioSourceDevice(bool playback, int index);

        [DllImport(ScnLib)]
        public static extern void ScnLib_RecordAudioSource(bool playback, bool enable);

        [DllImport(ScnLib)]
        public static extern int ScnLib_GetAudioSourceVolumeLevel(bool playback);

        [DllImport(ScnLib, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_SetVideoPathW(string path);

        [DllImport(ScnLib)]
        public static extern void ScnLib_SetVideoResolution(int width, int height);

        [DllImport(ScnLib)]
        public static extern void ScnLib_SetVideoQuality(int crf);

        [DllImport(ScnLib)]
        public static extern void ScnLib_SetVideoFrameRate(double fps);

        [DllImport(ScnLib)]
        public static extern void ScnLib_SetCaptureRegion(int left, int top, int right, int bottom);

        [DllImport(ScnLib)]
        public static extern void ScnLib_RecordWebcamOnly(bool enable);

        [DllImport(ScnLib)]
        public static extern void ScnLib_SetWebcamDirection(bool mirroring, bool flipping);

        [DllImport(ScnLib)]
        public static extern void ScnLib_InputWebcamFrame(IntPtr rgb, int width, int height, int bitCount);

        [DllImport(ScnLib)]
        public static extern bool ScnLib_StartRecording();

        [DllImport(ScnLib)]
        public static extern bool ScnLib_IsRecording();

        [DllImport(ScnLib)]
        public static extern void ScnLib_StopRecording();
    }
}
