/*
 * Declares the recording contract: webcam-style recording fed through InputFrame, screen-region
 * recording, microphone listing, selection and audio toggling, and a volume event whose delegate
 * takes one integer level.
 */
using LanleVel.Record.Impl;
using LanleVel.Record.Impl.Scn;
using LanleVel.Record.Model;
using System;
using System.Collections.Generic;

namespace LanleVel.Record
{
	public interface IRecord
	{
		event MicrophoneVolumeChanged MicrophoneVolumeChangedEvent;

		bool StartRecording();
		bool StartRecording(string savePath, int width, int height);
		bool InputFrame(IntPtr frame, int Width, int Height, int BitCount);
		bool SetFrameRate(int rate);
		bool SetPath(string savePath);
		bool SetResolution(int width, int height);
		bool SetMicroPhone(int indexKey);
		bool SetRecordAudio(bool isRecordAudio);
		bool SetMultiRecordParam(int layoutMode, int[] offsetX, int[] offsetY, int[] width, int[] height);
		bool StopRecording();


		bool StartRecordingScreen();
		bool StartRecordingScreen(string savePath, int left, int top, int right, int bottom);
		bool SetScreenPosition(int left, int top, int right, int bottom);
		bool StopRecordingScreen();

        List<MicroPhone> GetMicroPhone();
	}

    /// <summary>
    /// Record_Scn passes the native volume reading unchanged, invoking it from its background
    /// polling thread.
    /// </summary>
    public delegate void MicrophoneVolumeChanged(int volume);
}
