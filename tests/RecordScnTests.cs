/*
 * Tests drive Record_Scn against ScnLib and check each recording by reading its output file back
 * as text lines. Each test gets its own recorder and temporary folder. The constructor initializes
 * ScnLib and sets Record_Scn's private static isInit by reflection before any recorder call.
 * Dispose stops whatever recording is still running and then deletes the folder.
 */
using LanleVel.Record.Impl;
using LanleVel.Record.Impl.Scn;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace LanleVel.Record.Tests
{
    /// <summary>
    /// Record_Scn on the ScnLib stand-in, which records text lines; its microphones "USB Mic;Headset"
    /// come from ScnLib.runsettings. One class, so the tests run one at a time: ScnLib's state and
    /// Record_Scn's isInit are per process.
    /// </summary>
    public class RecordScnTests : IDisposable
    {
        /// <summary>
        /// Private static field, so it is read and set with a null target. The last test clears it.
        /// </summary>
        private static readonly FieldInfo isInit = typeof(Record_Scn).GetField("isInit", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into a fresh folder
        /// named by a GUID.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Record_Scn recorder = new Record_Scn();

        public RecordScnTests()
        {
            // The state a licensed InitializeRecord leaves; the stand-in refuses every licence.
            RecordScnHelper.ScnLib_Initialize();
            isInit.SetValue(null, true);
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Stops a recording that a failed assertion left running, so the files are no longer
            // being written when the folder goes.
            recorder.StopRecording();
            Directory.Delete(folder, true);
        }

        private void InputFrame(byte[] frame)
        {
            // Pinning keeps the garbage collector from moving the array while native code reads
            // through the pointer. The finally block frees the handle even when the assertion
            // throws.
            var handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
            try
            {
                // A 2x2 frame at 32 bits is 16 bytes, the length of every array passed in here.
                Assert.True(recorder.InputFrame(handle.AddrOfPinnedObject(), 2, 2, 32));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>Starts and stops a webcam recording and returns its first line.</summary>
        private string RecordWebcam(string file)
        {
            string path = Path.Combine(folder, file);
            Assert.True(recorder.StartRecording(path, 2, 2));
            recorder.StopRecording();
            // The first line is the header written when recording starts, holding size, rate,
            // quality and audio source.
            return File.ReadLines(path).First();
        }

        [Fact]
        public void GetMicroPhone_ListsTheMicrophonesInOrder()
        {
            var microPhones = recorder.GetMicroPhone();

            // Index 0 is USB Mic and index 1 is Headset, in the order the devices are listed.
            Assert.Equal(new[] { "0 USB Mic", "1 Headset" }, microPhones.Select(m => m.IndexKey + " " + m.Name));
        }

        [Fact]
        public void SetMicroPhone_RecordsThatMicrophone_UntilAudioIsSwitchedOff()
        {
            recorder.SetMicroPhone(1);
            Assert.EndsWith(", Headset", RecordWebcam("first.mp4"));

            recorder.SetRecordAudio(false);
            // With audio switched off, the header names no microphone even though index 1 is still
            // selected.
            Assert.EndsWith(", no audio", RecordWebcam("second.mp4"));
        }

        [Fact]
        public void SetPath_CreatesAMissingFolder_AndRethrowsAFailure()
        {
            string path = Path.Combine(folder, "a", "b");

            Assert.True(recorder.SetPath(path));
            Assert.True(Directory.Exists(path));

            // An empty path makes directory creation fail, and the exception's message begins with
            // this prefix.
            var error = Assert.Throws<Exception>(() => recorder.SetPath(""));
            Assert.StartsWith("Create Directory Fail...", error.Message);
        }

        [Fact]
        public void StartRecording_RecordsThePushedFrames_UntilStopRecording()
        {
            // Bytes 1 to 16 sum to 136, and 16 bytes of 255 sum to 4080. The frame pushed after
            // StopRecording adds no line, so the file holds exactly three.
            byte[] first = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            byte[] second = Enumerable.Repeat((byte)255, 16).ToArray();
            string path = Path.Combine(folder, "webcam.mp4");
            recorder.SetRecordAudio(false);

            Assert.True(recorder.StartRecording(path, 2, 2));
            InputFrame(first);
            InputFrame(second);
            recorder.StopRecording();
            InputFrame(first);

            Assert.Equal(new[]
            {
                "webcam 2x2, 30 fps, quality 26, no audio",
                "frame 2x2 32 bit, sum 136",
                "frame 2x2 32 bit, sum 4080",
            }, File.ReadAllLines(path));
        }

        [Fact]
        public void StartRecordingScreen_RecordsTheRegion_AsSetScreenPositionMovesIt()
        {
            string path = Path.Combine(folder, "screen.mp4");
            recorder.SetRecordAudio(false);

            Assert.True(recorder.StartRecordingScreen(path, 0, 0, 640, 480));
            // Moving the region during a recording appends a region line with the new corners.
            recorder.SetScreenPosition(100, 50, 740, 530);
            recorder.StopRecordingScreen();

            // Checks ScnLib itself and not only Record_Scn: after StopRecordingScreen it reports
            // no recording in progress.
            Assert.False(RecordScnHelper.ScnLib_IsRecording());
            Assert.Equal(new[] { "screen 0,0,640,480, 30 fps, quality 28, no audio", "region 100,50,740,530" }, File.ReadAllLines(path));
        }

        [Fact]
        public void StartRecordingScreen_AfterAWebcamRecording_RecordsTheScreen()
        {
            RecordWebcam("webcam.mp4");
            string path = Path.Combine(folder, "screen.mp4");

            Assert.True(recorder.StartRecordingScreen(path, 0, 0, 640, 480));
            recorder.StopRecordingScreen();

            Assert.StartsWith("screen 0,0,640,480,", File.ReadLines(path).First());
        }

        [Fact]
        public void MicrophoneVolumeChangedEvent_FiresDuringAScreenRecording_AndStopsAfterIt()
        {
            var levels = new ConcurrentQueue<int>();
            // The volume event may be raised on another thread, so the levels go into a concurrent
            // queue.
            recorder.MicrophoneVolumeChangedEvent += levels.Enqueue;
            recorder.SetMicroPhone(0);

            Assert.True(recorder.StartRecordingScreen(Path.Combine(folder, "screen.mp4"), 0, 0, 640, 480));
            // Waits up to 5000 ms for at least three volume readings before stopping.
            Assert.True(SpinWait.SpinUntil(() => levels.Count >= 3, 5000));
            recorder.StopRecordingScreen();
            int stopped = levels.Count;
            Thread.Sleep(300);

            // The poller may raise one more event after stopping, as Record_Scn's comment says.
            Assert.InRange(levels.Count, stopped, stopped + 1);
            Assert.All(levels, level => Assert.InRange(level, 1, 100));
        }

        [Fact]
        public void InitializeRecord_LeavesRecordingOff_WhenTheLicenceIsRefused()
        {
            // With isInit cleared, GetMicroPhone has to initialize again. Because the licence is
            // refused, the flag must stay false.
            isInit.SetValue(null, false);

            recorder.GetMicroPhone();

            Assert.False((bool)isInit.GetValue(null));
        }
    }
}
