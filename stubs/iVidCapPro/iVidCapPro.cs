// Stand-in for the iVidCapPro iOS video capture plug-in: plain, records nothing and prints what it is asked.
using System;
using UnityEngine;

public class iVidCapPro : MonoBehaviour
{
    public enum SessionStatusCode { Ok, Failed, GreaterThanMaxResolution, NoSessionActive }
    public enum CaptureAudio { OfF, Microphone, Scene }
    public enum CaptureFramerateLock { Unlocked, NativeGroup }
    public enum VideoDisposition { Discard, SaveAsync }
    public delegate void SessionCompleteDelegate();
    public delegate void SessionErrorDelegate(SessionStatusCode errorCode);

    public iVidCapProVideo[] videoCameras;
    public iVidCapProAudio saveAudio;

    private SessionCompleteDelegate _onComplete;
    private SessionErrorDelegate _onError;
    private bool _debug, _active;

    public void RegisterSessionCompleteDelegate(SessionCompleteDelegate d) { _onComplete = d; }
    public void RegisterSessionErrorDelegate(SessionErrorDelegate d) { _onError = d; }
    public void SetDebug(bool on) { _debug = on; Debug.Log("[iVidCapPro] SetDebug " + on); }

    public SessionStatusCode BeginRecordingSession(string name, int width, int height, float fps, CaptureAudio audio, CaptureFramerateLock lockMode)
    {
        Debug.Log("[iVidCapPro] BeginRecordingSession " + name + " " + width + "x" + height + " @" + fps + " audio=" + audio + " lock=" + lockMode + " (nothing is recorded)");
        _active = true;
        return SessionStatusCode.Ok;
    }

    public SessionStatusCode EndRecordingSession(VideoDisposition disposition, ref int framesRecorded)
    {
        Debug.Log("[iVidCapPro] EndRecordingSession " + disposition);
        // Always zero in this stub, where the plug-in reports the frames it recorded.
        framesRecorded = 0;
        if (!_active) { if (_onError != null) _onError(SessionStatusCode.NoSessionActive); return SessionStatusCode.NoSessionActive; }
        _active = false;
        if (disposition == VideoDisposition.SaveAsync && _onComplete != null) _onComplete();
        return SessionStatusCode.Ok;
    }
}

public class iVidCapProVideo : MonoBehaviour { }

public class iVidCapProAudio : MonoBehaviour
{
    public bool muteSceneAudio;
}

public class iVidCapProEdit : MonoBehaviour { }
