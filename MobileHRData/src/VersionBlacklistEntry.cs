/*
 * Pairs an app version with a message and whether login is still allowed.
 */
using System;

namespace MobileHR.Data
{
    public class VersionBlacklistEntry
    {
        public string Version { get; set; }

        public string Message { get; set; }

        public bool AllowLogin { get; set; }
    }
}
