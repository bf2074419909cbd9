/*
 * Records whatever is playing on an output device by running NAudio's WASAPI capture with the
 * loopback stream flag, so a render endpoint is read as if it were an input. The parameterless
 * constructor picks the default multimedia render endpoint. WaveFormat is passed through to the
 * base unchanged, so callers can still set a capture format before recording, as AudioService does
 * for Android TV targets.
 */
using NAudio.CoreAudioApi;
using NAudio.Utils;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Linq;

namespace CalraRio.Core.Capture.AudioCapture
{
    /// <summary>
    /// Implements a loopback capture device. Data sent to the 
    /// specified render device will be "captured" by WASAPI's loopback
    /// mode. This can be used to record, stream, analyze, amplify,
    /// etc the audio coming from another program (except ones
    /// that use exclusive mode).
    /// </summary>
    public class CustomCapture : WasapiCapture
    {
        public override WaveFormat WaveFormat { get => base.WaveFormat; set => base.WaveFormat = value; }

        /// <summary>
        /// Initializes a new instance of CustomCapture on the default render device.
        /// </summary>
        public CustomCapture() : this(GetDefaultLoopbackCaptureDevice())
        {
            
        }

        /// <summary>
        /// Initializes a new instance of CustomCapture on the specified audio device.
        /// </summary>
        /// <param name="captureDevice">Audio device to use.</param>
        public CustomCapture(MMDevice captureDevice)
            : base(captureDevice)
        {
        }

        public static MMDevice GetDefaultLoopbackCaptureDevice()
        {
            // Returns the render endpoint for the Multimedia role, the device regular playback
            // goes to. Capture endpoints are not used.
            return new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        }

        /// <inheritdoc />
        protected override AudioClientStreamFlags GetAudioClientStreamFlags()
        {
            // Loopback is what makes the audio client read from the render device handed to the
            // base constructor. Without it, WASAPI would expect a capture device.
            return AudioClientStreamFlags.Loopback;
        }
    }
}
