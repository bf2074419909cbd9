/*
 * Client platform kinds. PC is the zero value, so it is the default.
 */
namespace GarroTra.Core.Model
{
    public enum ClientType
    {
        PC,
        TV,
        MAC,
        Android,
        iOS,
        AppleTV,
    }
}
