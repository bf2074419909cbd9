/*
 * Platforms a peer can be. AudioService chooses its capture path by comparing against AndroidTV.
 */
namespace GarroTra.Core.Model
{
    public enum ClientType
    {
        PC = 0,
        AndroidTV = 1,
        MAC = 2,
        Android = 3,
        iOS = 4,
        AppleTV = 5
    }
}
