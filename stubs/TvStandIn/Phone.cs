namespace TvStandIn
{
    public static class Phone
    {
        public static int Run(string host, int port, string id)
        {
            return 1;
        }
    }
}
