// Stand-in for the native DirectShow capture helper: there is no DirectShow, renderer or webcam
// here. It keeps the graph state and webcam status, keeps the preview window handle without
// drawing, and hands one black 320x240 RGB24 frame to the feedback object.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Calvirel.BrabeLor.RecordEngine
{
    public unsafe struct CDXUtil
    {
        public enum GraphState
        {
            STOP,
            PREVIEW,
            RECORDING
        }

        public enum WebCamStatus
        {
            CONNECT,
            DISCONNECT
        }

        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int FrameWidth = 320;
        private const int FrameHeight = 240;
        private static readonly byte[] s_blackFrame = new byte[FrameWidth * FrameHeight * 3];

        private CSampleFeedback* m_pFeedback;
        private int m_hPreviewWnd;
        private GraphState m_graphState;
        private WebCamStatus m_webCamStatus;

        public static CDXUtil* New(CSampleFeedback* pFeedback)
        {
            CDXUtil* pCDXUtil = (CDXUtil*)Marshal.AllocHGlobal(sizeof(CDXUtil));
            *pCDXUtil = new CDXUtil();
            pCDXUtil->m_pFeedback = pFeedback;
            pCDXUtil->m_graphState = GraphState.STOP;
            pCDXUtil->m_webCamStatus = WebCamStatus.CONNECT;
            return pCDXUtil;
        }

        public static void Delete(CDXUtil* pCDXUtil)
        {
            Marshal.FreeHGlobal((IntPtr)pCDXUtil);
        }

        public void SetPreviewWnd(int hWnd)
        {
            m_hPreviewWnd = hWnd;
        }

        public void UpdataVideoWindow(int hWnd)
        {
            m_hPreviewWnd = hWnd;
        }

        public int StartPreview()
        {
            if (m_webCamStatus == WebCamStatus.DISCONNECT)
            {
                return E_FAIL;
            }

            m_graphState = GraphState.PREVIEW;
            fixed (byte* pFrame = s_blackFrame)
            {
                m_pFeedback->BufferCB(0, (IntPtr)pFrame, s_blackFrame.Length, FrameWidth, FrameHeight);
            }
            return S_OK;
        }

        public int StopPreView()
        {
            m_graphState = GraphState.STOP;
            return S_OK;
        }

        public int StartRecord(string filepath)
        {
            int hr = WriteFrame(filepath);
            if (hr == S_OK)
            {
                m_graphState = GraphState.RECORDING;
            }
            return hr;
        }

        public int EndRecord()
        {
            m_graphState = GraphState.PREVIEW;
            return S_OK;
        }

        public int CaptureImage(string filepath)
        {
            return WriteFrame(filepath);
        }

        private int WriteFrame(string filepath)
        {
            if (m_webCamStatus == WebCamStatus.DISCONNECT)
            {
                return E_FAIL;
            }

            File.WriteAllBytes(filepath, s_blackFrame);
            return S_OK;
        }

        public bool HaveAudioCapDevice()
        {
            return m_webCamStatus == WebCamStatus.CONNECT;
        }

        public bool HaveVideoCapDevice()
        {
            return m_webCamStatus == WebCamStatus.CONNECT;
        }

        public GraphState GetGraphState()
        {
            return m_graphState;
        }

        public void SetGraphState(GraphState graphState)
        {
            m_graphState = graphState;
        }

        public WebCamStatus GetWebCamStatus()
        {
            return m_webCamStatus;
        }

        public void SetWebCamStatus(WebCamStatus webCamStatus)
        {
            m_webCamStatus = webCamStatus;
        }
    }
}
