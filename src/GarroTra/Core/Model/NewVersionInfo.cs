/*
 * Two shapes of update metadata: NewVersionInfo holds the version as System.Version and
 * NewJsonInfo keeps it as a string; both carry URL, notes, hash and size.
 */
using System;

namespace GarroTra.Core.Model
{
    public class NewVersionInfo
    {
        public string download_url { get; set; }
        public string release_notes { get; set; }

        public Version version { get; set; }

        public string hash { get; set; }

        public int size { get; set; }
    }

    public class NewJsonInfo
    {
        public string download_url { get; set; }
        public string release_notes { get; set; }

        public string version { get; set; }

        public string hash { get; set; }

        public int size { get; set; }
    }
}
