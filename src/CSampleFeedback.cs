/*
 * Lets unmanaged code reach a managed ISampleCallback. New stores a GCHandle to the callback in
 * natively allocated memory, BufferCB uses that handle to forward each frame, and Delete frees the
 * handle and the memory, so it must come last.
 */
using System;
using System.Runtime.InteropServices;

namespace Calvirel.BrabeLor.RecordEngine
{
    using Calvirel.BrabeLor.Models;

    // The sample-grabber callback object: the capture helper hands it each frame, and it relays
    // the frame to the recorder it holds.
    public unsafe struct CSampleFeedback
    {
        private IntPtr m_hCallback;

        public static CSampleFeedback* New(ISampleCallback callback)
        {
            CSampleFeedback* pFeedback = (CSampleFeedback*)Marshal.AllocHGlobal(sizeof(CSampleFeedback));
            // The handle keeps the callback from being collected while only native memory refers
            // to it.
            pFeedback->m_hCallback = GCHandle.ToIntPtr(GCHandle.Alloc(callback));
            return pFeedback;
        }

        public static void Delete(CSampleFeedback* pFeedback)
        {
            // The handle is read and freed before FreeHGlobal, since the field can't be read once
            // the memory is released.
            GCHandle.FromIntPtr(pFeedback->m_hCallback).Free();
            Marshal.FreeHGlobal((IntPtr)pFeedback);
        }

        public void BufferCB(double sampleTime, IntPtr buffer, Int64 bufferSize, int width, int height)
        {
            ISampleCallback callback = (ISampleCallback)GCHandle.FromIntPtr(m_hCallback).Target;
            callback.UpdateSample(sampleTime, buffer, bufferSize, width, height);
        }
    }
}
