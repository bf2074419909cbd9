/*
 * Encryption modes. None is explicitly zero, then RSA and the two AES key sources follow as 1 to
 * 3.
 */
namespace GarroTra.Core.Model
{
    public enum EncryptTypes
    {
        None = 0,
        RSA,
        AESByExchangeKey,
        AESByAccountKey,
    }
}
