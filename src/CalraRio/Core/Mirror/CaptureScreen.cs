/*
 * Captures the primary screen on several worker tasks, scales each capture to fit within
 * 1920x1080, marks the cursor with a small red circle, encodes the result as JPEG and raises
 * OnFrameReachedEvent with the bytes. Start launches one pacing task and ThreadCount workers that
 * share the catching flag and frameIndex. The pacing task wakes the workers in turn, using one
 * event handle per worker. Stop clears catching, wakes every worker so none stays blocked, waits
 * for them to finish, then reports the session length. Stop does nothing until Start has run,
 * because tasks stays null until then.
 */
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using CalraRio.Core.Capture.Model;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using GarroTra.Core.Remote;
using GarroTra;
using CalraRio.Core.Remote;
using CalraRio.Core.Capture.Sockets;

namespace CalraRio.Core.Mirror
{
    public class CaptureScreen
    {
        public int FrameRate { get; set; }

        public int ThreadCount { get; set; }

        private Log _log = new Log("CaptureScreen", false);

        public int CompressQuality { get; set; } = 100;

        public MirrorQuality MirrorQuality { get; set; } = MirrorQuality.Ultra;
        /// <summary>
        /// Computed as baseWidth times the factor MirrorQualityExtension.Value returns for the
        /// current MirrorQuality, truncated. It is recomputed on every read, so a change to
        /// MirrorQuality affects only later reads.
        /// </summary>
        public int Width => (int)(baseWidth * MirrorQualityExtension.Value(MirrorQuality));
        public int Height => (int)(baseHeight * MirrorQualityExtension.Value(MirrorQuality));
        /// <summary>
        /// Sent as the session start in Stop's duration record; it is set at construction, so a
        /// restarted instance keeps the first value unless a caller assigns a new one.
        /// </summary>
        public DateTime CaptureScreenStartTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Millisecond timestamp taken in Start; each frame's presentation time is measured from
        /// it.
        /// </summary>
        private long firstFrameTime;
        /// <summary>
        /// Restarted by every Start call, even a redundant one, and stopped in Stop, where its
        /// elapsed seconds become the MirrorTime analytics value.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Fits the screen into MAX_WIDTH x MAX_HEIGHT while keeping its aspect ratio. The
        /// cross-multiplied test is true when the screen is wider than 16:9, so width is capped: a
        /// 2560x1080 screen gives 1920 x (1920*1080/2560) = 1920x810. Otherwise height is capped: a
        /// 1280x1024 screen keeps height 1024 and width 1024*1280/1024 = 1280. Integer division
        /// truncates, and a screen smaller than the limits keeps its size.
        /// </summary>
        public CaptureScreen()
        {
            if (ConstantValues.ScreenWidth * MAX_HEIGHT > MAX_WIDTH * ConstantValues.ScreenHeight)
            {
                baseWidth = Math.Min(ConstantValues.ScreenWidth, MAX_WIDTH);
                baseHeight = (baseWidth * ConstantValues.ScreenHeight / ConstantValues.ScreenWidth);
            }
            else
            {
                baseHeight = Math.Min(ConstantValues.ScreenHeight, MAX_HEIGHT);
                baseWidth = (baseHeight * ConstantValues.ScreenWidth / ConstantValues.ScreenHeight);
            }
        }

        /// <summary>
        /// Volatile because Start and Stop write it on the caller's thread while the pacing task
        /// and every worker poll it.
        /// </summary>
        private volatile bool catching;

        /// <summary>
        /// Shared by all workers; each raised frame takes the current value and then increments it,
        /// so indices follow the order in which frames finish encoding, not the order in which
        /// captures began.
        /// </summary>
        private volatile int frameIndex;

        public delegate void OnFrameReached(MirrorFrameData mirrorFrameData);

        public event OnFrameReached OnFrameReachedEvent;

        private Task[] tasks;

        /// <summary>
        /// Set at the end of Start and cleared by Stop; Stop sends the duration record only while
        /// it is true.
        /// </summary>
        public bool IsPrepareCaptureScreen = false;
        public bool Catching => catching;

        /// <summary>
        /// Defaults only; the constructor always replaces both values.
        /// </summary>
        private int baseWidth = 1920, baseHeight = 1080;

        private const int MAX_WIDTH = 1920;
        private const int MAX_HEIGHT = 1080;

