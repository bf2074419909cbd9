/*
 * Lookup table from image property item ids to PropertyTag names, read through getTypeName. The
 * names live in a static dictionary shared by every instance. The first constructor call fills it,
 * and later calls find it non-empty and return at once. getTypeName reads that shared map, so a
 * constructor must have run before any name is found.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace GarroTra.Utilities
{
    public class PropertyItemIdMaps : Hashtable
    {
        /// <summary>
        /// Static, so entries persist for the process and are shared by all instances; keys are int
        /// ids and names are returned verbatim.
        /// </summary>
        private static Dictionary<int, string> _idMaps = new Dictionary<int, string>();
        public PropertyItemIdMaps()
        {
            // The early exit stops repeated construction from re-adding keys, which Dictionary.Add
            // would reject with ArgumentException. If a duplicate id were ever placed in this
            // list, Add would throw partway through. That would leave a partial map, which this
            // Count check then treats as complete.
            if (_idMaps.Count > 0)
                return;

            // GPS group covering ids 0x0000 to 0x001A, all 27 present with no gaps, so any id in
            // that range resolves to a GPS name.
            _idMaps.Add(0x0000, @"PropertyTagGpsVer");
            _idMaps.Add(0x0001, @"PropertyTagGpsLatitudeRef");
            _idMaps.Add(0x0002, @"PropertyTagGpsLatitude");
            _idMaps.Add(0x0003, @"PropertyTagGpsLongitudeRef");
            _idMaps.Add(0x0004, @"PropertyTagGpsLongitude");
            _idMaps.Add(0x0005, @"PropertyTagGpsAltitudeRef");
            _idMaps.Add(0x0006, @"PropertyTagGpsAltitude");
            _idMaps.Add(0x0007, @"PropertyTagGpsGpsTime");
            _idMaps.Add(0x0008, @"PropertyTagGpsGpsSatellites");
            _idMaps.Add(0x0009, @"PropertyTagGpsGpsStatus");
            _idMaps.Add(0x000A, @"PropertyTagGpsGpsMeasureMode");
            _idMaps.Add(0x000B, @"PropertyTagGpsGpsDop");
            _idMaps.Add(0x000C, @"PropertyTagGpsSpeedRef");
            _idMaps.Add(0x000D, @"PropertyTagGpsSpeed");
            _idMaps.Add(0x000E, @"PropertyTagGpsTrackRef");
            _idMaps.Add(0x000F, @"PropertyTagGpsTrack");
            _idMaps.Add(0x0010, @"PropertyTagGpsImgDirRef");
            _idMaps.Add(0x0011, @"PropertyTagGpsImgDir");
            _idMaps.Add(0x0012, @"PropertyTagGpsMapDatum");
            _idMaps.Add(0x0013, @"PropertyTagGpsDestLatRef");
            _idMaps.Add(0x0014, @"PropertyTagGpsDestLat");
            _idMaps.Add(0x0015, @"PropertyTagGpsDestLongRef");
            _idMaps.Add(0x0016, @"PropertyTagGpsDestLong");
            _idMaps.Add(0x0017, @"PropertyTagGpsDestBearRef");
            _idMaps.Add(0x0018, @"PropertyTagGpsDestBear");
            _idMaps.Add(0x0019, @"PropertyTagGpsDestDistRef");
            // 0x001A is the last GPS id; nothing from 0x001B to 0x00FD has an entry, so those ids
            // give an empty name.
            _idMaps.Add(0x001A, @"PropertyTagGpsDestDist");

            // -------------------------------------------------- ExifTag ---------------------------------------------------- //
            _idMaps.Add(0x00FE, @"PropertyTagNewSubfileType");

            _idMaps.Add(0x00FF, @"PropertyTagSubfileType");

            // From here the image and Exif tags are added in ascending id order. The dictionary
            // does not depend on that order, but any new id must not repeat an existing key.
            _idMaps.Add(0x0100, @"PropertyTagImageWidth");
            _idMaps.Add(0x0101, @"PropertyTagImageHeight");
            _idMaps.Add(0x0102, @"PropertyTagBitsPerSample");
            // Some ids are written with three hex digits (0x103) and others with four (0x0110);
            // both are plain int literals, so 0x103 and 0x0103 are the same key.
            _idMaps.Add(0x103, @"PropertyTagCompression");
            _idMaps.Add(0x106, @"PropertyTagPhotometricInterp");
            _idMaps.Add(0x107, @"PropertyTagThreshHolding");
            _idMaps.Add(0x108, @"PropertyTagCellWidth");
            _idMaps.Add(0x109, @"PropertyTagCellHeight");
            _idMaps.Add(0x10A, @"PropertyTagFillOrder");

            // Gaps are simply absent: 0x010B and 0x010C lie between FillOrder and DocumentName and
            // have no entry, so getTypeName returns an empty string for them.
            _idMaps.Add(0x010D, @"PropertyTagDocumentName");

            _idMaps.Add(0x010E, @"PropertyTagImageDescription");
            _idMaps.Add(0x010F, @"PropertyTagEquipMake");
            _idMaps.Add(0x0110, @"PropertyTagEquipModel");

            _idMaps.Add(0x0111, @"PropertyTagStripOffsets");

            _idMaps.Add(0x0112, @"PropertyTagOrientation");

            _idMaps.Add(0x115, @"PropertyTagSamplesPerPixel");
            _idMaps.Add(0x116, @"PropertyTagRowsPerStrip");
            _idMaps.Add(0x117, @"PropertyTagStripBytesCount");
            _idMaps.Add(0x118, @"PropertyTagMinSampleValue");
            _idMaps.Add(0x119, @"PropertyTagMaxSampleValue");
            _idMaps.Add(0x011A, @"PropertyTagXResolution");
            _idMaps.Add(0x011B, @"PropertyTagYResolution");
            _idMaps.Add(0x011C, @"PropertyTagPlanarConfig");
            _idMaps.Add(0x011D, @"PropertyTagPageName");
            _idMaps.Add(0x011E, @"PropertyTagXPosition");
            _idMaps.Add(0x011F, @"PropertyTagYPosition");
            _idMaps.Add(0x0120, @"PropertyTagFreeOffset");
            _idMaps.Add(0x0121, @"PropertyTagFreeByteCounts");
            _idMaps.Add(0x0122, @"PropertyTagGrayResponseUnit");
            _idMaps.Add(0x0123, @"PropertyTagGrayResponseCurve");
            _idMaps.Add(0x0124, @"PropertyTagT4Option");
            _idMaps.Add(0x0125, @"PropertyTagT6Option");
            _idMaps.Add(0x0128, @"PropertyTagResolutionUnit");
            _idMaps.Add(0x0129, @"PropertyTagPageNumber");
            _idMaps.Add(0x012D, @"PropertyTagTransferFunction");

            _idMaps.Add(0x0131, @"PropertyTagSoftwareUsed");

            // 0x0133 to 0x013A are absent between DateTime and Artist.
            _idMaps.Add(0x0132, @"PropertyTagDateTime");

            _idMaps.Add(0x013B, @"PropertyTagArtist");
            _idMaps.Add(0x013C, @"PropertyTagHostComputer");
            _idMaps.Add(0x013D, @"PropertyTagPredictor");
            _idMaps.Add(0x013E, @"PropertyTagWhitePoint");
            _idMaps.Add(0x013F, @"PropertyTagPrimaryChromaticities");
            _idMaps.Add(0x0140, @"PropertyTagColorMap");
            _idMaps.Add(0x0141, @"PropertyTagHalftoneHints");
            _idMaps.Add(0x0142, @"PropertyTagTileWidth");
            _idMaps.Add(0x0143, @"PropertyTagTileLength");
            _idMaps.Add(0x0144, @"PropertyTagTileOffset");
            _idMaps.Add(0x0145, @"PropertyTagTileByteCounts");
            _idMaps.Add(0x014C, @"PropertyTagInkSet");
            _idMaps.Add(0x014D, @"PropertyTagInkNames");
            _idMaps.Add(0x014E, @"PropertyTagNumberOfInks");
            _idMaps.Add(0x0150, @"PropertyTagDotRange");
            _idMaps.Add(0x0151, @"PropertyTagTargetPrinter");
            _idMaps.Add(0x0152, @"PropertyTagExtraSamples");
            _idMaps.Add(0x0153, @"PropertyTagSampleFormat");
            _idMaps.Add(0x0154, @"PropertyTagSMinSampleValue");
            _idMaps.Add(0x0155, @"PropertyTagSMaxSampleValue");
            _idMaps.Add(0x0156, @"PropertyTagTransferRange");
            // The JPEG entries run from 0x0200 to 0x0209 with 0x0204 absent.
            _idMaps.Add(0x0200, @"PropertyTagJPEGProc");

            _idMaps.Add(0x0201, @"PropertyTagJPEGInterFormat");


            _idMaps.Add(0x0202, @"PropertyTagJPEGInterLength");
            _idMaps.Add(0x0203, @"PropertyTagJPEGRestartInterval");
            _idMaps.Add(0x0205, @"PropertyTagJPEGLosslessPredictors");
            _idMaps.Add(0x0206, @"PropertyTagJPEGPointTransforms");
            _idMaps.Add(0x0207, @"PropertyTagJPEGQTables");
            _idMaps.Add(0x0208, @"PropertyTagJPEGDCTables");
            _idMaps.Add(0x0209, @"PropertyTagJPEGACTables");

            // The YCbCr and reference black/white entries form the run 0x0211 to 0x0214.
            _idMaps.Add(0x0211, @"PropertyTagYCbCrCoefficients");
            _idMaps.Add(0x0212, @"PropertyTagYCbCrSubsampling");
            _idMaps.Add(0x0213, @"PropertyTagYCbCrPositioning");
            _idMaps.Add(0x0214, @"PropertyTagREFBlackWhite");

            _idMaps.Add(0x0301, @"PropertyTagGamma");
            _idMaps.Add(0x0302, @"PropertyTagICCProfileDescriptor");
            _idMaps.Add(0x0303, @"PropertyTagSRGBRenderingIntent");

            _idMaps.Add(0x0320, @"PropertyTagImageTitle");
            // The 0x5001 to 0x5113 block holds print, halftone, thumbnail, palette and frame
            // entries. Its thumbnail names from 0x5020 to 0x503B repeat main image tag names with
            // a Thumbnail prefix: 0x5029 is ThumbnailOrientation, beside Orientation at 0x0112.
            _idMaps.Add(0x5001, @"PropertyTagResolutionXUnit");
            _idMaps.Add(0x5002, @"PropertyTagResolutionYUnit");
            _idMaps.Add(0x5003, @"PropertyTagResolutionXLengthUnit");
            _idMaps.Add(0x5004, @"PropertyTagResolutionYLengthUnit");
            _idMaps.Add(0x5005, @"PropertyTagPrintFlags");
            _idMaps.Add(0x5006, @"PropertyTagPrintFlagsVersion");
            _idMaps.Add(0x5007, @"PropertyTagPrintFlagsCrop");
            _idMaps.Add(0x5008, @"PropertyTagPrintFlagsBleedWidth");
            _idMaps.Add(0x5009, @"PropertyTagPrintFlagsBleedWidthScale");
            _idMaps.Add(0x500A, @"PropertyTagHalftoneLPI");
            _idMaps.Add(0x500B, @"PropertyTagHalftoneLPIUnit");
            _idMaps.Add(0x500C, @"PropertyTagHalftoneDegree");
            _idMaps.Add(0x500D, @"PropertyTagHalftoneShape");
            _idMaps.Add(0x500E, @"PropertyTagHalftoneMisc");
            _idMaps.Add(0x500F, @"PropertyTagHalftoneScreen");
            _idMaps.Add(0x5010, @"PropertyTagJPEGQuality");
            _idMaps.Add(0x5011, @"PropertyTagGridSize");
            _idMaps.Add(0x5012, @"PropertyTagThumbnailFormat");
            _idMaps.Add(0x5013, @"PropertyTagThumbnailWidth");
            _idMaps.Add(0x5014, @"PropertyTagThumbnailHeight");
            _idMaps.Add(0x5015, @"PropertyTagThumbnailColorDepth");
            _idMaps.Add(0x5016, @"PropertyTagThumbnailPlanes");
            _idMaps.Add(0x5017, @"PropertyTagThumbnailRawBytes");
            _idMaps.Add(0x5018, @"PropertyTagThumbnailSize");
            _idMaps.Add(0x5019, @"PropertyTagThumbnailCompressedSize");
            _idMaps.Add(0x501A, @"PropertyTagColorTransferFunction");
            // 0x501B ends the first thumbnail run and the next id is 0x5020, so 0x501C to 0x501F
            // give empty names.
            _idMaps.Add(0x501B, @"PropertyTagThumbnailData");
            _idMaps.Add(0x5020, @"PropertyTagThumbnailImageWidth");
            _idMaps.Add(0x5021, @"PropertyTagThumbnailImageHeight");
            _idMaps.Add(0x5022, @"PropertyTagThumbnailBitsPerSample");
            _idMaps.Add(0x5023, @"PropertyTagThumbnailCompression");
            _idMaps.Add(0x5024, @"PropertyTagThumbnailPhotometricInterp");
            _idMaps.Add(0x5025, @"PropertyTagThumbnailImageDescription");
            _idMaps.Add(0x5026, @"PropertyTagThumbnailEquipMake");
            _idMaps.Add(0x5027, @"PropertyTagThumbnailEquipModel");
            _idMaps.Add(0x5028, @"PropertyTagThumbnailStripOffsets");
            _idMaps.Add(0x5029, @"PropertyTagThumbnailOrientation");
            _idMaps.Add(0x502A, @"PropertyTagThumbnailSamplesPerPixel");
            _idMaps.Add(0x502B, @"PropertyTagThumbnailRowsPerStrip");
            _idMaps.Add(0x502C, @"PropertyTagThumbnailStripBytesCount");
            _idMaps.Add(0x502D, @"PropertyTagThumbnailResolutionX");
            _idMaps.Add(0x502E, @"PropertyTagThumbnailResolutionY");
            _idMaps.Add(0x502F, @"PropertyTagThumbnailPlanarConfig");
            _idMaps.Add(0x5030, @"PropertyTagThumbnailResolutionUnit");
            _idMaps.Add(0x5031, @"PropertyTagThumbnailTransferFunction");
            _idMaps.Add(0x5032, @"PropertyTagThumbnailSoftwareUsed");
            _idMaps.Add(0x5033, @"PropertyTagThumbnailDateTime");
            _idMaps.Add(0x5034, @"PropertyTagThumbnailArtist");
            _idMaps.Add(0x5035, @"PropertyTagThumbnailWhitePoint");
            _idMaps.Add(0x5036, @"PropertyTagThumbnailPrimaryChromaticities");
            _idMaps.Add(0x5037, @"PropertyTagThumbnailYCbCrCoefficients");
            _idMaps.Add(0x5038, @"PropertyTagThumbnailYCbCrSubsampling");
            _idMaps.Add(0x5039, @"PropertyTagThumbnailYCbCrPositioning");
            _idMaps.Add(0x503A, @"PropertyTagThumbnailRefBlackWhite");
            _idMaps.Add(0x503B, @"PropertyTagThumbnailCopyRight");
            // The luminance and chrominance tables, then the frame, palette and pixel-unit
            // entries, are separate short runs with gaps between them.
            _idMaps.Add(0x5090, @"PropertyTagLuminanceTable");
            _idMaps.Add(0x5091, @"PropertyTagChrominanceTable");
            _idMaps.Add(0x5100, @"PropertyTagFrameDelay");
            _idMaps.Add(0x5101, @"PropertyTagLoopCount");
            _idMaps.Add(0x5102, @"PropertyTagGlobalPalette");
            _idMaps.Add(0x5103, @"PropertyTagIndexBackground");
            _idMaps.Add(0x5104, @"PropertyTagIndexTransparent");
            _idMaps.Add(0x5110, @"PropertyTagPixelUnit");
            _idMaps.Add(0x5111, @"PropertyTagPixelPerUnitX");
            _idMaps.Add(0x5112, @"PropertyTagPixelPerUnitY");
            _idMaps.Add(0x5113, @"PropertyTagPaletteHistogram");
            // From 0x8298 onward the ids are larger and sparse, ending at 0xA302, the highest key
            // in the map.
            _idMaps.Add(0x8298, @"PropertyTagCopyright");
            _idMaps.Add(0x829A, @"PropertyTagExifExposureTime");
            _idMaps.Add(0x829D, @"PropertyTagExifFNumber");
            // Entries such as PropertyTagExifIFD and PropertyTagGpsIFD are stored like any other
            // tag, as one id and one name.
            _idMaps.Add(0x8769, @"PropertyTagExifIFD");
            _idMaps.Add(0x8773, @"PropertyTagICCProfile");
            _idMaps.Add(0x8822, @"PropertyTagExifExposureProg");
            _idMaps.Add(0x8824, @"PropertyTagExifSpectralSense");
            _idMaps.Add(0x8825, @"PropertyTagGpsIFD");
            _idMaps.Add(0x8827, @"PropertyTagExifISOSpeed");
            _idMaps.Add(0x8828, @"PropertyTagExifOECF");
            _idMaps.Add(0x9000, @"PropertyTagExifVer");
            _idMaps.Add(0x9003, @"PropertyTagExifDTOrig");
            _idMaps.Add(0x9004, @"PropertyTagExifDTDigitized");
            _idMaps.Add(0x9101, @"PropertyTagExifCompConfig");
            _idMaps.Add(0x9102, @"PropertyTagExifCompBPP");
            _idMaps.Add(0x9201, @"PropertyTagExifShutterSpeed");
            _idMaps.Add(0x9202, @"PropertyTagExifAperture");
            _idMaps.Add(0x9203, @"PropertyTagExifBrightness");
            _idMaps.Add(0x9204, @"PropertyTagExifExposureBias");
            _idMaps.Add(0x9205, @"PropertyTagExifMaxAperture");
            _idMaps.Add(0x9206, @"PropertyTagExifSubjectDist");
            _idMaps.Add(0x9207, @"PropertyTagExifMeteringMode");
            _idMaps.Add(0x9208, @"PropertyTagExifLightSource");
            _idMaps.Add(0x9209, @"PropertyTagExifFlash");
            _idMaps.Add(0x920A, @"PropertyTagExifFocalLength");
            _idMaps.Add(0x927C, @"PropertyTagExifMakerNote");
            _idMaps.Add(0x9286, @"PropertyTagExifUserComment");
            _idMaps.Add(0x9290, @"PropertyTagExifDTSubsec");
            _idMaps.Add(0x9291, @"PropertyTagExifDTOrigSS");
            _idMaps.Add(0x9292, @"PropertyTagExifDTDigSS");
            _idMaps.Add(0xA000, @"PropertyTagExifFPXVer");
            _idMaps.Add(0xA001, @"PropertyTagExifColorSpace");
            _idMaps.Add(0xA002, @"PropertyTagExifPixXDim");
            _idMaps.Add(0xA003, @"PropertyTagExifPixYDim");
            _idMaps.Add(0xA004, @"PropertyTagExifRelatedWav");
            _idMaps.Add(0xA005, @"PropertyTagExifInterop");
            _idMaps.Add(0xA20B, @"PropertyTagExifFlashEnergy");
            _idMaps.Add(0xA20C, @"PropertyTagExifSpatialFR");
            _idMaps.Add(0xA20E, @"PropertyTagExifFocalXRes");
            _idMaps.Add(0xA20F, @"PropertyTagExifFocalYRes");
            _idMaps.Add(0xA210, @"PropertyTagExifFocalResUnit");
            _idMaps.Add(0xA214, @"PropertyTagExifSubjectLoc");
            _idMaps.Add(0xA215, @"PropertyTagExifExposureIndex");
            _idMaps.Add(0xA217, @"PropertyTagExifSensingMethod");
            _idMaps.Add(0xA300, @"PropertyTagExifFileSource");
            _idMaps.Add(0xA301, @"PropertyTagExifSceneType");
            _idMaps.Add(0xA302, @"PropertyTagExifCfaPattern");
        }

        /// <summary>
        /// Makes two lookups, ContainsKey and then the indexer, and returns an empty string rather
        /// than null for unknown ids. getTypeName(0x0112) returns "PropertyTagOrientation", while
        /// getTypeName(0x0104) finds no key and returns "".
        /// </summary>
        public string getTypeName(int id)
        {
            if (_idMaps.ContainsKey(id))
                return _idMaps[id];
            return string.Empty;
        }

        public static void init()
        {

        }
    }
}
