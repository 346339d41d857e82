using LanleVel.Record;
using LanleVel.Record.Impl;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

// Records a second of the screen, then a few generated webcam frames, into the folder given as the
// first argument, and prints what each call returned.
string folder = args[0];
IRecord recorder = new Record_Scn();
Console.WriteLine($"SetPath: {recorder.SetPath(folder)}");

var microPhones = recorder.GetMicroPhone();
foreach (var microPhone in microPhones)
    Console.WriteLine($"Microphone {microPhone.IndexKey}: {microPhone.Name}");
if (microPhones.Count > 0)
    Console.WriteLine($"SetMicroPhone: {recorder.SetMicroPhone(microPhones[0].IndexKey)}");

recorder.MicrophoneVolumeChangedEvent += volume => Console.WriteLine($"Volume: {volume}");

bool screenStarted = recorder.StartRecordingScreen(Path.Combine(folder, "screen.mp4"), 0, 0, 640, 480);
Console.WriteLine($"StartRecordingScreen: {screenStarted}");
if (screenStarted)
{
    Thread.Sleep(1000);
    Console.WriteLine($"StopRecordingScreen: {recorder.StopRecordingScreen()}");
}

bool webcamStarted = recorder.StartRecording(Path.Combine(folder, "webcam.mp4"), 64, 48);
Console.WriteLine($"StartRecording: {webcamStarted}");
if (webcamStarted)
{
    // 32-bit frames of one grey level each, lighter frame by frame.
    byte[] pixels = new byte[64 * 48 * 4];
    IntPtr frame = Marshal.AllocHGlobal(pixels.Length);
    for (int i = 0; i < 5; i++)
    {
        Array.Fill(pixels, (byte)(i * 50));
        Marshal.Copy(pixels, 0, frame, pixels.Length);
        Console.WriteLine($"InputFrame: {recorder.InputFrame(frame, 64, 48, 32)}");
    }
    Marshal.FreeHGlobal(frame);
    Console.WriteLine($"StopRecording: {recorder.StopRecording()}");
}
