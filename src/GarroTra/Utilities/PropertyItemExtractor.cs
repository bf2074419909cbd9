/*
 * Reads metadata properties from an image through System.Drawing and returns them as text,
 * numbers, orientation transforms, GPS coordinates and a date. Each public getter passes a numeric
 * tag id, and sometimes a required type code or byte length, to findPropertyItem, which returns
 * the first matching property or null. A shared set of private decoders then turns the property's
 * raw bytes into a value through BitConverter, choosing the reading by the property's type code. A
 * missing property gives null, an empty string or short.MinValue, depending on the getter. The
 * image is held for the object's lifetime and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Type codes of PropertyItem.Type that the decoders branch on. PrintAll also switches on 10,
    /// which has no named field here.
    /// </summary>
    public static class PropertyItemConstantTypes
    {
        public static short ASCII = 2;
        public static short UnsignedShort = 3;
        public static short UnsignedLong = 4;
        public static short Rational = 5;
        public static short Undefined = 7;
        public static short SignedLong = 9;
    }

    public class PropertyItemExtractor :IDisposable
    {
        /// <summary>
        /// Owned by this object whichever constructor set it, and disposed in Dispose, so a caller
        /// who passes in an Image hands over its lifetime.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Stays empty when the extractor is built from an Image.
        /// </summary>
        private string _imagePath = string.Empty;

        public PropertyItemExtractor(string imagePath)
        {
            // Throws FileNotFoundException before any Bitmap is created when the path does not
            // exist.
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException("PropertyItemExtractor can't find image:" + imagePath);
            }
            this._imagePath = imagePath;
            // The Bitmap is opened from the path and stays open until Dispose.
            this._image = new Bitmap(this._imagePath);
        }

        public PropertyItemExtractor(Image img)
        {
            // Not null-checked: GetLatitude, GetLongitude and GetDataTime return null for a null
            // image, while the other getters and Dispose dereference it.
            this._image = img;
        }

        public void PrintAll()
        {
            PropertyItemIdMaps idMaps = new PropertyItemIdMaps();
            // Walks every property id on the image and decodes its value according to its type
            // code. Type 2, and types without a case such as 7, are not decoded.
            foreach (int id in this._image.PropertyIdList)
            {
                PropertyItem prop = this._image.GetPropertyItem(id);
                string tag = idMaps.getTypeName(prop.Id);
                short type = prop.Type;
                int length = prop.Len;
                byte[] values = prop.Value;
                switch (type)
                {
                    case 2:
                        {
                            break;
                        }
                    case 3:
                        {
                            string v = Convert.ToString(BitConverter.ToInt16(values, 0));
                            break;
                        }
                    case 4:
                        {
                            string v = Convert.ToString(BitConverter.ToInt32(values, 0));
                            break;
                        }
                    case 5:
                        {
                            // Rational (5) and signed rational (10) values go through
                            // getDoubleString, which yields one entry per 4 bytes of Len.
                            var valueStrings = this.getDoubleString(prop);
                            string v = string.Join(",", valueStrings);
                            break;
                        }
                    case 9:
                        {
                            string v = Convert.ToString(BitConverter.ToInt32(values, 0));
                            break;
                        }
                    case 10:
                        {
                            var valueStrings = this.getDoubleString(prop);
                            string v = string.Join(",", valueStrings);
                            break;
                        }
                }
            }
        }

        public int GetImageWidth()
        {
            return this._image.Width;
        }

        public int GetImageHeight()
        {
            return this._image.Height;
        }

        public string GetBitsPerSample()
        {
            // Tag getters like this one return null when the tag is absent or its type is not one
            // that getString decodes.
            return this.getString(this.findPropertyItem(258));
        }

        public string GetCompression()
        {
            return this.getString(this.findPropertyItem(259));
        }

        public string GetMake()
        {
            return this.getString(this.findPropertyItem(271));
        }

        public string GetModel()
        {
            return this.getString(this.findPropertyItem(272));
        }

        public short GetOrientation()
        {
            // Only an unsigned-short property matches. If there is none, getShort returns
            // short.MinValue, which both orientation converters map to no rotation.
            return this.getShort(this.findPropertyItem(274, PropertyItemConstantTypes.UnsignedShort));
        }

        public RotateFlipType GetRotateFlipType()
        {
            return this.convertOrientationToFlipType(this.GetOrientation());
        }

        public int GetRotateAngle()
        {
            return this.convertOrientationToAngle(this.GetOrientation());
        }

        public string GetSoftware()
        {
            return this.getString(this.findPropertyItem(305));
        }

        public string GetArtist()
        {
            return this.getString(this.findPropertyItem(315));
        }

        public string GetCopyright()
        {
            return this.getString(this.findPropertyItem(33432));
        }

        /// <summary>
        /// Reads only the low 16 bits of the numerator (offset 0) and the denominator (offset 4).
        /// If both end in 0, one trailing zero is stripped from each, e.g. 10/600 becomes 1/60. A
        /// denominator of 1 returns just the numerator. Returns null for a missing tag and for
        /// non-rational types.
        /// </summary>
        public string GetExposureTime()
        {
            PropertyItem item = this.findPropertyItem(33434);
            if (item != null && item.Type == PropertyItemConstantTypes.Rational)
            {
                string numerator = BitConverter.ToInt16(item.Value, 0).ToString();
                string denominator = BitConverter.ToInt16(item.Value, 4).ToString();
                if (numerator.EndsWith("0") & denominator.EndsWith("0"))
                {
                    numerator = numerator.Substring(0, numerator.Length - 1);
                    denominator = denominator.Substring(0, denominator.Length - 1);
                }
                if (denominator == "1")
                {
                    return numerator;
                }
                else
                {
                    return numerator + "/" + denominator;
                }
            }
            return null;
        }

        public string GetFNumber()
        {
            // Any exception, including a missing tag reaching getRational with a null item, ends
            // in an empty string.
            try
            {
                // The rational's numerator over its denominator, to one decimal: 14/10 gives "1.4",
                // 4/1 gives "4" and 28/10 gives "2.8".
                PropertyItem item = this.findPropertyItem(33437);
                return Math.Round(this.getRational(item), 1).ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                if (ex.GetType().ToString() != "System.ArgumentNullException")
                {
                }
            }
            return "";
        }

        public string GetExposureProgram()
        {
            PropertyItem item = this.findPropertyItem(34850);
            // Unknown codes are returned as their number text. A missing tag gives an empty string.
            if (item == null)
            {
                return string.Empty;
            }
            // The first two bytes are read as a signed 16-bit code; for example, 3 maps to
            // "Aperature Priority".
            string expprogram = BitConverter.ToInt16(item.Value, 0).ToString();
            if (expprogram == "0")
            {
                return "Not Defined";
            }
            else if (expprogram == "1")
            {
                return "Manual";
            }
            else if (expprogram == "2")
            {
                return "Program";
            }
            else if (expprogram == "3")
            {
                return "Aperature Priority";
            }
            else if (expprogram == "4")
            {
                return "Shutter Priority";
            }
            else if (expprogram == "5")
            {
                return "Creative Program";
            }
            else if (expprogram == "6")
            {
                return "Action Program";
            }
            else if (expprogram == "7")
            {
                return "Portait Mode";
            }
            else if (expprogram == "8")
            {
                return "Landscape Mode";
            }
            else
            {
                return expprogram;
            }
        }

        public string GetMaxAperture()
        {
            // A rational value is divided out by getString rather than kept as a fraction.
            return this.getString(this.findPropertyItem(37381));
        }

        public string GetSpectralSensitivity()
        {
            return this.getString(this.findPropertyItem(34852));
        }

        public string GetISO()
        {
            // Read through getString, so an unsigned-short value comes back as its decimal text.
            return this.getString(this.findPropertyItem(34855));
        }

        public string GetExifVersion()
        {
            PropertyItem item = this.findPropertyItem(36864);
            string exifversion = this.getString(item);
            // Inserts a dot after the first two characters and drops one leading zero, e.g. "0220"
            // becomes "2.20". A missing tag gives null; a value shorter than 2 throws.
            if (exifversion == null)
            {
                return null;
            }
            exifversion = exifversion.Substring(0, 2) + "." + exifversion.Substring(2, exifversion.Length - 2);
            if (exifversion.StartsWith("0"))
            {
                exifversion = exifversion.Substring(1, exifversion.Length - 1);
            }
            return exifversion;
        }

        public string GetDateTimeOriginal()
        {
            // The raw text of tag 36867; GetDataTime parses the same tag into a DateTime.
            return this.getString(this.findPropertyItem(36867));
        }

        public string GetDateTimeDigitized()
        {
            return this.getString(this.findPropertyItem(36868));
        }

        public string GetExposureBiasValue()
        {
            // The signed rational's numerator over its denominator, to two decimals, e.g. 3/2 gives
            // "+1.5" and -1/3 gives "-0.33". Zero and positive values get an explicit "+". A
            // missing tag gives an empty string.
            PropertyItem item = this.findPropertyItem(37380);
            // Checked first because the rational halves are read straight from item.Value.
            if (item == null)
            {
                return string.Empty;
            }
            // Both halves are read as signed 32-bit ints. Multiplying by 1.0 forces floating-point
            // division, so -1/3 is not truncated to 0.
            double exposurevalue = Math.Round(1.0 * BitConverter.ToInt32(item.Value, 0) / BitConverter.ToInt32(item.Value, 4), 2);
            // Formatted with the current culture, so the decimal separator follows that culture.
            string result = exposurevalue.ToString();
            if (!result.StartsWith("-"))
            {
                result = "+" + result;
            }
            return result;
        }

        public short GetSubjectDistance()
        {
            // Meters, a rational that getShort rounds to a whole number.
            return this.getShort(this.findPropertyItem(37382));
        }

        public string GetMeteringMode()
        {
            // A missing tag gives short.MinValue, which, like 0 and codes above 6, falls through
            // to an empty string.
            short result = this.getShort(this.findPropertyItem(37383));
            if (result == 1)
            {
                return "Average Metering";
            }
            else if (result == 2)
            {
                return "Center Weighted Average Metering";
            }
            else if (result == 3)
            {
                return "Spot Metering";
            }
            else if (result == 4)
            {
                return "MultiSpot Metering";
            }
            else if (result == 5)
            {
                return "Matrix Metering";
            }
            else if (result == 6)
            {
                return "Partial Metering";
            }
            else
            {
                return string.Empty;
            }
        }

        public string GetFlash()
        {
            // Only exactly 0 and 1 are named. Any other code, or a missing tag, yields an empty
            // string.
            short result = this.getShort(this.findPropertyItem(37385));
            if (result == 0)
            {
                return "No Flash";
            }
            else if (result == 1)
            {
                return "Flash";
            }
            else
            {
                return string.Empty;
            }
        }

        public short GetFocalLength()
        {
            // A rational value is rounded to a whole number by getShort, and other types are read
            // from their first two bytes. A missing tag gives short.MinValue.
            return this.getShort(this.findPropertyItem(37386));
        }

        public short GetSubjectLocation()
        {
            // Reads only the first 16-bit value of the property.
            return this.getShort(this.findPropertyItem(41492));
        }

        private RotateFlipType convertOrientationToFlipType(short orientation)
        {
            // Orientation codes 1 to 8 each map to one transform; for example, 6 gives
            // Rotate90FlipNone. Anything else, including the short.MinValue of a missing tag,
            // gives RotateNoneFlipNone.
            switch (orientation)
            {
                case 1:
                    return RotateFlipType.RotateNoneFlipNone;
                case 2:
                    return RotateFlipType.RotateNoneFlipX;
                case 3:
                    return RotateFlipType.Rotate180FlipNone;
                case 4:
                    return RotateFlipType.Rotate180FlipX;
                case 5:
                    return RotateFlipType.Rotate90FlipX;
                case 6:
                    return RotateFlipType.Rotate90FlipNone;
                case 7:
                    return RotateFlipType.Rotate270FlipX;
                case 8:
                    return RotateFlipType.Rotate270FlipNone;
                default:
                    return RotateFlipType.RotateNoneFlipNone;
            }
        }

        public int convertOrientationToAngle(short orientation)
        {
            // Returns only a rotation in degrees: 5 and 6 both give 90, and 7 and 8 give 270.
            // Codes 1, 2 and 4, and unknown codes, give 0.
            switch (orientation)
            {
                case 1:
                    return 0;
                case 2:
                    return 0;
                case 3:
                    return 180;
                case 4:
                    return 0;
                case 5:
                    return 90;
                case 6:
                    return 90;
                case 7:
                    return 270;
                case 8:
                    return 270;
                default:
                    return 0;
            }
        }

        public double? GetLatitude()
        {
            if ( this._image != null)
            {
                // The coordinate must be a 24-byte rational holding three numerator/denominator
                // pairs. The reference must be a 2-byte ASCII value, a single letter plus the NUL
                // that getString trims.
                double? latitude = this.getDoubleForGPS(this.findPropertyItem(2, PropertyItemConstantTypes.Rational, 24));
                string latitudeRef = this.getString(this.findPropertyItem(1, PropertyItemConstantTypes.ASCII, 2));

                // Both parts are required. A southern reference, "S" or "s", negates the value;
                // for example, 33.86 with "S" gives -33.86.
                if (latitudeRef != null && latitude != null)
                {
                    if (latitudeRef.ToLower() == "s")
                    {
                        latitude = latitude * -1;
                    }
                    return latitude;
                }
            }
            return null;
        }

        public double? GetLongitude()
        {
            if (this._image != null)
            {
                double? longitude = this.getDoubleForGPS(this.findPropertyItem(4, PropertyItemConstantTypes.Rational, 24));
                string longitudeRef = this.getString(this.findPropertyItem(3, PropertyItemConstantTypes.ASCII, 2));

                if (longitudeRef != null && longitude != null)
                {
                    // A western reference, "W" or "w", negates the value; any other letter leaves
                    // it positive.
                    if (longitudeRef.ToLower() == "w")
                    {
                        longitude = longitude * -1;
                    }
                    return longitude;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null image and for a missing or wrongly sized tag.
        /// </summary>
        public DateTime? GetDataTime()
        {
            if (this._image != null)
            {
                // Length 20 fits the 19-character "YYYY:MM:DD HH:MM:SS" text plus its NUL.
                return this.getDateTime(this.findPropertyItem(36867, length: 20));
            }
            return null;
        }

        public string GetImageDescription()
        {
            return this.getString(this.findPropertyItem(270));
        }

        private PropertyItem findPropertyItem(int id, short? type = null, int? length = null)
        {
            return this._image.PropertyItems.FirstOrDefault(item =>
            {
                // type ?? 0 is compared only when type has a value; a null type or a null length
                // skips that check. FirstOrDefault returns the first match or null.
                if (item.Id == id && ((item.Type == (type ?? 0)) || !type.HasValue))
                {
                    if (length != null)
                        return item.Len == length.Value;
                    else
                        return true;
                }
                return false;
            });
        }

        /// <summary>
        /// A null item, from a missing or wrongly sized tag, gives null.
        /// </summary>
        private double? getDoubleForGPS(PropertyItem item)
        {
            if (item != null)
            {
                byte[] degreeNumber = new byte[4];
                byte[] degreeDenom = new byte[4];
                byte[] minuteNumber = new byte[4];
                byte[] minuteDenom = new byte[4];
                byte[] secondNumber = new byte[4];
                byte[] secondDenom = new byte[4];
                // The value holds six 4-byte integers: the numerator and denominator of degrees,
                // then of minutes, then of seconds. Callers filter on Len 24, so all six fit.
                Array.Copy(item.Value, 0, degreeNumber, 0, 4);
                Array.Copy(item.Value, 4, degreeDenom, 0, 4);
                Array.Copy(item.Value, 8, minuteNumber, 0, 4);
                Array.Copy(item.Value, 12, minuteDenom, 0, 4);
                Array.Copy(item.Value, 16, secondNumber, 0, 4);
                Array.Copy(item.Value, 20, secondDenom, 0, 4);
                int degreeNum = BitConverter.ToInt32(degreeNumber, 0);
                int degreeDen = BitConverter.ToInt32(degreeDenom, 0);
                int minuteNum = BitConverter.ToInt32(minuteNumber, 0);
                int minuteDen = BitConverter.ToInt32(minuteDenom, 0);
                int secondNum = BitConverter.ToInt32(secondNumber, 0);
                int secondDen = BitConverter.ToInt32(secondDenom, 0);

                // Any zero denominator gives null instead of a division. For example, 40/1, 26/1
                // and 4600/100 give 40 + 26/60 + 46/3600, about 40.4461.
                if (degreeDen != 0 && minuteDen != 0 && secondDen != 0)
                {
                    return 1.0 * degreeNum / degreeDen + 1.0 * minuteNum / minuteDen / 60 + 1.0 * secondNum /
                           secondDen / 3600;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        private List<string> getDoubleString(PropertyItem item)
        {
            List<string> returndoublestring = new List<string>();
            // Produces Len / 4 entries; for example, a 16-byte value gives four.
            int itemcount = item.Len / 4;
            for (int i = 0; i < itemcount; i++)
            {
                returndoublestring.Add(Convert.ToString(BitConverter.ToInt16(item.Value, i)));
            }
            return returndoublestring;
        }

        private DateTime? getDateTime(PropertyItem item)
        {
            if (item != null)
            {
                string defDateTime = this.getString(item);
                // Fixed positions assume "YYYY:MM:DD HH:MM:SS": year at 0, month at 5, day at 8,
                // hour at 11, minute at 14 and second at 17. Shorter text or non-digits throw, and
                // so does an out-of-range part in the DateTime constructor.
                int year = int.Parse(defDateTime.Substring(0, 4));
                int month = int.Parse(defDateTime.Substring(5, 2));
                int day = int.Parse(defDateTime.Substring(8, 2));
                int hour = int.Parse(defDateTime.Substring(11, 2));
                int minute = int.Parse(defDateTime.Substring(14, 2));
                int second = int.Parse(defDateTime.Substring(17, 2));
                return new DateTime(year, month, day, hour, minute, second);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes every supported type to text, so the string getters work whatever type a tag is
        /// stored as.
        /// </summary>
        private string getString(PropertyItem item)
        {
            if (item != null)
            {
                if (item.Type == PropertyItemConstantTypes.ASCII || item.Type == PropertyItemConstantTypes.Undefined)
                {
                    // Trailing NUL terminators are trimmed. Undefined values are read as text too,
                    // such as the Exif version "0220".
                    return Encoding.ASCII.GetString(item.Value).Trim('\0');
                }
                else if (item.Type == PropertyItemConstantTypes.UnsignedShort)
                {
                    return this.getShort(item).ToString();
                }
                else if (item.Type == PropertyItemConstantTypes.UnsignedLong)
                {
                    // Unsigned and signed longs both go through getLong.
                    return this.getLong(item).ToString();
                }
                else if (item.Type == PropertyItemConstantTypes.SignedLong)
                {
                    return this.getLong(item).ToString();
                }
                else if (item.Type == PropertyItemConstantTypes.Rational)
                {
                    // The first value's numerator over its denominator, e.g. 30/10 gives "3".
                    return this.getRational(item).ToString(CultureInfo.InvariantCulture);
                }
            }
            // Returns null for a missing item and for types it does not decode.
            return null;
        }

        private short getShort(PropertyItem item)
        {
            if (item == null)
            {
                // A short cannot be null, so a missing item is reported as short.MinValue.
                return short.MinValue;
            }
            if (item.Type == PropertyItemConstantTypes.Rational)
            {
                // The numerator over the denominator, rounded, e.g. 43/10 gives 4.
                return (short)Math.Round(this.getRational(item));
            }
            // Any type other than rational is read from its first two bytes as a signed 16-bit
            // value.
            return BitConverter.ToInt16(item.Value, 0);
        }

        // The first unsigned rational's numerator over its denominator.
        private double getRational(PropertyItem item)
        {
            return 1.0 * BitConverter.ToUInt32(item.Value, 0) / BitConverter.ToUInt32(item.Value, 4);
        }

        private int getLong(PropertyItem item)
        {
            // The first four bytes as a signed 32-bit int; any later values are ignored.
            return BitConverter.ToInt32(item.Value, 0);
        }

        public void Dispose()
        {
            // Releases the image from either constructor, including one the caller supplied.
            this._image.Dispose();
        }
    }
}
