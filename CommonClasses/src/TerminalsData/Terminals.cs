using CommonClasses.Devices.Search;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CommonClasses.TerminalsData
{
    /// <summary>
    /// Known terminal USB vendors and their products, read from a JSON file such as
    /// config/terminals.json: [{ "vid": "VID_11CA", "description": "...", "products":
    /// [{ "pid": "PID_0220", "description": "...", "title": "..." }] }]. Codes keep their prefixes
    /// and match without regard to case; "title" is the name the terminal's driver gives its COM
    /// port and may be left out.
    /// </summary>
    public class Terminals
    {
        private class Product
        {
            public string Pid { get; set; }
            public string Description { get; set; }
            public string Title { get; set; }
        }

        private class Vendor
        {
            public string Vid { get; set; }
            public string Description { get; set; }
            public List<Product> Products { get; set; } = new List<Product>();
        }

        private readonly List<Vendor> _vendors;

        public Terminals(string fileName)
        {
            _vendors = JsonConvert.DeserializeObject<List<Vendor>>(File.ReadAllText(fileName)) ?? new List<Vendor>();
        }

        /// <summary>
        /// Same split as USBDevices.GetVidPidFromHardwareId.
        /// </summary>
        public static bool GetVidPidFromHardwareId(string hardwareId, out string vid, out string pid)
        {
            return USBDevices.GetVidPidFromHardwareId(hardwareId, out vid, out pid);
        }

        private Vendor FindVendor(string vid)
        {
            return _vendors.FirstOrDefault(v => string.Equals(v.Vid, vid, StringComparison.OrdinalIgnoreCase));
        }

        private Product FindProduct(string vid, string pid)
        {
            return FindVendor(vid)?.Products?.FirstOrDefault(p => string.Equals(p.Pid, pid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when vid and pid name a known terminal; title is then its title (possibly null),
        /// otherwise null.
        /// </summary>
        public bool isFoundTerminals(string vid, string pid, out string title)
        {
            Product product = FindProduct(vid, pid);
            title = product?.Title;
            return product != null;
        }

        /// <returns>null for an unknown vendor</returns>
        public string getVendorDescription(string vid)
        {
            return FindVendor(vid)?.Description;
        }

        /// <returns>null for an unknown product</returns>
        public string getProductDescription(string vid, string pid)
        {
            return FindProduct(vid, pid)?.Description;
        }
    }
}
