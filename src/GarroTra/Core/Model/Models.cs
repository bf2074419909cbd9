/*
 * These enums have fixed numeric values, and serialized fields store those numbers, so they must
 * stay unchanged.
 */
namespace GarroTra.Core.Model
{
    public enum DeviceTypes
    {
        None = 0, PC = 1, Mac = 2, Android = 3, iOS = 4,
    }

    public enum OAuthTypes
    {
        None = 0, Google = 1, Facebook = 2, Twitter = 3, Wechat = 4, Weibo = 5, QQ = 6
    }

    public enum NetworkTypes
    {
        None = 0, Cellular = 1, Wifi = 2
    }
}
