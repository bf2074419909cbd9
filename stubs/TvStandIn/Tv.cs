namespace TvStandIn
{
    public static class Tv
    {
        public static int Run(string name, int port, string folder, bool supportAudio, bool refuse)
        {
            TvMirror.Start(folder, supportAudio, refuse);
            return 0;
        }
    }
}
