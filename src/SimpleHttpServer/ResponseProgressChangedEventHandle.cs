using System.Collections.Generic;

namespace SimpleHttpServer
{
    /// <summary>
    /// Progress of a response body being written: the request target, the response headers, the
    /// body length, the bytes written so far and the size of the block just written.
    /// </summary>
    public delegate void ResponseProgressChangedEventHandle(string url, Dictionary<string, string> header, long length, long position, int currentBlockSize);
}
