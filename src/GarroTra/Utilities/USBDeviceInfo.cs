/*
 * Holds the string properties of a WMI device object and decides whether the device counts as a
 * phone. ParseFromObject collects the object's string-valued properties through getValues and
 * reads each field with getValue, which turns a missing property into an empty string.
 * ParseFromEvent first unwraps the device from an event's TargetInstance. IsPhone rejects by name,
 * description and status before calling DeviceDetector.CheckVID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace GarroTra.Utilities
{
    public class USBDeviceInfo
    {
        /// <summary>
        /// The part of the device ID is looks like:
        ///    "VID_1782&PID_4D00"
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// VIDPID 
        /// </summary>
        public string VIDPID
        {
            get
            {
                // This takes the first 21 characters, so DeviceID must be at least that long or
                // Substring throws.
                return DeviceID.Substring(0, 21);
            }
        }

        public string PNPDeviceID { get; set; }

        public string Description { get; set; }

        public string Status { get; set; }

        public string Manufacturer { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public bool IsPhone
        {
            get
            {
                // The checks run in order and the first match returns false. They are
                // case-sensitive and need Name and Description to be non-null, which holds after
                // ParseFromObject.
                if (Name.Contains("USB") || Description.Contains("USB")) { return false; }

                if (Name.Contains("ADB") || Description.Contains("ADB") ||
                    Name.Contains("HDB") || Description.Contains("HDB")) { return false; }

                if (Name.StartsWith("HID") || Description.StartsWith("HID")) { return false; }

                // Status is compared ignoring case, so "ERROR" and "error" are both rejected.
                if (string.Compare(Status, "Error", true) == 0) { return false; }

                // Only a device that passes every filter above is passed to
                // DeviceDetector.CheckVID, with its full DeviceID.
                return DeviceDetector.CheckVID(DeviceID);
            }
        }

        public void ParseFromObject(ManagementBaseObject obj)
        {
            var pairs = getValues(obj);

            DeviceID = getValue(pairs, "DeviceID");
            PNPDeviceID = getValue(pairs, "PNPDeviceID");
            Description = getValue(pairs, "Description");
            Status = getValue(pairs, "Status");
            Manufacturer = getValue(pairs, "Manufacturer");
            Name = getValue(pairs, "Name");
        }

        public void ParseFromEvent(ManagementBaseObject newEvent)
        {
            // The event's TargetInstance property carries the device object, and it is cast before
            // parsing.
            ManagementBaseObject targetInstance = (ManagementBaseObject)newEvent.Properties["TargetInstance"].Value;
            ParseFromObject(targetInstance);
        }

        public override string ToString()
        {
            return string.Format("Name:{0}\nManufacturer:{1}\nDescription:{2}\nStatus:{3}\nDeviceID:{4} ",
                Name, Manufacturer, Description, Status, DeviceID);
        }

        private Dictionary<string, string> getValues(ManagementBaseObject obj)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            try
            {
                foreach (PropertyData data in obj.Properties)
                {
                    // Null values and properties that are not strings are skipped. An exception
                    // stops the loop but still returns the pairs gathered so far.
                    if(data.Value is string)
                    {
                        pairs.Add(data.Name, (string)data.Value);
                    }
                }
            }
            catch (Exception)
            {
                //pass
            }

            return pairs;
        }

        private string getValue(Dictionary<string, string> dict, string propertyName)
        {
            if (!dict.ContainsKey(propertyName))
            {
                // Each property that is missing or was skipped reads as an empty string, so the
                // parsed fields are never null.
                return string.Empty;
            }

            return dict[propertyName];
        }
    }
}
