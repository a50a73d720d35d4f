/*
 * Holds one named event with optional extra data, stamped with the local time when the event is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ZaldeVik.Util.Patcher
{
    public class EventLog
    {
        public string name;
        public string time;
        public Dictionary<string, object> data;
        public EventLog(string name, Dictionary<string, object> data = null)
        {
            this.name = name;
            // Invariant culture keeps the separators and digits of this text the same whatever the
            // device locale.
            this.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            this.data = data;
        }
    }
}
