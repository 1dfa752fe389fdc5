/*
 * Defines the frame types: a sample callback receives time, buffer pointer, byte size and
 * dimensions, and VideoStreamUpdatedEventArgs carries the same data, without the time, to
 * VideoStreamUpdated handlers.
 */
using System;

namespace Calvirel.BrabeLor.Models
{
    public interface ISampleCallback
    {
        void UpdateSample(double time, IntPtr buffer, Int64 bufferSize, int width, int height);
    }

    public delegate void VideoStreamUpdatedHandler(VideoStreamUpdatedEventArgs e);

    public class VideoStreamUpdatedEventArgs : EventArgs
    {
        public VideoStreamUpdatedEventArgs(IntPtr buffer, Int64 bufferSize, int width, int height)
        {
            Buffer = buffer;
            BufferSize = bufferSize;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Only the pointer is stored; no frame bytes are copied.
        /// </summary>
        public IntPtr Buffer { get; }
        public Int64 BufferSize { get; }
        public int Width { get; }
        public int Height { get; }
    }
}
