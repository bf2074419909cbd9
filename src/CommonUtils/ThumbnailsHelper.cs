/*
 * Makes resized copies of image files or bytes, fitting each source inside a box of Width by
 * Height while keeping its aspect ratio. Create is the file-to-file entry point: it checks the
 * source extension, reads size and orientation through PropertyItemExtractor, and then either
 * copies a source that is smaller than the box or calls CreateFromPath. CreateFromPath applies the
 * rotation before CreateNewImg draws the scaled bitmap and encodes it in the format named by an
 * extension. The box size is shared state, and CreateNewImg may overwrite it.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System;

using GarroTra.Utilities;

namespace CommonUtils
{
    public class ThumbnailsHelper : IDisposable
    {
        /// <summary>
        /// Lowercase extensions accepted as sources; Create and CreateFromByte lowercase the
        /// incoming extension before checking it against this list.
        /// </summary>
        private string[] extensionArray = { ".jpg", ".png", ".bmp", ".gif",".jpeg" };

        private int _width;

        private int _height;
        private Color _backgroundColor = Color.Transparent;

        public ThumbnailsHelper(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        /// <summary>
        /// create thumnail
        /// </summary>
        /// <param name="originalImg">original image</param>
        /// <param name="fileExtension">thumbnail format</param>
        /// <returns></returns>
        private byte[] CreateNewImg(Image originalImg, string fileExtension = ".png")
        {
            // CreateNewImg takes ownership of originalImg and disposes it, so callers must not use
            // the image afterwards. A box side below 1 is replaced by the source's side and
            // written back into the field, so it keeps that value for later calls through Width
            // and Height.
            _width = _width < 1 ? originalImg.Width : _width;
            _height = _height < 1 ? originalImg.Height : _height;

            Bitmap thumImg = null;
            
            int tempWidth = 0;
            // The test below compares aspect ratios by cross-multiplying, source width times box
            // height against source height times box width, so the choice is made in integers
            // without a division.
            int tempHeight;


            // remeber heigth
            tempHeight = _height;
            // remeber width
            tempWidth = _width;
            // resize
            if (originalImg.Width * _height < originalImg.Height * _width)
            {
                // resize with help of width
                tempWidth = (Height * originalImg.Width / originalImg.Height);
                // This is the branch for a source that is taller than the box in shape: the height
                // stays fixed and the width is scaled, so 400x800 into 200x200 gives 200*400/800 =
                // 100, or 100x200.
                tempHeight = _height;

                // Integer division can round a very thin side down to 0, and a Bitmap cannot have
                // a zero dimension, so each side is raised to at least 1.
                tempHeight = tempHeight < 1 ? 1 : tempHeight;
                tempWidth = tempWidth < 1 ? 1 : tempWidth;
                thumImg = new Bitmap(tempWidth, tempHeight);
            }
            else
            {
                // resize with help of height
                tempHeight = _width * originalImg.Height / originalImg.Width;

                // At least as wide as the box in shape: the width is fixed and the height scaled, so
                // 800x400 into 200x200 gives 200x100.
                tempWidth = _width;

                tempHeight = tempHeight < 1 ? 1 : tempHeight;
                tempWidth = tempWidth < 1 ? 1 : tempWidth;
                thumImg = new Bitmap(tempWidth, tempHeight);
            }

            // When the source already matches the box exactly, the output keeps the box size.
            if (originalImg.Width == _width && originalImg.Height == _height)
            {
                // no resize
                tempWidth = _width;
                tempHeight = _height;
            }
            // define a bitmap with new size and fill it
            thumImg = new Bitmap(tempWidth, tempHeight);

            // new Image
            Graphics graphics = Graphics.FromImage(thumImg);
            // The fill shows only where the drawn image itself has transparent pixels, because the
            // target rectangle below covers the whole bitmap.
            graphics.Clear(_backgroundColor);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // The full source rectangle is stretched into the whole target, and the aspect ratio
            // comes only from the sizes computed above.
            graphics.DrawImage(originalImg,
                new Rectangle(0, 0, tempWidth, tempHeight),
                0, 0, originalImg.Width, originalImg.Height,
                GraphicsUnit.Pixel);


            //release
            originalImg.Dispose();
            graphics.Dispose();
            

            MemoryStream ostream = new MemoryStream();
            // Matching is exact and case-sensitive. ".gif" is encoded as PNG, and ".jpeg" or any
            // unlisted extension falls to the JPEG default.
            switch (fileExtension)
            {
                case ".jpg":
                    thumImg.Save(ostream, ImageFormat.Jpeg);
                    break;
                case ".png":
                    thumImg.Save(ostream, ImageFormat.Png);
                    break;
                case ".gif":
                    thumImg.Save(ostream, ImageFormat.Png);
                    break;
                case ".bmp":
                    thumImg.Save(ostream, ImageFormat.Bmp);
                    break;
                default:
                    thumImg.Save(ostream, ImageFormat.Jpeg);
                    break;
            }

            thumImg.Dispose();
            return ostream.ToArray();
        }

        /// <summary>
        /// thumbnail generated by path.
        /// </summary>
        /// <param name="path">the file path of original image</param>
        /// <param name="fileExtension">thumbnail format</param>
        /// <returns></returns>
        public byte[] CreateFromPath(string path, string fileExtension = "", System.Drawing.RotateFlipType flip = RotateFlipType.RotateNoneFlipNone)
        {
            // An extension that is not given is taken from the path and lowercased. A path with no
            // extension or a missing file yields null, while a file that exists but cannot be
            // decoded throws from Image.FromFile.
            if (String.IsNullOrEmpty(fileExtension))
                fileExtension = Path.GetExtension(path).ToLower();
            // make sure the extension is not empty
            if (String.IsNullOrEmpty(fileExtension))
                return null;

            if (!File.Exists(path))
                return null;

            // get the old image
            Image img = Image.FromFile(path);

            try
            {
                // A rotation failure is ignored, so the thumbnail is still made from the image as
                // it was loaded.
                if(flip != RotateFlipType.RotateNoneFlipNone)
                {
                    img.RotateFlip(flip);
                }
            }
            catch (Exception)
            {
                //pass
            }

            return CreateNewImg(img, fileExtension);
        }

        /// <summary>
        /// Returns false for a missing source, an extension not in extensionArray, a failure while
        /// reading metadata, a failed copy, or a null result from CreateFromPath. An existing
        /// target is deleted first, and a failed delete is ignored.
        /// </summary>
        public bool Create(string sourcePath,string targetPath)
        {
            if (!File.Exists(sourcePath))
            {
                return false;
            }

            if (File.Exists(targetPath))
            {
                try
                {
                    File.Delete(targetPath);
                }
                catch
                {
                }
            }

            var ext = Path.GetExtension(sourcePath);
            
            ext = ext.ToLower();
            if (!extensionArray.Contains(ext))
            {
                return false;
            }

            System.Drawing.RotateFlipType flip = RotateFlipType.RotateNoneFlipNone;

            int imgWidth = 0;
            int imgHeight = 0;

            try
            {
                using (PropertyItemExtractor extractor = new PropertyItemExtractor(sourcePath))
                {
                    imgWidth = extractor.GetImageWidth();
                    imgHeight = extractor.GetImageHeight();
                    flip = extractor.GetRotateFlipType();
                }
            }
            catch
            {
                return false;
            }

            // A source strictly smaller than the box in both sides is copied unchanged rather than
            // enlarged. For example, 100x80 with a 200x200 box is copied. With a box side of 0, no
            // source passes this test.
            if (imgHeight < Height && imgWidth < Width)
            {
                try
                {
                    File.Copy(sourcePath, targetPath);
                    return true;
                }
                catch
                {
                }

                return false;
            }
            
            // The output format comes from the target's extension exactly as written, not from the
            // source's extension.
            var image = CreateFromPath(sourcePath, Path.GetExtension(targetPath),flip);
            if (image != null)
            {
                File.WriteAllBytes(targetPath, image);
                return true;
            }

            return false;
        }

        /// <summary>
        /// thumbnail generated by Byte.
        /// </summary>
        /// <param name="source">the file Byte[] of original image</param>
        /// <param name="fileExtension">thumbnail format</param>
        /// <returns></returns>
        private byte[] CreateFromByte(byte[] source, string fileExtension)
        {
            // Null, empty or unsupported input and bytes that do not decode as an image all give
            // null instead of throwing.
            if (source == null)
                return null;

            if (source.Length == 0)
                return null;

            fileExtension = fileExtension.ToLower();
            //compare
            if (!extensionArray.Contains(fileExtension))
                return null;

            // Read image
            Image img;
            try
            {
                img = Image.FromStream(new System.IO.MemoryStream(source));
            }
            catch (Exception)
            {
                return null;
            }
            
            return CreateNewImg(img, fileExtension);
        }

        public void Dispose()
        {
            // The class holds no unmanaged resources of its own, so Dispose only suppresses
            // finalization.
            GC.SuppressFinalize(this);
        }
    }

}