        /// <summary>
        /// One manual-reset handle per worker, indexed the same way as tasks.
        /// </summary>
        private EventWaitHandle[] callCaptureHandles;
        public void Start()
        {
            stopwatch.Restart();
            if (catching)
            {
                return;
            }

            catching = true;

            // Non-positive settings fall back to 20 fps and to the processor count capped at 4
            // workers.
            if (FrameRate <= 0)
            {
                FrameRate = 20;
            }
            if (ThreadCount <= 0)
            {
                ThreadCount = Math.Min(Environment.ProcessorCount, 4);
            }
            frameIndex = 0;
            callCaptureHandles = new EventWaitHandle[ThreadCount];
            for (int i = 0; i < callCaptureHandles.Length; i++)
            {
                callCaptureHandles[i] = new EventWaitHandle(false, EventResetMode.ManualReset);
            }
            // Interval between wakeups in whole milliseconds; at 20 fps it is 50 ms.
            var time = (int)(1000.0 / FrameRate);

            // Wakes the workers round-robin, one per interval, so the combined output approaches
            // FrameRate while each worker runs at FrameRate / ThreadCount: with 4 workers at 20
            // fps, each worker is woken every 200 ms. The while check runs only between sweeps, so
            // after catching turns false the task finishes its current sweep before it exits.
            Task pacingTask = new Task(() =>
            {
                while (catching)
                {
                    for (int i = 0; i < callCaptureHandles.Length; i++)
                    {
                        Thread.Sleep(time);
                        callCaptureHandles[i].Set();
                    }
                }
            });
            pacingTask.Start();

            tasks = new Task[ThreadCount];
            firstFrameTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            for (int ii = 0; ii < tasks.Length; ++ii)
            {
                // Copy of the loop variable so that each lambda keeps its own handle index.
                int index = ii;
                tasks[ii] = new Task(() =>
                {
                    var handle = callCaptureHandles[index];
                    // Each worker allocates its own bitmaps and Graphics objects, so no drawing
                    // surface is shared between threads. Width and Height are read once here, so a
                    // later MirrorQuality change applies only from the next Start.
                    Bitmap bitmap = new Bitmap(ConstantValues.ScreenWidth, ConstantValues.ScreenHeight);
                    Bitmap scaledBitmap = new Bitmap(Width, Height);
                    Graphics graphics = Graphics.FromImage(bitmap);
                    Graphics scaledGraphics = Graphics.FromImage(scaledBitmap);


                    ImageCodecInfo jpegEncoder = null;

                    foreach (var item in ImageCodecInfo.GetImageEncoders())
                    {
                        if (item.FormatID == ImageFormat.Jpeg.Guid)
                        {
                            jpegEncoder = item;
                            break;
                        }
                    }

                    // CompressQuality is read once per worker, so changing it while capturing has
                    // no effect until the next Start.
                    var encoderParameters = new EncoderParameters(1);
                    encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, CompressQuality);

                    var pen = new Pen(Color.Red, 5);
                    while (catching)
                    {
                        _log.I("start a new loop");
                        try
                        {
                            // Blocks until the pacing task or Stop signals. The handle is
                            // manual-reset, so the Reset right after re-arms it for the next
                            // signal.
                            handle.WaitOne();
                            handle.Reset();
                            _log.I("start");
                            // Cursor position as a fraction of the primary screen bounds, taken
                            // before the copy so it can be mapped onto the scaled image.
                            var x = (1.0 * Control.MousePosition.X / Screen.PrimaryScreen.Bounds.Width);
                            var y = (1.0 * Control.MousePosition.Y / Screen.PrimaryScreen.Bounds.Height);
                            graphics.CopyFromScreen(new Point(0, 0), new Point(0, 0), new Size(ConstantValues.ScreenWidth, ConstantValues.ScreenHeight), CopyPixelOperation.SourceCopy);

                            using (var ms = new MemoryStream())
                            {
                                // Stretches the full capture into the scaled bitmap, then draws a
                                // 5x5 red circle with its top-left corner at the cursor's mapped
                                // position. For example, a cursor at (960,540) on a 1920x1080
                                // screen maps to (480,270) on a 960x540 frame.
                                scaledGraphics.DrawImage(bitmap, new Rectangle(0, 0, scaledBitmap.Width, scaledBitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel);
                                scaledGraphics.DrawEllipse(pen, new Rectangle((int)(x * scaledBitmap.Width), (int)(y * scaledBitmap.Height), 5, 5));
                                scaledBitmap.Save(ms, jpegEncoder, encoderParameters);
                                var currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                                // Milliseconds since Start set firstFrameTime, taken from the wall
                                // clock rather than the stopwatch.
                                var presentationTime = currentTime - firstFrameTime;
                                var frame = ms.ToArray();
                                // When the temp mirror folder exists, every frame is also written
                                // there under a millisecond timestamp; write errors are swallowed
                                // so the stream keeps going.
                                if (Directory.Exists(ConstantValues.AppDataTempMirror))
                                {
                                    var imageFile = Path.Combine(ConstantValues.AppDataTempMirror, DateTime.Now.ToString("MM-dd-HH-mm-ss-fff") + ".jpg");
                                    try
                                    {
                                        File.WriteAllBytes(imageFile, frame);
                                    }
                                    catch { }
                                }

                                // Every frame is labelled a key frame. With no subscribers the
                                // arguments are never evaluated, so frameIndex does not advance.
                                OnFrameReachedEvent?.Invoke(new MirrorFrameData(frame, MirrorDataType.KeyFrame, frameIndex++, presentationTime));
                                _log.I(string.Format("finish..{0}", frameIndex));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in any pass is logged, and the loop then waits for the
                            // next signal.
                            _log.E(ex.Message);
                        }
                    }

                    // Reached only after catching is false; Stop's Task.WaitAll waits for this
                    // cleanup to finish.
                    graphics.Dispose();
                    bitmap.Dispose();
                    scaledGraphics.Dispose();
                    scaledBitmap.Dispose();
                });
                tasks[ii].Start();
            }
            IsPrepareCaptureScreen = true;
            AnalyticsHelper.TrackSimpleEvent("PCToTV", "StartCaptureScreen");
        }

        /// <summary>
        /// Clears catching before taking the lock so the pacing and worker loops begin winding
        /// down. The lock serializes concurrent calls, and a null tasks means either Start never
        /// ran or an earlier Stop already finished.
        /// </summary>
        public void Stop()
        {
            catching = false;
            lock (this)
            {
                if (tasks == null)
                {
                    return;
                }
                AnalyticsHelper.TrackSimpleEvent("PCToTV", "StopCaptureScreen");
                // Signals every handle so a worker blocked in WaitOne wakes, runs one more pass
                // and exits; without this, WaitAll could block forever. The pacing task is not
                // awaited.
                for (int i = 0; i < callCaptureHandles.Length; i++)
                {
                    callCaptureHandles[i].Set();
                }
                Task.WaitAll(tasks);
                stopwatch.Stop();
                AnalyticsHelper.TrackEvent("PCToTV", "MirrorTime", stopwatch.Elapsed.TotalSeconds.ToString(), "0");
                tasks = null;
                if (IsPrepareCaptureScreen)
                {
                    // Target details are read through null-conditionals, so a missing targetInfo
                    // or ClientInfo passes nulls in those positions.
                    UserDataCollection.Instance.SendUserData(UserDataType.MirrorDuration, "CaptureScreen", CaptureScreenStartTime, MirrorManager.Instance.Service.targetInfo?.ClientInfo?.type, MirrorManager.Instance.Service.targetInfo?.IsAddManually, MirrorManager.Instance.Service.targetInfo?.ClientInfo?.id, MirrorManager.Instance.Service.targetInfo?.IsStopByClick, MirrorManager.Instance.Service.targetInfo?.Host, MirrorManager.Instance.Service.targetInfo?.ClientInfo?.version);
                }
                IsPrepareCaptureScreen = false;
            }
        }

        /// <summary>
        /// Describes the stream at the current scaled Width and Height; the remaining arguments are
        /// fixed.
        /// </summary>
        public MirrorBeginRequestProcessor GetMirrorBeginRequestProcessor()
        {
            return new MirrorBeginRequestProcessor(Width, Height, 1f, false, null, 0, 0);
        }


        /// <summary>
        /// Captures the primary screen once at native size and encodes it as JPEG with the given
        /// quality. The bytes are written to a fixed folder only if that folder exists and are
        /// otherwise discarded.
        /// </summary>
        public void Test(int quality = 100)
        {
            var defaultMonitorScreen = Screen.PrimaryScreen;
            var width = defaultMonitorScreen.Bounds.Size.Width;
            var height = defaultMonitorScreen.Bounds.Size.Height;
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var graphics = Graphics.FromImage(bitmap);
            ImageCodecInfo jpegEncoder = null;
            foreach (var imageCodecInfo in ImageCodecInfo.GetImageEncoders())
            {
                if (imageCodecInfo.FormatID == ImageFormat.Jpeg.Guid)
                {
                    jpegEncoder = imageCodecInfo;
                    break;
                }
            }
            var encoderParameters = new EncoderParameters
            {
                Param = new[] { new EncoderParameter(Encoder.Quality, quality), new EncoderParameter(Encoder.Compression, 6L) }
            };
            graphics.Clear(Color.Transparent);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            graphics.CopyFromScreen(new Point(0, 0), new Point(0, 0), new Size(width, height), CopyPixelOperation.SourceCopy);
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, jpegEncoder, encoderParameters);
                var bytes = ms.ToArray();
                var folder = @"E:\Download";
                if (Directory.Exists(folder))
                {
                    File.WriteAllBytes(Path.Combine(folder, DateTime.Now.ToString("MM-dd-HH-mm-ss-fff") + ".jpg"), bytes);
                }
            }
            graphics.Dispose();
            bitmap.Dispose();
        }
    }

}
