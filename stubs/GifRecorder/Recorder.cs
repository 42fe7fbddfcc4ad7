// Stand-in for the SA.GIF Recorder plug-in (SA.GIF): captures camera frames at a set fps into RenderTextures and saves them as an animated GIF with SixLabors.ImageSharp 2.1.13.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;

namespace SA.GIF
{
    public enum RecorderState { None, Recording, Paused, PreProcessing }

    public class Recorder
    {
        // The last finished recording, shared by every Recorder.
        private static RenderTexture[] s_Frames = new RenderTexture[0];
        private static int s_FPS = 15;
        private static int s_NextId;

        private readonly Camera _camera;
        private readonly List<RenderTexture> _frames = new List<RenderTexture>();
        private readonly ConcurrentQueue<Action> _mainThread = new ConcurrentQueue<Action>();
        private bool _autoAspect;
        private int _width = 320, _height = 200, _fps = 15, _repeat, _maxFrames = 45;
        private float _timeToCapture;
        private int _pendingSaves;

        public event Action OnPreProcessingDone;
        public event Action<int, float> OnFileSaveProgress;
        public event Action<int, string> OnFileSaved;

        public RecorderState State { get; private set; }
        public RenderTexture[] Frames { get { return s_Frames; } }
        public int FPS { get { return s_FPS; } }

        public Recorder(Camera camera) { _camera = camera; }

        /// <summary>
        /// quality is ignored in this stub, while the SA.GIF recorder passes it to its encoder.
        /// </summary>
        public void Setup(bool autoAspect, int width, int height, int fps, float bufferSize, int repeat, int quality)
        {
            _autoAspect = autoAspect;
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            _fps = Math.Max(1, fps);
            _maxFrames = Math.Max(1, Mathf.RoundToInt(bufferSize * _fps));
            _repeat = repeat;
        }

        public void Record()
        {
            _frames.Clear();
            _timeToCapture = 0f;
            State = RecorderState.Recording;
            RecorderDriver.Register(this);
        }

        public void Stop()
        {
            if (State != RecorderState.Recording) return;
            State = RecorderState.Paused;
            s_Frames = _frames.ToArray();
            s_FPS = _fps;
        }

        public void Save(string fileName)
        {
            RenderTexture[] frames = _frames.Count > 0 ? _frames.ToArray() : s_Frames;
            int id = ++s_NextId;
            string path = Path.Combine(Application.persistentDataPath, fileName + ".gif");
            if (frames.Length == 0) { Debug.LogWarning("[SA.GIF] Save: no frames recorded"); return; }
            State = RecorderState.PreProcessing;
            int w = frames[0].width, h = frames[0].height, delay = Mathf.Max(1, Mathf.RoundToInt(100f / _fps)), repeat = _repeat;
            // Pixels are read on the main thread (rows flipped to top-down); encoding runs on a worker.
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            var prev = RenderTexture.active;
            var pixels = new List<Rgba32[]>(frames.Length);
            foreach (var rt in frames)
            {
                RenderTexture.active = rt;
                tex.ReadPixels(new UnityEngine.Rect(0, 0, w, h), 0, 0);
                Color32[] src = tex.GetPixels32();
                var dst = new Rgba32[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = src[(h - 1 - y) * w + x];
                        dst[y * w + x] = new Rgba32(c.r, c.g, c.b, 255);
                    }
                pixels.Add(dst);
            }
            RenderTexture.active = prev;
            UnityEngine.Object.Destroy(tex);
            State = RecorderState.Paused;
            _pendingSaves++;
            RecorderDriver.Register(this);
            _mainThread.Enqueue(() => { if (OnPreProcessingDone != null) OnPreProcessingDone(); });
            Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var image = Image.LoadPixelData<Rgba32>(pixels[0], w, h))
                    {
                        image.Metadata.GetGifMetadata().RepeatCount = (ushort)Math.Max(0, repeat);
                        image.Frames.RootFrame.Metadata.GetGifMetadata().FrameDelay = delay;
                        for (int i = 1; i < pixels.Count; i++)
                        {
                            var frame = image.Frames.AddFrame(pixels[i]);
                            frame.Metadata.GetGifMetadata().FrameDelay = delay;
                            float p = i / (float)pixels.Count;
                            _mainThread.Enqueue(() => { if (OnFileSaveProgress != null) OnFileSaveProgress(id, p); });
                        }
                        image.SaveAsGif(path, new GifEncoder());
                    }
                    _mainThread.Enqueue(() =>
                    {
                        _pendingSaves--;
                        if (OnFileSaveProgress != null) OnFileSaveProgress(id, 1f);
                        if (OnFileSaved != null) OnFileSaved(id, path);
                    });
                }
                catch (Exception e)
                {
                    _mainThread.Enqueue(() => { _pendingSaves--; Debug.LogError("[SA.GIF] Save failed: " + e.Message); });
                }
            });
        }

        // Called every frame by the driver; returns false once there is nothing left to do.
        internal bool Update()
        {
            Action a;
            while (_mainThread.TryDequeue(out a)) a();
            if (State == RecorderState.Recording)
            {
                _timeToCapture -= Time.deltaTime;
                if (_timeToCapture <= 0f)
                {
                    _timeToCapture += 1f / _fps;
                    if (_timeToCapture < 0f) _timeToCapture = 0f;
                    Capture();
                }
            }
            return State == RecorderState.Recording || _pendingSaves > 0 || !_mainThread.IsEmpty;
        }

        private void Capture()
        {
            Camera cam = _camera != null ? _camera : Camera.main;
            if (cam == null) return;
            int h = _autoAspect ? Mathf.Max(1, Mathf.RoundToInt(_width / cam.aspect)) : _height;
            RenderTexture rt;
            if (_frames.Count >= _maxFrames) { rt = _frames[0]; _frames.RemoveAt(0); }
            else rt = new RenderTexture(_width, h, 24);
            var prev = cam.targetTexture;
            cam.targetTexture = rt;
            cam.Render();
            cam.targetTexture = prev;
            _frames.Add(rt);
        }
    }

    // Runs the recorders that are capturing or saving once per frame on the main thread.
    internal class RecorderDriver : MonoBehaviour
    {
        private static RecorderDriver s_Driver;
        private static readonly List<Recorder> s_Active = new List<Recorder>();

        public static void Register(Recorder r)
        {
            if (!s_Active.Contains(r)) s_Active.Add(r);
            if (s_Driver == null)
            {
                var go = new GameObject("SA.GIF.Recorder");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Driver = go.AddComponent<RecorderDriver>();
            }
        }

        void LateUpdate()
        {
            foreach (var r in s_Active.ToArray())
                if (!r.Update()) s_Active.Remove(r);
        }
    }
}
