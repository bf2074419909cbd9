/*
 * Holds a client's license fields and checks activation against a serial stored in the current
 * user's registry, under an Uninstall subkey named by RegistryID. Active writes that serial and
 * IsValid reads it back for comparison.
 */
using Microsoft.Win32;
using GarroTra;
using GarroTra.Utilities;
using System;
using System.Diagnostics;

namespace CalraRio.Core.Model
{
	public class LicenseInfo
	{
		public string ClientID { get; set; } = "";

		/// <summary>
		/// Recomputed from ClientID on every read, so it always follows the current ClientID.
		/// </summary>
		public string EncryptID => new MD5Helper().Calculate(this.ClientID);

		public long StartDate { get; set; }

		public long Duration { get; set; }

		public long ValidDate { get; set; }

		public string OrderID { get; set; }

		public int Payment { get; set; }

		public string RegistryID { get; set; }

		public string SerialNumber { get; set; }
		public string LicenseUrl
		{
			get
			{
				var baseUrl = ConstantValues.ShortDownloadUrl;
				// The month name comes from the current culture and is URI-escaped, so the path
				// changes each month.
				var dir = Uri.EscapeUriString(System.DateTime.Now.ToString("MMMM"));
				// Throws if ClientID has fewer than four characters.
				var id = this.ClientID.Substring(0, 4);
				return baseUrl + "/lic/" + dir + "/" + id + "/" + this.EncryptID;
			}
		}
		public bool IsValid
		{
			get
			{
				try
				{
					var path = @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + this.RegistryID;
					using (var registryKey = Registry.CurrentUser.OpenSubKey(path))
					{
						// The comparison ignores case; a missing key throws into the catch, which
						// yields false.
						return string.Compare((string)registryKey.GetValue("serial"), this.SerialNumber, true) == 0;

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
				var path = @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + this.RegistryID;
				using (var registryKey = Registry.CurrentUser.OpenSubKey(path, true))
				{
					registryKey.SetValue("serial", serialNumber);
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
