/*
 * Describes one downloadable file; CheckAndUpdateFile compares its size with the cached copy's
 * length.
 */
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZaldeVik.Util.Patcher
{
    public class FileData
    {
        public string url;

        public string checksum;

        public long size;
    }
}
