// Stands in for the SimpleWifi library: the WLAN adapter is a device, so the access points are read from a small
// settings file, accesspoints.json beside the program, such as
// [ { "Name": "home", "SignalStrength": 80, "IsConnected": true } ]. No file means no access point.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SimpleWifi
{
    public class Wifi
    {
        public List<AccessPoint> GetAccessPoints()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accesspoints.json");
            if (!File.Exists(path))
            {
                return new List<AccessPoint>();
            }
            return JsonConvert.DeserializeObject<List<AccessPoint>>(File.ReadAllText(path)) ?? new List<AccessPoint>();
        }
    }

    public class AccessPoint
    {
        public string Name { get; set; }
        public uint SignalStrength { get; set; }
        public bool IsConnected { get; set; }
    }
}
