/*
 * xUnit tests drive the recorder returned by Recorder.GetInstance and check the events it raises,
 * its graph state, its webcam status and the files it writes. Each test takes the recorder in a
 * using declaration, so it is disposed when the test ends. NewPath gives every test its own
 * temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calvirel.BrabeLor.Models;
using Calvirel.BrabeLor.RecordEngine;
using Xunit;

public class RecorderTests
{
    private static string NewPath()
    {
        // A GUID makes the file name unique so tests never share a file; nothing is created on
        // disk here.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
    }

    [Fact]
    public void PreviewStartsWithAFrameAndStops()
    {
        using Recorder recorder = Recorder.GetInstance();
        List<string> events = new List<string>();
        VideoStreamUpdatedEventArgs frame = null;
        recorder.PreviewStarted += () => events.Add("started");
        recorder.PreviewStopped += () => events.Add("stopped");
        // Keeps only the latest frame, which is enough because preview is expected to deliver one.
        recorder.VideoStreamUpdated += e => frame = e;
        recorder.PreviewWindow = new IntPtr(7);

        recorder.StartPreview();
        Assert.Equal(new[] { "started" }, events);
        // 230400 is 320 x 240 pixels x 3 bytes per RGB24 pixel, matching the black frame the stub
        // hands to the feedback object.
        Assert.Equal((320, 240, 230400L), (frame.Width, frame.Height, frame.BufferSize));
        Assert.Equal(Recorder.GraphState.Previewing, recorder.GetGraphState());

        recorder.StopPreview();
        Assert.Equal(new[] { "started", "stopped" }, events);
        Assert.Equal(Recorder.GraphState.Stop, recorder.GetGraphState());
    }

    [Fact]
    public void DisconnectedWebCamFailsEveryStartAndHasNoDevices()
    {
        using Recorder recorder = Recorder.GetInstance();
        List<string> events = new List<string>();
        recorder.PreviewStarted += () => events.Add("started");
        recorder.StartPreviewFailed += () => events.Add("failed");
        recorder.RecordStarted += path => events.Add("record");
        recorder.CaptureImageFinished += path => events.Add("image");
        // Set before any start call, so preview, record and capture all run against a disconnected
        // webcam.
        recorder.SetWebCamStatus(Recorder.WebCamStatus.DisConnect);
        string path = NewPath();

        recorder.StartPreview();
        recorder.StartRecord(path);
        recorder.CaptureImage(path);

        // Only the preview failure raises an event; a failed record or capture raises nothing.
        Assert.Equal(new[] { "failed" }, events);
        // The stub's WriteFrame returns E_FAIL before File.WriteAllBytes, so no file appears.
        Assert.False(File.Exists(path));
        Assert.False(recorder.IsVideoCaptureDeviceExist());
        Assert.False(recorder.IsAudioCaptureDeviceExist());
    }

    [Fact]
    public void GraphStateAndWebCamStatusReadBackAsSet()
    {
        using Recorder recorder = Recorder.GetInstance();
        // The states are set out of their usual order, and each one is expected to read back
        // unchanged.
        foreach (Recorder.GraphState state in new[] { Recorder.GraphState.Recording, Recorder.GraphState.Previewing, Recorder.GraphState.Stop })
        {
            recorder.SetGraphState(state);
            Assert.Equal(state, recorder.GetGraphState());
        }
        recorder.SetWebCamStatus(Recorder.WebCamStatus.DisConnect);
        Assert.Equal(Recorder.WebCamStatus.DisConnect, recorder.GetWebCamStatus());
        recorder.SetWebCamStatus(Recorder.WebCamStatus.Connect);
        Assert.Equal(Recorder.WebCamStatus.Connect, recorder.GetWebCamStatus());
    }

    [Fact]
    public void RecordStartsToTheFileAndFinishesWithItsPath()
    {
        using Recorder recorder = Recorder.GetInstance();
        List<string> events = new List<string>();
        recorder.RecordStarted += path => events.Add("started " + path);
        recorder.RecordFinished += path => events.Add("finished " + path);
        string file = NewPath();

        // Recording starts without a preview first, and the state is still expected to become
        // Recording.
        recorder.StartRecord(file);
        Assert.Equal(new[] { "started " + file }, events);
        Assert.True(File.Exists(file));
        Assert.Equal(Recorder.GraphState.Recording, recorder.GetGraphState());

        recorder.StopRecord();
        Assert.Equal(new[] { "started " + file, "finished " + file }, events);
        File.Delete(file);
    }

    [Fact]
    public void CaptureImageWritesTheFrame()
    {
        using Recorder recorder = Recorder.GetInstance();
        string captured = null;
        recorder.CaptureImageFinished += path => captured = path;
        string file = NewPath();

        recorder.CaptureImage(file);

        Assert.Equal(file, captured);
        // The captured file holds exactly one frame of 230400 bytes.
        Assert.Equal(230400, File.ReadAllBytes(file).Length);
        File.Delete(file);
    }

    [Fact]
    public void DisposedSharedRecorderIsReplaced()
    {
        // Disposes the shared instance first, so the next GetInstance must hand back a recorder
        // that still works.
        Recorder.GetInstance().Dispose();
        using Recorder recorder = Recorder.GetInstance();
        bool started = false;
        recorder.PreviewStarted += () => started = true;

        recorder.StartPreview();

        Assert.True(started);
    }
}
