/*
 * Wraps a native capture helper in a managed object that previews, records and captures still
 * images, and reports results through events. The constructor initializes COM on the calling
 * thread, creates a feedback object bound to this instance and gives it to the helper.
 * CloseInterfaces later deletes both and balances the COM call. Each public operation calls the
 * helper and treats a negative HRESULT as failure: it logs, returns and raises no success event.
 * On success it raises the matching event. Graph and webcam state are translated between the
 * public enums and the helper's own enums, and UpdateSample republishes frame data as
 * VideoStreamUpdated.
 */
using System;
using System.Runtime.InteropServices;

namespace Calvirel.BrabeLor.RecordEngine
{
    using Calvirel.BrabeLor.Utils;

    /// <summary>
    /// RecordStarted and RecordFinished both use this handler, and both pass the file path that was
    /// given to StartRecord.
    /// </summary>
    public delegate void RecordEventHandler(string filepath);

    public delegate void PreviewEventHandler();

    public delegate void CaptureImageEventHandler(string filepath);

    public delegate void RecordProgressEventHandler(TimeSpan currentTime);

    public class Recorder : Models.ISampleCallback, IDisposable
    {
        // Event Declare
        public event RecordEventHandler RecordFinished;
        public event RecordEventHandler RecordStarted;
        public event CaptureImageEventHandler CaptureImageFinished;
        public event PreviewEventHandler PreviewStopped;
        public event PreviewEventHandler StartPreviewFailed;
        public event PreviewEventHandler PreviewStarted;
        public virtual event Models.VideoStreamUpdatedHandler VideoStreamUpdated;

        /// <summary>
        /// Kept so that StartPreview and PreviewWindowResize can send the handle to the helper
        /// again; it is zero until PreviewWindow is set.
        /// </summary>
        private IntPtr m_hPreviewWnd;
        unsafe private CDXUtil* m_pCDXUtil;
        private string m_videoCapDevicePath;
        private string m_audioCapFriendlyName;
        /// <summary>
        /// Static backing field for GetInstance; Dispose clears it only when the disposed object is
        /// the one stored here.
        /// </summary>
        static Recorder m_recorder = null;
        /// <summary>
        /// Set only after StartRecord succeeds, and read by StopRecord to report which file was
        /// finished.
        /// </summary>
        private string m_recordFilePath;

        private unsafe CSampleFeedback* m_pFeedback;

        [DllImport("ole32.dll")]
        private static extern int CoInitialize(IntPtr pvReserved);

        [DllImport("ole32.dll")]
        private static extern void CoUninitialize();

        unsafe public Recorder()
        {
            CoInitialize(IntPtr.Zero);
            // The feedback object is created first because the helper's factory takes it as its
            // argument.
            m_pFeedback = CSampleFeedback.New(this);
            m_pCDXUtil = CDXUtil.New(m_pFeedback);
        }

        /// <summary>
        /// Deletes the feedback object before the native helper, and calls CoUninitialize only
        /// when it deletes the helper, so it balances the constructor's one COM initialization
        /// however often it is called.
        /// </summary>
        unsafe private void CloseInterfaces()
        {
            if (m_pFeedback != null)
            {
                CSampleFeedback.Delete(m_pFeedback);
                m_pFeedback = null;
            }

            if (m_pCDXUtil != null)
            {
               CDXUtil.Delete(m_pCDXUtil);
               m_pCDXUtil = null;
               CoUninitialize(); 
            }
            
        }

        /// <summary>
        /// Lazily creates one shared instance. Disposing it clears it, so a new one is created
        /// afterwards.
        /// </summary>
        public static Recorder GetInstance()
        {
            if (m_recorder == null)
            {
                m_recorder = new Recorder();
            }

            return m_recorder;
        }

        unsafe public IntPtr PreviewWindow
        {
            set
            {
                m_hPreviewWnd = value;
                // There is no getter, so the value is applied to the helper as soon as it is set.
                m_pCDXUtil->SetPreviewWnd(m_hPreviewWnd.ToInt32());
            }
        }

