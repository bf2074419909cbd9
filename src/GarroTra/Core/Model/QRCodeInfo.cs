/*
 * Payload for a QR code: a device's unique_id and a timestamp.
 */
namespace GarroTra.Core.Model
{
    public class QRCodeInfo
    {
        public string unique_id { get; set; }

        public long timestamp { get; set; }
    }
}
