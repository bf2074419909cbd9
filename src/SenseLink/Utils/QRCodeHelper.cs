/*
 * Encodes text as a QR code with QRCoder and saves it as a PNG at cachePath. Before saving, it
 * empties the target directory or creates it if it is missing. It returns true on success, and
 * logs any exception and returns false.
 */
using QRCoder;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GarroTra.Utilities;

namespace SenseLink.Utils
{
    public static class QRCodeHelper
    {
        private static Log _log = new Log("QRCodeHelper");
        public static bool CreateQRImage(string content, int width, int height, string cachePath)
        {
            _log.I("CreateQRImage:{0}|{1}", content, cachePath);

            try
            {
                QRCodeGenerator qr = new QRCodeGenerator();

                // Uses the lowest error-correction level, and the third argument forces UTF-8
                // encoding of the content.
                QRCodeData code = qr.CreateQrCode(content, QRCodeGenerator.ECCLevel.L, true);

                QRCode qrCode = new QRCode(code);

                // Each module is drawn 20 pixels wide, so the image size follows the content
                // length. For example, a 21-module code plus a 4-module quiet zone on each side
                // gives 29 * 20 = 580 pixels square.
                Bitmap bitmap = qrCode.GetGraphic(20);
                
                string directory = Path.GetDirectoryName(cachePath);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                else
                {
                    // Every file already in the directory is deleted, so only the new image
                    // remains there. Deletion errors are ignored.
                    try
                    {
                        foreach (var file in Directory.GetFiles(directory))
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception)
                    {
                        //pass
                    }  
                }

                qrCode.Dispose();
                code.Dispose();
                qr.Dispose();

                bitmap.Save(cachePath, System.Drawing.Imaging.ImageFormat.Png);
                bitmap.Dispose();

                _log.I("CreateQRImage ready");

                return true;
            }
            catch (Exception e)
            {
                _log.E(e);
            }

            return false;
        }
    }
}
