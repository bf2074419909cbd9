/*
 * Holds the limits a codec accepts for captured video: nullable width, height, frame-rate and
 * quality ranges, a set of excluded quality values, and width and height alignments. The
 * constructor sets every value except DefaultFrameRate, and the public properties have private
 * setters, so code outside the class can only read them.
 */
using CalraRio.Core.Capture.Core;
using System.Collections.Generic;

namespace CalraRio.Core.Capture.Model
{
    public class CodecCapabilities
    {
        private Range<int>? frameRateRange;
        private Range<MirrorQuality>? qualityRange;
        private HashSet<float> exceptQualitySet;

        public Range<int>? WidthRange { get; private set; }

        public Range<int>? HeightRange { get; private set; }

        /// <summary>
        /// The value 2 never survives, because the only constructor overwrites both alignments with
        /// its arguments.
        /// </summary>
        public int WidthAlignment { get; private set; } = 2;

        public int HeightAlignment { get; private set; } = 2;

        /// <summary>
        /// The constructor does not set this, so it stays 24 unless changed inside the class.
        /// </summary>
        public int DefaultFrameRate { get; private set; } = 24;

        public CodecCapabilities(Range<int>? frameRateRange, Range<MirrorQuality>? qualityRange, HashSet<float> exceptQualitySet, Range<int>? widthRange, Range<int>? heightRange, int widthAlignment, int heightAlignment)
        {
            this.frameRateRange = frameRateRange;
            this.qualityRange = qualityRange;
            this.exceptQualitySet = exceptQualitySet;
            WidthRange = widthRange;
            HeightRange = heightRange;
            WidthAlignment = widthAlignment;
            HeightAlignment = heightAlignment;
        }
    }
}
