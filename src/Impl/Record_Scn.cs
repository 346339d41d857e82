/*
 * Wraps a native capture library behind IRecord, supporting webcam-only recording fed frame by
 * frame and screen-region recording. GetMicroPhone and both working start methods first run
 * InitializeRecord, whose one-time setup is static and so shared by all instances; until it
 * succeeds, InputFrame and StopRecording do nothing. A BackgroundWorker polls microphone volume
 * and raises MicrophoneVolumeChangedEvent while a screen recording runs. StopRecording cancels
 * that worker before stopping capture.
 */
using LanleVel.Record.Impl.Scn;
using LanleVel.Record.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;

namespace LanleVel.Record.Impl
{
    public class Record_Scn : IRecord
    {
        /// <summary>
        /// Raised on the worker's background thread, not the caller's, so handlers that touch UI
        /// must marshal back themselves.
        /// </summary>
        public event MicrophoneVolumeChanged MicrophoneVolumeChangedEvent;

        private int recordWidth = 0;
        private int recordHeight = 0;
        private string recordFilePath = string.Empty;
        /// <summary>
        /// Frames per second passed to the library by both start methods; nothing changes it, since
        /// SetFrameRate throws.
        /// </summary>
        private double recordRate = 30;

        BackgroundWorker getMicrophoneVolume;

        /// <summary>
        /// Static, so one successful setup serves every instance; it is set only after the
        /// component check and the license call both pass.
        /// </summary>
        private static bool isInit = false;

        private static object initLockObject = new object();

        public Record_Scn()
        {
            getMicrophoneVolume = new BackgroundWorker();
            getMicrophoneVolume.WorkerSupportsCancellation = true;

            getMicrophoneVolume.DoWork += GetMicrophoneVolume_DoWork;
        }

        /// <summary>
        /// Loops until CancelAsync sets CancellationPending, reading the level and raising the
        /// event about every 30 ms, so a stop is noticed within roughly one sleep.
        /// </summary>
        private void GetMicrophoneVolume_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            while (!worker.CancellationPending)
            {
                var volume = RecordScnHelper.ScnLib_GetAudioSourceVolumeLevel(false);
                MicrophoneVolumeChangedEvent?.Invoke(volume);

                Thread.Sleep(30);
            }
        }

        public List<MicroPhone> GetMicroPhone()
        {
            List<MicroPhone> microPhones = new List<MicroPhone>();

            // The device queries need the library loaded and set up first.
            InitializeRecord();

            // A count of zero leaves the loop unrun, and an empty list is returned.
            var count = RecordScnHelper.ScnLib_GetAudioSourceDeviceCount(false);

            for (int i = 0; i < count; i++)
            {
                // A fresh buffer per device is filled in place by the native call; index i becomes
                // IndexKey so SetMicroPhone can select the same device.
                var sb = new StringBuilder(300);
                RecordScnHelper.ScnLib_GetAudioSourceDeviceW(false, i, sb);
                microPhones.Add(new MicroPhone { IndexKey = i, Name = sb.ToString() });
            }

            return microPhones;
        }

        public bool InputFrame(IntPtr frame, int width, int height, int bitCount)
        {
            // Frames arriving before setup or while nothing is recording are dropped, yet true is
            // still returned.
            if (isInit)
            {
                if (RecordScnHelper.ScnLib_IsRecording())
                {
                    RecordScnHelper.ScnLib_InputWebcamFrame(frame, width, height, bitCount);
                }
            }
            return true;
        }

        public bool SetFrameRate(int rate)
        {
            throw new NotSupportedException();
        }

        public bool SetMicroPhone(int indexKey)
        {
            // Audio recording is switched on before the device is chosen, so picking a microphone
            // also enables its capture.
            RecordScnHelper.ScnLib_RecordAudioSource(false, true);
            RecordScnHelper.ScnLib_SelectAudioSourceDevice(false, indexKey);
            return true;
        }

        public bool SetMultiRecordParam(int layoutMode, int[] offsetX, int[] offsetY, int[] width, int[] height)
        {
            throw new NotSupportedException();
        }

        public bool SetPath(string savePath)
        {
            try
            {
                // An existing directory is kept; any creation failure is rethrown as a plain
                // Exception carrying the original message.
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Create Directory Fail..." + ex.Message);
            }

            recordFilePath = savePath;
            return true;
        }

