/*
 * Sends incoming frame bytes through two child processes. Launch first starts a player that reads
 * its standard input, then an encoder whose standard output is copied asynchronously into that
 * player input. Write pushes each byte array into the encoder's standard input, so Launch must run
 * before Write. All state is static.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace CalraRio.Core.Data
{
    public static class MirrorProcess
    {
        /// <summary>
        /// Set by Launch and never cleared here, so every later Launch call returns at once.
        /// </summary>
        private static bool _isRunning = false;
        static List<byte> cache = new List<byte>();
        static System.IO.Stream _playerStream;
        static System.IO.Stream _sourceStream;
        public static void Launch()
        {
            if (_isRunning)
            {
                return;
            }
            _isRunning = true;
            // The player starts first because its input stream must exist before the encoder
            // output is copied into it below.
            StartPlayer();
            var processInfo = new ProcessStartInfo();
            processInfo.CreateNoWindow = true;
            processInfo.FileName = @"E:\GitHub\ffmpeg\bin\ffmpeg.exe";
            // "-i -" reads from standard input and the final "-" writes to standard output, which
            // is what feeds the player.
            processInfo.Arguments = "-i - -vcodec h264 -pix_fmt rgba -f asf -r 20  -an  -preset ultrafast -tune zerolatency -y -";
            processInfo.RedirectStandardInput = true;
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            Process pro = new Process();
            pro.EnableRaisingEvents = true;
            pro.OutputDataReceived += Pro_OutputDataReceived;
            pro.ErrorDataReceived += Pro_ErrorDataReceived;
            pro.StartInfo = processInfo;
            pro.Start();
            // Only standard error is read line by line, because standard output is consumed as raw
            // bytes by the copy below.
            pro.BeginErrorReadLine();
            pro.StandardOutput.BaseStream.CopyToAsync(_playerStream);
            _sourceStream = pro.StandardInput.BaseStream;
        }

        public static void Write(byte[] data)
        {
            // The log reads data[4], so data needs at least five bytes or an
            // IndexOutOfRangeException is thrown before anything is written.
            writeLog(" This frame is:" + data[4].ToString() + "        length:" + data.Length.ToString());
            // _sourceStream is null until Launch has run.
            _sourceStream.Write(data, 0, data.Length);
        }

        private static void Pro_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            writeLog("FFMPEG:" + e.Data);
        }

        private static void Pro_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }
        #region Player
        static private void StartPlayer()
        {
            var processInfo = new ProcessStartInfo();
            processInfo.CreateNoWindow = true;
            processInfo.FileName = @"E:\GitHub\ffmpeg\bin\ffplay.exe";
            processInfo.Arguments = " -i - -x 540 -y 960";
            processInfo.RedirectStandardInput = true;
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardOutput = true;
            processInfo.UseShellExecute = false;
            Process pro = new Process();
            pro.StartInfo = processInfo;
            pro.ErrorDataReceived += Pro_ErrorDataReceived1;
            pro.OutputDataReceived += Pro_OutputDataReceived1;
            pro.Start();
            _playerStream = pro.StandardInput.BaseStream;
            // The player's error and output are read with empty handlers, so those redirected
            // pipes keep being read while nothing is kept.
            pro.BeginErrorReadLine();
            pro.BeginOutputReadLine();
        }

        private static void Pro_OutputDataReceived1(object sender, DataReceivedEventArgs e)
        {
        }

        private static void Pro_ErrorDataReceived1(object sender, DataReceivedEventArgs e)
        {
        }
        #endregion
        static private void writeLog(string str)
        {
            // The time prefix has no separator before the text.
            System.Diagnostics.Debug.WriteLine(DateTime.Now.ToString("HH:mm:ss fff") + str);
        }
    }
}
