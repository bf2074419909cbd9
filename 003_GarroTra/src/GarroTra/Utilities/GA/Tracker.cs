using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace GarroTra.Utilities.GA
{
    /// <summary>
    /// A Google Analytics Measurement Protocol (v1) client. Each call builds one hit as form
    /// fields and POSTs it to the collect endpoint, blocking until the reply or the timeout.
    /// Failures are logged and swallowed.
    /// </summary>
    public class Tracker
    {
        private const string Endpoint = "https://www.google-analytics.com/collect";

        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Log _log = new Log("Tracker");

        public Tracker(string trackingId, string appVersion, string lang, bool anonymizeIp)
        {
            TrackingId = trackingId;
            AppVersion = appVersion;
            Language = lang;
            AnonymizeIp = anonymizeIp;
        }

        /// <summary>
        /// The property id, "UA-...".
        /// </summary>
        public string TrackingId { get; private set; }

        public string AppVersion { get; private set; }

        public string Language { get; private set; }

        /// <summary>
        /// Asks Google to drop the last part of the sender's IP address (aip=1).
        /// </summary>
        public bool AnonymizeIp { get; private set; }

        /// <summary>
        /// The client id that groups hits from one user. When it is left empty a random one is
        /// used for this Tracker's lifetime.
        /// </summary>
        public string CId { get; set; }

        public void TrackPageView(string page)
        {
            var fields = CreateHit("pageview");
            fields["dp"] = page ?? string.Empty;
            Send(fields);
        }

        /// <summary>
        /// value is sent as the event value only when it is a whole number of 0 or more, which is
        /// all that Google accepts there.
        /// </summary>
        public void TrackEvent(string category, string action, string label, string value)
        {
            var fields = CreateHit("event");
            fields["ec"] = category ?? string.Empty;
            fields["ea"] = action ?? string.Empty;
            if (!string.IsNullOrEmpty(label))
            {
                fields["el"] = label;
            }
            long eventValue;
            if (long.TryParse(value, out eventValue) && eventValue >= 0)
            {
                fields["ev"] = eventValue.ToString();
            }
            Send(fields);
        }

        private Dictionary<string, string> CreateHit(string hitType)
        {
            if (string.IsNullOrEmpty(CId))
            {
                CId = Guid.NewGuid().ToString();
            }
            var fields = new Dictionary<string, string>
            {
                ["v"] = "1",
                ["tid"] = TrackingId ?? string.Empty,
                ["cid"] = CId,
                ["t"] = hitType
            };
            if (!string.IsNullOrEmpty(AppVersion))
            {
                fields["av"] = AppVersion;
            }
            if (!string.IsNullOrEmpty(Language))
            {
                fields["ul"] = Language;
            }
            if (AnonymizeIp)
            {
                fields["aip"] = "1";
            }
            return fields;
        }

        private void Send(Dictionary<string, string> fields)
        {
            try
            {
                using (var content = new FormUrlEncodedContent(fields))
                using (var response = _client.PostAsync(Endpoint, content).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        _log.W("Hit {0} returned {1}", Describe(fields), (int)response.StatusCode);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.W("Hit {0} failed: {1}", Describe(fields), ex.Message);
            }
        }

        private static string Describe(Dictionary<string, string> fields)
        {
            return string.Join("&", fields.Select(f => f.Key + "=" + f.Value));
        }
    }
}
