/*
 * Holds a single download URL string, with no protobuf attributes.
 */
namespace GarroTra.Core.Model
{
	public class DownloadInfo
	{

		public string download_url { get; set; }

		

	}
}
