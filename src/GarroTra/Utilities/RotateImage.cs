/*
 * Writes sourceFile to targetFile upright. When PropertyItemExtractor reports a rotation or flip
 * for the source, the image is transformed and saved as JPEG; otherwise the file is copied
 * unchanged. A private helper maps orientation values 1 to 8 to RotateFlipType values.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace GarroTra.Utilities
{
    public class RotateImage
    {
        public void AutoRotate(string sourceFile, string targetFile)
        {
            // Image.FromFile keeps the source file locked until the image is disposed, which is
            // why the no-change path disposes it before File.Copy.
            Image image = Image.FromFile(sourceFile);
            RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;

            using (PropertyItemExtractor propertyItemExtractor = new PropertyItemExtractor(sourceFile))
            {
                rotateFlipType = propertyItemExtractor.GetRotateFlipType();
            }

            if (rotateFlipType != RotateFlipType.RotateNoneFlipNone)
            {
                image.RotateFlip(rotateFlipType);
                // Saved as JPEG whatever the source format was.
                image.Save(targetFile, ImageFormat.Jpeg);
                image.Dispose();
            }
            else
            {
                image.Dispose();
                // This File.Copy overload throws IOException if targetFile already exists.
                File.Copy(sourceFile, targetFile);
            }
        }

        private RotateFlipType convertOrientationToFlipType(string orientation)
        {
            // int.Parse throws FormatException on non-numeric text; numbers outside 1 to 8 fall to
            // the default case and mean no change.
            switch (int.Parse(orientation))
            {
                case 1:
                    // do nothing
                    return RotateFlipType.RotateNoneFlipNone;
                case 2:
                    // flip horizontal
                    return RotateFlipType.RotateNoneFlipX;
                case 3:
                    // rotate 180
                    return RotateFlipType.Rotate180FlipNone;
                case 4:
                    // flip vertical
                    return RotateFlipType.Rotate180FlipX;
                case 5:
                    return RotateFlipType.Rotate90FlipX;
                case 6:
                    // rotate 90
                    return RotateFlipType.Rotate90FlipNone;
                case 7:
                    return RotateFlipType.Rotate270FlipX;
                case 8:
                    // rotate 270
                    return RotateFlipType.Rotate270FlipNone;
                default:
                    return RotateFlipType.RotateNoneFlipNone;

            }
        }
    }
}
