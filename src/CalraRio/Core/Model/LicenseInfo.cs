/*
 * Holds one client's license details and derives a hashed ID and a license download URL from
 * ClientID. It checks or records a serial number under an uninstall entry in the current user's
 * registry. Active writes the "serial" value that IsValid later compares, and both locate the key
 * through RegistryID.
 */
using System.Diagnostics;
using GarroTra.Utilities;
using System;
using Microsoft.Win32;
using GarroTra;

namespace CalraRio.Core.Model
{
    public class LicenseInfo
    {
        /// <summary>
        /// Recomputed from ClientID on every read, so it follows any change to ClientID.
        /// </summary>
        public string EncryptID
        {
            get
            {
                MD5Helper _md5Hash = new MD5Helper();
                string hash = _md5Hash.Calculate(ClientID);
                return hash;
            }
        }
        public string ClientID { get; set; } = "";
        public long StartDate { get; set; }
        public long Duration { get; set; }
        public long ValidDate { get; set; }
        public string OrderID { get; set; }
        public int Payment { get; set; }
        public string RegistryID { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// Builds host/lic/month/folder/hash. The month name comes from the current culture, so the
        /// segment differs by locale. Folder is the first four characters of ClientID, so
        /// "ABCD1234" gives "ABCD". A ClientID shorter than four characters, including the default
        /// empty one, makes Substring throw.
        /// </summary>
        public string LicenseUrl
        {
            get
            {
                string host = ConstantValues.ShortDownloadUrl;
                string monthName = Uri.EscapeUriString(DateTime.Now.ToString("MMMM"));
                string folder = ClientID.Substring(0, 4);
                return host + "/lic/" + monthName + "/" + folder + "/" + EncryptID;
            }
        }

        public bool IsValid
        {
            get
            {
                try
                {
                    string name = string.Format(@"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", RegistryID);
                    using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(name))
                    {
                        // The comparison ignores case. If the key is absent, subKey is null, the
                        // access throws, and the catch returns false.
                        return string.Compare((string)subKey.GetValue("serial"), SerialNumber, true) == 0;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
                return false;
            }
        }

        public void Active(string serialNumber)
        {
            try
            {
                string name = string.Format(@"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", RegistryID);
                // Opened writable. The key is not created here, so if it is absent, SetValue on
                // the null reference throws and the serial is not stored.
                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(name, true))
                {
                    subKey.SetValue("serial", serialNumber);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        public void Verify(string content)
        {

        }
    }
}
