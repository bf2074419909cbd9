/*
 * Newtonsoft.Json helpers for plain strings, Base64 text, UTF-8 bytes and files. Every method
 * builds on Serialize or Deserialize, so all of them share JsonConvert's default settings, and
 * exceptions reach the caller.
 */
using System;
using System.IO;
using Newtonsoft.Json;

using System.Text;
namespace GarroTra.Utilities
{
    public static class JsonHelper
    {
        public static string Serialize(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string SerializeAndBase64Encode(this object obj)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(obj.Serialize()));
        }


        /// <summary>
        /// Returns the UTF-8 bytes of the JSON text with no Base64 step. The byte[] overload of
        /// DeserializeAndBase64Decode reads this form back.
        /// </summary>
        public static byte[] SerializeToByteAndBase64Encode(this object obj)
        {
            return Encoding.UTF8.GetBytes(obj.Serialize());
        }


        public static T DeserializeAndBase64Decode<T>(this string text)
        {
            // Reverses SerializeAndBase64Encode by going from Base64 text to UTF-8 bytes to a JSON
            // string to T; invalid Base64 throws FormatException.
            return Deserialize<T>(Encoding.UTF8.GetString(Convert.FromBase64String(text)));

        }

        public static T DeserializeAndBase64Decode<T>(this byte[] data)
        {
            return Deserialize<T>(Encoding.UTF8.GetString(data));

        }

        public static void WriteToFile<T>(this T obj, string path)
        {
            // WriteAllText replaces any existing file at path.
            File.WriteAllText(path, obj.Serialize());
        }

        public static T ReadFromFile<T>(this string path)
        {
            return File.ReadAllText(path).Deserialize<T>();
        }
    }
}
