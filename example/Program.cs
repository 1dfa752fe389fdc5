/*
 * Walks the shared Recorder through a full session and prints each event it raises. The session
 * runs preview with a window handle, one image capture, a short recording and stop, with the graph
 * state printed between steps. It then marks the webcam disconnected and starts preview again to
 * show the failure path, and disposes the recorder.
 */
using System;
using System.IO;
using Calvirel.BrabeLor.RecordEngine;

Recorder recorder = Recorder.GetInstance();
recorder.PreviewStarted += () => Console.WriteLine("PreviewStarted");
recorder.PreviewStopped += () => Console.WriteLine("PreviewStopped");
recorder.StartPreviewFailed += () => Console.WriteLine("StartPreviewFailed");
recorder.RecordStarted += path => Console.WriteLine($"RecordStarted: {path}");
recorder.RecordFinished += path => Console.WriteLine($"RecordFinished: {path}");
recorder.CaptureImageFinished += path => Console.WriteLine($"CaptureImageFinished: {path}");
recorder.VideoStreamUpdated += e => Console.WriteLine($"VideoStreamUpdated: {e.Width}x{e.Height}, {e.BufferSize} bytes");

recorder.PreviewWindow = new IntPtr(0x1234);
recorder.StartPreview();
Console.WriteLine($"Graph state: {recorder.GetGraphState()}");
string imagePath = Path.Combine(Path.GetTempPath(), "example-image.rgb");
recorder.CaptureImage(imagePath);
// FileInfo.Length throws FileNotFoundException if the capture wrote no file, so this line also
// shows that the capture succeeded.
Console.WriteLine($"Image file: {new FileInfo(imagePath).Length} bytes");
string recordPath = Path.Combine(Path.GetTempPath(), "example-record.rgb");
recorder.StartRecord(recordPath);
Console.WriteLine($"Graph state: {recorder.GetGraphState()}");
recorder.StopRecord();
Console.WriteLine($"Record file: {new FileInfo(recordPath).Length} bytes");
recorder.StopPreview();
Console.WriteLine($"Graph state: {recorder.GetGraphState()}");
Console.WriteLine($"Webcam: {recorder.GetWebCamStatus()}, video device: {recorder.IsVideoCaptureDeviceExist()}, audio device: {recorder.IsAudioCaptureDeviceExist()}");

// With the webcam marked disconnected, the next StartPreview is expected to raise
// StartPreviewFailed instead of PreviewStarted.
recorder.SetWebCamStatus(Recorder.WebCamStatus.DisConnect);
recorder.StartPreview();
Console.WriteLine($"Webcam: {recorder.GetWebCamStatus()}, video device: {recorder.IsVideoCaptureDeviceExist()}, audio device: {recorder.IsAudioCaptureDeviceExist()}");

recorder.Dispose();
