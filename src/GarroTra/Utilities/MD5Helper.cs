/*
 * Produces lowercase hexadecimal MD5 digests, either of a file's contents or of a string's ASCII
 * bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarroTra.Utilities
{
    public class MD5Helper
    {
        /// <summary>  
        /// 获取文件的MD5值  
        /// </summary>  
        /// <param name="filename">文件的绝对路径</param>  
        public string CalculateFile(string filename)
        {
            using (MD5 md5 = MD5.Create())
            {
                // File.OpenRead throws if the file is missing, and nothing is caught here.
                using (FileStream fs = File.OpenRead(filename))
                {
                    // BitConverter yields text like "0A-1B"; removing dashes and lowering gives
                    // "0a1b", 32 characters for the 16-byte digest.
                    return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// 获取字符串的MD5值
        /// </summary>
        /// <param name="str">字符串</param>
        public string Calculate(string str)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    using (var ms = new MemoryStream(Encoding.ASCII.GetBytes(str)))
                    {
                        return BitConverter.ToString(md5.ComputeHash(ms)).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any failure, such as a null string, ends here with an empty result.
            return String.Empty;
        }
    }
}
