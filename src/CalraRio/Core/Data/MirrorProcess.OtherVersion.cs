/*
 * Feeds raw frame bytes to an external ffmpeg process and shows its output in an ffplay window.
 * Launch starts the player and then ffmpeg, copying ffmpeg's standard output asynchronously into
 * the player's standard input; Write pushes bytes into ffmpeg's standard input. The state is
 * static, so there is one pipeline per process, and Launch must run before Write.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace CalraRio.Core.Data
{
    public static class MirrorProcess
    {
        #region FFMPEG
        static bool _isRunning = false;
        static Stream _playerStream;
        static Stream _sourceStream;

        public static void Launch()
        {
            // Later calls return at once; the flag is never cleared, so the pipeline starts at
            // most once.
            if (_isRunning) return;
            _isRunning = true;
            // The player starts first because its input stream is the target of the output copy
            // below.
            StartPlayer();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            startInfo.FileName = @"E:\GitHub\ffmpeg\bin\ffmpeg.exe";
            // Reads input from stdin and writes H.264 in an ASF container to stdout at 20 fps,
            // with no audio, tuned for low latency.
            startInfo.Arguments = @"-i - -vcodec h264 -pix_fmt rgba -f asf -r 20  -an  -preset ultrafast -tune zerolatency -y -";

            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            Process pro = new Process();
            pro.EnableRaisingEvents = true;
            pro.OutputDataReceived += Pro_OutputDataReceived;
            pro.ErrorDataReceived += Pro_ErrorDataReceived;

            pro.StartInfo = startInfo;
            pro.Start();
            pro.BeginErrorReadLine();
            // Stdout is read here as raw bytes, so line-based reading is not started for ffmpeg
            // and its output handler never fires.
            pro.StandardOutput.BaseStream.CopyToAsync(_playerStream);
            _sourceStream = pro.StandardInput.BaseStream;
        }

        public static void Write(byte[] data)
        {
            writeLog(" This frame is:" + data[4].ToString() + "        length:" + data.Length.ToString());
            _sourceStream.Write(data.ToArray(), 0, data.Length);
        }

        private static void Pro_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            writeLog("FFMPEG:" + e.Data);
        }

        private static void Pro_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        private static void StartPlayer()
        {
            ProcessStartInfo start = new ProcessStartInfo();
            start.CreateNoWindow = true;
            start.FileName = @"E:\GitHub\ffmpeg\bin\ffplay.exe";
            start.Arguments = " -i - -x 540 -y 960";

            start.RedirectStandardInput = true;
            start.RedirectStandardError = true;
            start.RedirectStandardOutput = true;

            start.UseShellExecute = false;
            Process player = new Process();
            player.StartInfo = start;
            player.ErrorDataReceived += Pro_ErrorDataReceived1;
            player.OutputDataReceived += Pro_OutputDataReceived1;
            player.Start();
            _playerStream = player.StandardInput.BaseStream;
            // Both of the player's redirected streams are drained asynchronously into empty
            // handlers so the pipes cannot fill up and block the player.
            player.BeginErrorReadLine();
            player.BeginOutputReadLine();
        }

        private static void Pro_OutputDataReceived1(object sender, DataReceivedEventArgs e)
        {
        }

        private static void Pro_ErrorDataReceived1(object sender, DataReceivedEventArgs e)
        {
        }
        #endregion

        #region
        static List<byte> cache = new List<byte>();

        #endregion
        private static void writeLog(string str)
        {
            Debug.WriteLine(DateTime.Now.ToString("HH:mm:ss fff") + str);
        }
    }
}