        unsafe public void StartPreview()
        {
            int hr = 0;
            // The stored handle is sent again before starting, so the helper uses the latest
            // window even if the helper had no handle before.
            m_pCDXUtil->SetPreviewWnd(m_hPreviewWnd.ToInt32());
            hr = m_pCDXUtil->StartPreview();
            // On failure, StartPreviewFailed is raised instead of PreviewStarted, so subscribers
            // get exactly one of the two events.
            if (hr < 0)
            {
                this.raise_StartPreviewFailed();
                Trace.Information("RecordEngine: Start preview failed.");
                return;
            }

            this.raise_PreviewStarted();
            Trace.Information("RecordEngine: Preview started Successfully.");

        }

        unsafe public void StopPreview()
        {
            int hr = 0;
            // Failure raises no event, so PreviewStopped means the helper actually reported
            // success.
            hr = m_pCDXUtil->StopPreView();
            if (hr < 0)
            {
                Trace.Information("RecordEngine: Preview Stopped failed.");
                return;
            }

            this.raise_PreviewStopped();
            Trace.Information("RecordEngine: Preview Stopped Successfully.");
        }

        unsafe public void StartRecord(string filepath)
        {
            int hr = 0;
            Trace.Information("Recording: Starting");
            hr = m_pCDXUtil->StartRecord(filepath);
            if (hr < 0)
            {
                Trace.Information("RecordEngine: Start record failed.");
                return;
            }

            // The path is stored only on success, so a failed start keeps the path of the previous
            // successful recording.
            m_recordFilePath = filepath;
            this.raise_RecordStarted(filepath);
        }

        unsafe public void StopRecord()
        {
            int hr = 0;
            Trace.Information("Recording: Stopping");
            hr = m_pCDXUtil->EndRecord();
            if (hr < 0)
            {
                Trace.Information("RecordEngine: Stop record failed.");
                return;
            }

            // Reports the path saved by the last successful StartRecord, not a value returned by
            // EndRecord.
            raise_RecordFinished(m_recordFilePath);
        }

        unsafe public void CaptureImage(string filepath)
        {
            int hr = 0;
            hr = m_pCDXUtil->CaptureImage(filepath);
            if (hr < 0)
            {
                Trace.Information("RecordEngine: Capture image failed.");
                return;
            }

            // The event carries the same path that was passed in, and it is raised only after the
            // helper returns a non-negative result.
            this.raise_CaptureImageFinished(filepath);
        }

