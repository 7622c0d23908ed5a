// Stand-in for the camera library (AForge.Video.DirectShow): one "camera" that shows the newest
// image file in a folder (BIOMARKER_CAMARA_DIR, or ./camara), or black when there is none.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }
        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        internal FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }
        public string MonikerString { get; }
    }

    /// <summary>The folder camera for VideoInputDevice; nothing for any other category.</summary>
    public class FilterInfoCollection : IEnumerable
    {
        private readonly List<FilterInfo> items = new List<FilterInfo>();

        public FilterInfoCollection(Guid category)
        {
            if (category == FilterCategory.VideoInputDevice)
            {
                items.Add(new FilterInfo(VideoCaptureDevice.FolderCameraName, VideoCaptureDevice.FolderCameraMoniker));
            }
        }

        public int Count => items.Count;
        public FilterInfo this[int index] => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>
    /// While running, raises NewFrame about ten times a second on its own thread with a new
    /// 640x480 frame: the newest png/jpg/bmp in the folder, scaled to fit on black. Each handler
    /// gets its own Bitmap, disposed when the handler returns (a receiver that keeps it must clone).
    /// </summary>
    public class VideoCaptureDevice
    {
        internal const string FolderCameraName = "Cámara (carpeta)";
        internal const string FolderCameraMoniker = @"@device:folder:\\biomarker\camara";
        private const int FrameWidth = 640;
        private const int FrameHeight = 480;
        private const int FrameIntervalMs = 100;

        private readonly object sync = new object();
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread thread;

        public VideoCaptureDevice(string deviceMoniker)
        {
            if (deviceMoniker != FolderCameraMoniker)
            {
                throw new ArgumentException("Unknown video device: " + deviceMoniker, nameof(deviceMoniker));
            }
        }

        public event AForge.Video.NewFrameEventHandler NewFrame;

        public bool IsRunning
        {
            get
            {
                lock (sync)
                {
                    return thread != null && thread.IsAlive;
                }
            }
        }

        public void Start()
        {
            Thread stopping;
            lock (sync)
            {
                if (thread == null || !thread.IsAlive)
                {
                    stopping = null;
                }
                else if (!stopEvent.WaitOne(0))
                {
                    return; // already running
                }
                else
                {
                    stopping = thread; // asked to stop but not finished yet
                }
            }
            if (stopping != null && stopping != Thread.CurrentThread)
            {
                stopping.Join();
            }
            lock (sync)
            {
                if (thread != null && thread.IsAlive)
                {
                    return;
                }
                stopEvent.Reset();
                thread = new Thread(Run) { IsBackground = true, Name = FolderCameraName };
                thread.Start();
            }
        }

        public void SignalToStop()
        {
            stopEvent.Set();
        }

        public void WaitForStop()
        {
            Thread running;
            lock (sync)
            {
                running = thread;
            }
            if (running != null && running != Thread.CurrentThread)
            {
                running.Join();
            }
        }

        private void Run()
        {
            var clock = new Stopwatch();
            string shownKey = null;
            Bitmap shown = null;
            try
            {
                while (!stopEvent.WaitOne(0))
                {
                    clock.Restart();
                    // The composed frame is kept while the same file (name, time, size) is newest,
                    // so a large photo is not decoded ten times a second.
                    var file = NewestPicture(shownKey);
                    string key = file == null ? "" : file.Item1;
                    if (key != shownKey)
                    {
                        shown?.Dispose();
                        shown = Compose(file?.Item2);
                        file?.Item2?.Dispose();
                        shownKey = key;
                    }

                    var handlers = NewFrame;
                    if (handlers != null)
                    {
                        foreach (AForge.Video.NewFrameEventHandler handler in handlers.GetInvocationList())
                        {
                            var frame = (Bitmap)shown.Clone();
                            try
                            {
                                handler(this, new AForge.Video.NewFrameEventArgs(frame));
                            }
                            finally
                            {
                                frame.Dispose();
                            }
                        }
                    }
                    stopEvent.WaitOne(Math.Max(0, FrameIntervalMs - (int)clock.ElapsedMilliseconds));
                }
            }
            finally
            {
                shown?.Dispose();
            }
        }

        private static string FolderPath()
        {
            string dir = Environment.GetEnvironmentVariable("BIOMARKER_CAMARA_DIR");
            return string.IsNullOrEmpty(dir) ? Path.Combine(Environment.CurrentDirectory, "camara") : dir;
        }

        /// <summary>The picture letterboxed (aspect kept) on black; all black when there is none.</summary>
        private static Bitmap Compose(Bitmap picture)
        {
            var frame = new Bitmap(FrameWidth, FrameHeight, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(frame))
            {
                g.Clear(Color.Black);
                if (picture != null)
                {
                    double scale = Math.Min((double)FrameWidth / picture.Width, (double)FrameHeight / picture.Height);
                    int w = Math.Max(1, (int)Math.Round(picture.Width * scale));
                    int h = Math.Max(1, (int)Math.Round(picture.Height * scale));
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    g.DrawImage(picture, (FrameWidth - w) / 2, (FrameHeight - h) / 2, w, h);
                }
            }
            return frame;
        }

        /// <summary>
        /// The newest decodable image file in the folder, as its key (name, time, size) and the
        /// decoded picture; the picture is null when the key equals shownKey (nothing to decode).
        /// Null when there is no such file.
        /// </summary>
        private static Tuple<string, Bitmap> NewestPicture(string shownKey)
        {
            List<FileInfo> files;
            try
            {
                string dir = FolderPath();
                if (!Directory.Exists(dir))
                {
                    return null;
                }
                files = new DirectoryInfo(dir).GetFiles()
                    .Where(f => f.Extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
                             || f.Extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
                             || f.Extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
                             || f.Extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(f => f.LastWriteTimeUtc)
                    .ToList();
            }
            catch (Exception)
            {
                return null; // folder removed or unreadable meanwhile
            }
            foreach (var file in files)
            {
                string key = file.FullName + "|" + file.LastWriteTimeUtc.Ticks + "|" + file.Length;
                if (key == shownKey)
                {
                    return Tuple.Create(key, (Bitmap)null);
                }
                try
                {
                    // Read the bytes first, so the file is not held open and can be removed.
                    using (var ms = new MemoryStream(File.ReadAllBytes(file.FullName)))
                    using (var decoded = new Bitmap(ms))
                    {
                        return Tuple.Create(key, new Bitmap(decoded));
                    }
                }
                catch (Exception)
                {
                    // Gone, still being written or not an image: try the next newest.
                }
            }
            return null;
        }
    }
}
