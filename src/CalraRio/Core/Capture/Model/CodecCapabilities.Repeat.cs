/*
 * Describes what a codec accepts: optional frame-rate, quality, width and height ranges, a set of
 * excluded quality values, and the pixel alignment required for width and height. All of this is
 * fixed by the constructor, and the public properties are read-only outside the class.
 */
using System.Collections.Generic;
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;
using System;

namespace CalraRio.Core.Capture.Model
{
    public class CodecCapabilities
    {
        private HashSet<float> exceptQualitySet;

        private Range<int>? frameRateRange;

        private Range<MirrorQuality>? qualityRange;
        public Range<int>? WidthRange { get; private set; }

        public Range<int>? HeightRange { get; private set; }

        public int WidthAlignment { get; private set; } = 2;

        public int HeightAlignment { get; private set; } = 2;

        /// <summary>
        /// The constructor does not set this, so it is always 24.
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