        public bool SetRecordAudio(bool isRecordAudio)
        {
            RecordScnHelper.ScnLib_RecordAudioSource(false, isRecordAudio);
            return true;
        }

        public bool SetResolution(int width, int height)
        {
            this.recordWidth = width;
            this.recordHeight = height;
            return true;
        }

        public bool SetScreenPosition(int left, int top, int right, int bottom)
        {
            RecordScnHelper.ScnLib_SetCaptureRegion(left, top, right, bottom);
            return true;
        }

        public bool StartRecording()
        {
            // Callers must use the overload that takes a path and size.
            throw new NotSupportedException();
        }


        public bool StartRecording(string savePath, int width, int height)
        {
            InitializeRecord();

            RecordScnHelper.ScnLib_SetVideoPathW(savePath);

            RecordScnHelper.ScnLib_SetVideoResolution(width, height);

            RecordScnHelper.ScnLib_SetVideoQuality(26);

            RecordScnHelper.ScnLib_SetVideoFrameRate(this.recordRate);

            // Webcam-only mode takes its video from InputFrame calls rather than screen capture,
            // and no volume poller is started for it.
            RecordScnHelper.ScnLib_RecordWebcamOnly(true);

            RecordScnHelper.ScnLib_SetWebcamDirection(false, true);

            // Returns the library's own start result unchanged.
            return RecordScnHelper.ScnLib_StartRecording();
        }

        public bool StartRecordingScreen()
        {
            throw new NotSupportedException();
        }

        public bool StartRecordingScreen(string savePath, int left, int top, int right, int bottom)
        {
            InitializeRecord();

            RecordScnHelper.ScnLib_SetVideoPathW(savePath);
            RecordScnHelper.ScnLib_SetVideoQuality(28);
            RecordScnHelper.ScnLib_SetVideoFrameRate(this.recordRate);
            RecordScnHelper.ScnLib_SetCaptureRegion(left, top, right, bottom);
            RecordScnHelper.ScnLib_RecordWebcamOnly(false);
            bool recordStarted = RecordScnHelper.ScnLib_StartRecording();

            // The volume poller starts only for screen recording, and only once even if called
            // again while busy; one still winding down after a stop is left to exit, and a new
            // worker polls for this recording.
            if (recordStarted)
            {
                if (getMicrophoneVolume.IsBusy && getMicrophoneVolume.CancellationPending)
                {
                    getMicrophoneVolume = new BackgroundWorker();
                    getMicrophoneVolume.WorkerSupportsCancellation = true;
                    getMicrophoneVolume.DoWork += GetMicrophoneVolume_DoWork;
                }
                if (!getMicrophoneVolume.IsBusy)
                {
                    getMicrophoneVolume.RunWorkerAsync();
                }
            }

            return recordStarted;
        }

        public bool StopRecording()
        {
            if (isInit)
            {
                if (RecordScnHelper.ScnLib_IsRecording())
                {
                    // CancelAsync only sets the flag; the loop ends after its current sleep, which
                    // is why a quick restart may still find this worker busy.
                    if (getMicrophoneVolume.IsBusy)
                    {
                        getMicrophoneVolume.CancelAsync();
                    }
                    RecordScnHelper.ScnLib_StopRecording();
                }
            }
            return true;
        }

        public bool StopRecordingScreen()
        {
            // Screen and webcam recordings share one stop path.
            StopRecording();
            return true;
        }

        private void InitializeRecord()
        {
            // The unlocked test skips the lock once setup is done; the locked test stops two
            // threads from both running the setup.
            if (!isInit)
            {
                lock (initLockObject)
                {
                    if (!isInit)
                    {
                        RecordScnHelper.LoadScnLibrary();

                        bool resultDll = RecordScnHelper.ScnLib_CheckComponents();
                        // If the component check or the license call fails, isInit stays false and
                        // the next caller repeats the whole setup.
                        if (resultDll)
                        {
                            bool resultLicense = RecordScnHelper.ScnLib_SetLicenseW("Example Licensee", "licensing@company.example", "LICENSE-KEY-PLACEHOLDER");
                            if (resultLicense)
                            {
                                RecordScnHelper.ScnLib_Initialize();
                                RecordScnHelper.ScnLib_SetAudioBitrate(64);
                                isInit = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
