/*
 * Captures the desktop on several worker tasks and scales each shot to a size set by the screen's
 * aspect ratio and by MirrorQuality. It draws the cursor, JPEG-encodes the frame and raises
 * OnFrameReachedEvent with a MirrorFrameData. Start launches a regulator task that signals the
 * workers' wait handles in turn at the frame interval, so the workers take frames in rotation.
 * Stop clears the shared catching flag, wakes every worker and waits for them to finish.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Capture.Sockets;
using GarroTra;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Point = System.Drawing.Point;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using MirrorQuality = CalraRio.Core.Capture.Core.MirrorQuality;
using GarroTra.Utilities;
using System.Diagnostics;

namespace CalraRio.Core.Mirror
{
    public class CaptureScreen
    {
        public delegate void OnFrameReached(MirrorFrameData mirrorFrameData);

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureScreen"/> class.
        /// </summary>
        public CaptureScreen()
        {
            // Fits the screen's aspect ratio into 1920x1080 without upscaling; the
            // cross-multiplied test asks whether the screen is wider than 16:9. For 2560x1080 the
            // width is capped at 1920 and the height becomes 1920*1080/2560 = 810. For 1280x1024
            // the height stays 1024 and the width becomes 1024*1280/1024 = 1280.
            if (ConstantValues.ScreenWidth * MAX_HEIGHT > MAX_WIDTH * ConstantValues.ScreenHeight)
            {
                baseWidth = Math.Min(ConstantValues.ScreenWidth, MAX_WIDTH);
                baseHeight = baseWidth * ConstantValues.ScreenHeight / ConstantValues.ScreenWidth;
            }
            else
            {
                baseHeight = Math.Min(ConstantValues.ScreenHeight, MAX_HEIGHT);
                baseWidth = baseHeight * ConstantValues.ScreenWidth / ConstantValues.ScreenHeight;
            }
        }

        /// <summary>
        /// Jpg compress quality (0 - 100)
        /// </summary>
        public int CompressQuality { get; set; } = 100;

        /// <summary>
        /// Start replaces values of 0 or below with 20.
        /// </summary>
        public int FrameRate { get; set; }

        /// <summary>
        /// Start replaces values of 0 or below with the processor count, capped at 4.
        /// </summary>
        public int ThreadCount { get; set; }

        public MirrorQuality MirrorQuality { get; set; } = MirrorQuality.Ultra;

        private int baseWidth = MAX_WIDTH;

        private int baseHeight = MAX_HEIGHT;

        public int Width
        {
            // The scaled size is truncated to an int: a 1920x1080 base gives 960x540 at Normal
            // (0.5) and 1440x810 at High (0.75).
            get { return (int)(baseWidth * MirrorQuality.Value()); }
        }

        public int Height
        {
            get { return (int)(baseHeight * MirrorQuality.Value()); }
        }

        private Log _log = new Log("CaptureScreen", false);

        public event OnFrameReached OnFrameReachedEvent;

        private const int MAX_WIDTH = 1920;

        private const int MAX_HEIGHT = 1080;

        private long firstFrameTime = 0;

        /// <summary>
        /// One manual-reset event per worker; the regulator sets it to release that worker for one
        /// frame.
        /// </summary>
        private EventWaitHandle[] callCaptureHandles;

        /// <summary>
        ///  If false,stop screen capturing.
        /// </summary>
        private volatile bool catching;

        private volatile int frameIndex;

        public bool Catching
        {
            get { return catching; }
        }

        /// <summary>
        /// Begins screen capturing.
        /// </summary>
        public void Start()
        {
            // Restarted even when capture is already running; Stop reports its elapsed seconds as
            // the mirror duration.
            stopwatch.Restart();
            if (catching)
                return;
            catching = true;
            if (FrameRate <= 0)
                FrameRate = 20;
            if (ThreadCount <= 0)
                ThreadCount = Math.Min(Environment.ProcessorCount, 4);
            frameIndex = 0;
            callCaptureHandles = new EventWaitHandle[ThreadCount];
            for (int i = 0; i < callCaptureHandles.Length; i++)
                callCaptureHandles[i] = new EventWaitHandle(false, EventResetMode.ManualReset);
            // Time between signals: 50 ms at 20 fps, truncated toward zero for rates that do not
            // divide 1000 evenly.
            int sleepTime = (int)(1000.0 / FrameRate);

            // Signals the workers round-robin, one every sleepTime, so the total rate stays near
            // FrameRate. With 4 workers at 50 ms, each worker is released every 200 ms. The task
            // ends once catching turns false.
            Task regulatorTask = new Task(() =>
            {
                while (catching)
                {
                    for (int i = 0; i < callCaptureHandles.Length; i++)
                    {
                        Thread.Sleep(sleepTime);
                        callCaptureHandles[i].Set();
                    }
                }
            });
            regulatorTask.Start();

            tasks = new Task[ThreadCount];
            firstFrameTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            for (int i = 0; i < tasks.Length; i++)
            {
                // All the closures share the for variable, so each task needs its own copy of the
                // index.
                int index = i;
                tasks[i] = new Task(() =>
                {
                    Capture(callCaptureHandles[index]);
                });
                tasks[i].Start();
            }
            AnalyticsHelper.TrackSimpleEvent("PCToTV", "StartCaptureScreen");
        }

        /// <summary>
        /// End screen capturing.
        /// </summary>
        public void Stop()
        {
            // Cleared before the workers are woken, so each worker leaves its loop after finishing
            // the frame that the wake-up releases.
            catching = false;
            lock (this)
            {
                // The lock and the null check make a second Stop, or a Stop without a Start, skip
                // the shutdown and the analytics.
                if (tasks != null)
                {
                    AnalyticsHelper.TrackSimpleEvent("PCToTV", "StopCaptureScreen");
                    for (int i = 0; i < callCaptureHandles.Length; i++)
                        callCaptureHandles[i].Set();
                    // Blocks until every worker has left its loop and disposed of its bitmaps and
                    // graphics.
                    Task.WaitAll(tasks);
                    stopwatch.Stop();
                    AnalyticsHelper.TrackEvent("PCToTV",
                        "MirrorTime",
                        stopwatch.Elapsed.TotalSeconds.ToString(),
                        "0");
                    tasks = null;
                }
            }
        }

        private Task[] tasks;

        /// <summary>
        /// Capture the screen.
        /// </summary>
        private void Capture(EventWaitHandle handle)
        {

            // Each worker owns a full-size capture bitmap and a scaled bitmap. The scaled size is
            // read only here, so a change to MirrorQuality takes effect only after a restart.
            Bitmap image = new Bitmap(ConstantValues.ScreenWidth, ConstantValues.ScreenHeight);
            Bitmap resized = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(image);
            Graphics g2 = Graphics.FromImage(resized);

            ImageCodecInfo myImageCodecInfo = null;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; ++i)
            {
                if (encoders[i].FormatID == ImageFormat.Jpeg.Guid)
                {
                    myImageCodecInfo = encoders[i];
                    break;
                }
            }

            Encoder myEncoder = Encoder.Quality;
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            myEncoderParameters.Param[0] = new EncoderParameter(myEncoder, CompressQuality);

            var penMouse = new Pen(Color.Red, 5f);
            while (catching)
            {
                _log.I("start a new loop");
                try
                {
                    handle.WaitOne();
                    // A manual-reset event stays signalled until it is reset, so resetting it at
                    // once makes the next WaitOne block until the regulator signals again.
                    handle.Reset();
                    _log.I("start");
                    // The cursor position is in screen pixels and is scaled below; for example, x
                    // = 960 on a 1920-wide screen lands at 480 in a 960-wide frame.
                    int mouseX = System.Windows.Forms.Control.MousePosition.X;
                    int mouseY = System.Windows.Forms.Control.MousePosition.Y;
                    g.CopyFromScreen(new Point(0, 0), new Point(0, 0), new Size(ConstantValues.ScreenWidth, ConstantValues.ScreenHeight));
                    // The Graphics on the scaled bitmap is disposed and recreated for every frame.
                    g2.Dispose();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        g2 = Graphics.FromImage(resized);
                        g2.DrawImage(image, new Rectangle(0, 0, resized.Width, resized.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        //draw mouse, at its place in the scaled frame
                        g2.DrawEllipse(penMouse, new Rectangle(mouseX * resized.Width / image.Width, mouseY * resized.Height / image.Height, 5, 5));
                        resized.Save(ms, myImageCodecInfo, myEncoderParameters);
                        // Milliseconds since Start, taken after encoding.
                        long presentationTime = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - firstFrameTime;
                        var data = ms.ToArray();
                        // When that temp folder exists, each JPEG is also saved there under a
                        // timestamped name; write errors are swallowed so they never stop capture.
                        if (Directory.Exists(ConstantValues.AppDataTempMirror)) {
                            var path = Path.Combine(ConstantValues.AppDataTempMirror, DateTime.Now.ToString("MM-dd-HH-mm-ss-fff") + ".jpg");
                            try
                            {
                                File.WriteAllBytes(path, data);
                            }
                            catch { 
                            }
                        }
                        // Copying the delegate first keeps the null check and the call on the same
                        // value. With no subscriber the frame is dropped and the index does not
                        // advance.
                        OnFrameReached onFrameReached = OnFrameReachedEvent;
                        if (onFrameReached == null)
                            continue;
                        // The shared index is post-incremented, so numbering starts at 0 after
                        // each Start.
                        onFrameReached(new MirrorFrameData(data, MirrorDataType.Data, frameIndex++, presentationTime));
                        _log.I($"finish..{frameIndex}");
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one frame is logged, and the worker goes back to waiting for
                    // its next signal.
                    _log.E(ex.Message);
                }
            }

            g.Dispose();
            image.Dispose();
            g2.Dispose();
            resized.Dispose();
        }

        /// <summary>
        /// Prepare to connection with remote device.
        /// </summary>
        /// <returns></returns>
        public MirrorBeginRequestProcessor GetMirrorBeginRequestProcessor()
        {
            // Announces the current scaled Width and Height; these match the workers' frames only
            // if MirrorQuality has not changed since Start.
            return new MirrorBeginRequestProcessor(Width, Height, 1f, false, null, 0, 0);
        }
        private Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Stand-alone check that shares no state with capture: it captures the primary screen once
        /// at full size, JPEG-encodes it at the given quality and saves it to a fixed folder if
        /// that folder exists.
        /// </summary>
        public void Test(int quality = 100)
        {
            Screen screen = Screen.PrimaryScreen;
            int iWidth = screen.Bounds.Size.Width;
            int iHeight = screen.Bounds.Size.Height;
            Bitmap image = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(image);

            ImageCodecInfo myImageCodecInfo = null;
            ImageCodecInfo[] encoders;
            //get encode
            encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; ++i)
            {
                if (encoders[i].FormatID == ImageFormat.Jpeg.Guid)
                {
                    myImageCodecInfo = encoders[i];
                    break;
                }
            }

            var quality_param = (long)quality;

            //设置质量  
            EncoderParameters myEncoderParameters = new EncoderParameters
            {
                Param = new EncoderParameter[]{
                    new EncoderParameter (Encoder.Quality, quality_param),
                    new EncoderParameter (Encoder.Compression, 6L),
                }
            };
            g.Clear(Color.Transparent);
            g.SmoothingMode = SmoothingMode.HighQuality; //消除锯齿，使图像平滑
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.InterpolationMode = InterpolationMode.High;//这里是高质量插值
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.CopyFromScreen(new Point(0, 0), new Point(0, 0), new Size(iWidth, iHeight), CopyPixelOperation.SourceCopy);
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, myImageCodecInfo, myEncoderParameters);
                var data = ms.ToArray();
                var path = "E:\\Download";
                if (Directory.Exists(path))
                {
                    File.WriteAllBytes(Path.Combine(path, DateTime.Now.ToString("MM-dd-HH-mm-ss-fff") + ".jpg"), data);
                }
            }
            g.Dispose();
            image.Dispose();
        }
    }
}
