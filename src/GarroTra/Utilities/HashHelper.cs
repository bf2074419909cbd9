/*
 * Computes a lowercase hexadecimal SHA-1 digest of a file's contents, returning an empty string
 * when the path does not name an existing file.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarroTra.Utilities
{
    public static class HashHelper
    {
        /// <summary>
        /// 通过SHA1计算文件散列值
        /// </summary>
        /// <param name="file">文件全路径</param>
        /// <returns>散列值</returns>
        public static string Calculate(string file)
        {
            string result = string.Empty;
            if (System.IO.File.Exists(file))
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    SHA1 sha = SHA1.Create();
                    byte[] hash = sha.ComputeHash(fs);
                    sha.Clear();

                    StringBuilder sb = new StringBuilder();
                    foreach (var t in hash)
                    {
                        // Each byte becomes two lowercase hex digits, for example 10 gives "0a",
                        // so the 20-byte SHA-1 digest yields 40 characters.
                        sb.Append(t.ToString("x2"));
                    }

                    result = sb.ToString();
                }
            }
            return result;
        }

    }
}