        unsafe public void PreviewWindowResize()
        {
            // Sends the stored preview handle to the helper again; nothing is checked and no event
            // is raised.
            m_pCDXUtil->UpdataVideoWindow(m_hPreviewWnd.ToInt32());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsAudioCaptureDeviceExist()
        {
            return m_pCDXUtil->HaveAudioCapDevice();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsVideoCaptureDeviceExist()
        {
            return m_pCDXUtil->HaveVideoCapDevice();
        }

        /// <summary>
        /// The public values are Stop = 0, Previewing = 1 and Recording = 2, and GetGraphState and
        /// SetGraphState map them by name rather than by number.
        /// </summary>
        public enum GraphState
        {
            Recording = 2,
            Previewing = 1,
            Stop = 0
        }

        public enum WebCamStatus
        {
            DisConnect = 1,
            Connect = 0
        }

        unsafe public GraphState GetGraphState()
        {
            GraphState graphState;
            if (m_pCDXUtil != null)
            {
                // Example: if the helper reports PREVIEW, the first test fails and the second
                // succeeds, giving Previewing. Any value other than STOP or PREVIEW becomes
                // Recording.
                if (m_pCDXUtil->GetGraphState() == CDXUtil.GraphState.STOP)
                {
                    graphState = GraphState.Stop;
                }
                else if (m_pCDXUtil->GetGraphState() == CDXUtil.GraphState.PREVIEW)
                {
                    graphState = GraphState.Previewing;
                }
                else
                {
                    graphState = GraphState.Recording;
                }
            }
            else
            {
                // After CloseInterfaces has nulled the helper, the state always reads as Stop.
                graphState = GraphState.Stop;
            }

            return graphState;
        }
        unsafe public void SetGraphState(GraphState graphState)
        {
            // Once the helper pointer is null, setting the state does nothing and reports no
            // error.
            if (m_pCDXUtil != null)
            {
                if (graphState == GraphState.Previewing)
                {
                    m_pCDXUtil->SetGraphState(CDXUtil.GraphState.PREVIEW);
                }
                else if (graphState == GraphState.Recording)
                {
                    m_pCDXUtil->SetGraphState(CDXUtil.GraphState.RECORDING);
                }
                else
                {
                    // Any value other than Previewing or Recording, including an integer cast to
                    // GraphState, is sent as STOP.
                    m_pCDXUtil->SetGraphState(CDXUtil.GraphState.STOP);
                }
            }
        }

        unsafe public WebCamStatus GetWebCamStatus()
        {
            WebCamStatus webCamStatus;
            if (m_pCDXUtil != null)
            {
                // Only CONNECT maps to Connect. Every other helper value, and a released helper,
                // gives DisConnect.
                if (m_pCDXUtil->GetWebCamStatus() == CDXUtil.WebCamStatus.CONNECT)
                {
                    webCamStatus = WebCamStatus.Connect;
                }
                else
                {
                    webCamStatus = WebCamStatus.DisConnect;
                }
            }
            else
            {
                webCamStatus = WebCamStatus.DisConnect;
            }

            return webCamStatus;
        }

        unsafe public void SetWebCamStatus(WebCamStatus webCamStatus)
        {
            if (m_pCDXUtil != null)
            {
                // Only DisConnect sends DISCONNECT; every other enum value is sent as CONNECT.
                if (webCamStatus == WebCamStatus.DisConnect)
                {
                    m_pCDXUtil->SetWebCamStatus(CDXUtil.WebCamStatus.DISCONNECT);
                }
                else
                {
                    m_pCDXUtil->SetWebCamStatus(CDXUtil.WebCamStatus.CONNECT);
                }
            }
        }

        protected void raise_RecordFinished(string filepath)
        {
            // The event is copied into a local before the null check, so a handler removed on
            // another thread between the check and the call cannot cause a null invocation. The
            // other raise methods use the same pattern.
            RecordEventHandler handler = RecordFinished;
            if (handler != null)
            {
                handler(filepath);
            }
        }

        protected void raise_RecordStarted(string filepath)
        {
            RecordEventHandler handler = RecordStarted;
            if (handler != null)
            {
                handler(filepath);
            }
        }

        protected void raise_CaptureImageFinished(string filepath)
        {
            CaptureImageEventHandler handler = CaptureImageFinished;
            if (handler != null)
            {
                handler(filepath);
            }
        }

        protected void raise_PreviewStopped()
        {
            PreviewEventHandler handler = PreviewStopped;
            if (handler != null)
            {
                handler();
            }
        }

        protected void raise_StartPreviewFailed()
        {
            PreviewEventHandler handler = StartPreviewFailed;
            if (handler != null)
            {
                handler();
            }
        }

        protected void raise_PreviewStarted()
        {
            PreviewEventHandler handler = PreviewStarted;
            if (handler != null)
            {
                handler();
            }
        }

        // Sample Grab Interface
        public virtual void UpdateSample(double time, IntPtr buffer, Int64 bufferSize, int width, int height)
        {
            // A new args object is built for every sample. The time argument is not passed on, so
            // subscribers see only the buffer, its size and the frame size.
            raise_VideoStreamUpdated(new Models.VideoStreamUpdatedEventArgs(buffer, bufferSize, width, height));
        }

        protected virtual void raise_VideoStreamUpdated(Models.VideoStreamUpdatedEventArgs e)
        {
            Models.VideoStreamUpdatedHandler handler = VideoStreamUpdated;
            if (handler != null)
            {
                handler(e);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Native resources are released only when disposing is true. The class has no
            // finalizer, so a false call releases nothing.
            if (disposing)
            {
                CloseInterfaces();
                // Because of this identity check, disposing an instance that was built directly
                // with new does not clear the shared GetInstance instance.
                if (m_recorder == this)
                {
                    m_recorder = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
