/*
 * Holds every optional field an event payload can carry; each event type in CreateContent fills
 * only a subset. Because nulls are dropped when events are serialized, the lower-case property
 * names, underscores included, are exactly the JSON keys the service receives, so renaming one
 * changes the wire format.
 */
using System.Linq;

namespace CalraRio.Core.Remote
{
    public class Content
    {
        public string app_version { get; set; }
        public string os_name { get; set; }
        public string machine_name { get; set; }
        public string user_name { get; set; }
        public string manufacturer { get; set; }
        public string model { get; set; }
        public string os_version { get; set; }
        public string os_country { get; set; }
        public string os_language { get; set; }
        public string activity_ts { get; set; }
        public string session_id { get; set; }
        public string more { get; set; }
        public string self_ip { get; set; }
        public string target_ip { get; set; }
        public string from_ssid { get; set; }
        public string to_ssid { get; set; }
        public string start_time { get; set; }
        public string end_time { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        /// <summary>
        /// value: InputIP/AutoSearch
        /// </summary>
        public string by { get; set; }
        /// <summary>
        /// Nullable so that events without a duration omit the key instead of sending 0; it holds
        /// whole seconds.
        /// </summary>
        public ulong? duration { get; set; }
        public string sound { get; set; }
        public string exception { get; set; }
        /// <summary>
        /// The end time as a DateTime.Ticks count, sent as a string; one tick is 100 ns.
        /// </summary>
        public string datetimeTicks { get; set; }
        public string from_device_id { get; set; }
        public string to_device_id { get; set; }
        public string file_type { get; set; }
        /// <summary>
        /// Sent as text in whatever form the caller passed in, with no unit conversion.
        /// </summary>
        public string file_size { get; set; }
        public string from_ip { get; set; }
        /// <summary>
        /// value: click/lost_connection
        /// </summary>
        public string stop { get; set; }
        public string event_page { get; set; }
        public string button_name { get; set; }
        public string event_value { get; set; }
        /// <summary>
        /// value: 1.On|2.Off
        /// </summary>
        public string firewall { get; set; }
        public string target { get; set; }
        public string result { get; set; }
        public string target_version { get; set; }
        /// <summary>
        /// value: If connection fails due to network issues, record API response.
        /// </summary>
        public string netResponse { get; set; }
        public string from_app_version { get; set; }
        public string to_app_version { get; set; }
        /// <summary>
        /// Only the mirror and capture events set this, and always to "image".
        /// </summary>
        public string capture_mode { get; set; }
        public string operation { get; set; }
    }
}
