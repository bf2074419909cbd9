/*
 * Encryption modes for framed packages. The mirror and audio senders here always pass None.
 */
namespace GarroTra.Core.Model
{
    public enum EncryptTypes
    {
        None = 0,
        RSA = 1,
        AESByExchangeKey = 2,
        AESByAccountKey = 3
    }
}
