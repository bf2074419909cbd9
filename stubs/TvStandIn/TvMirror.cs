namespace TvStandIn
{
    public static class TvMirror
    {
        public static void Start(string folder, bool supportAudio, bool refuse)
        {
        }
    }
}
