/*
 * Sends usage hits to Google Analytics. Each Track method gets the common fields from CreateHit,
 * adds its own, and Send posts them as a form to the collect endpoint. The caller is blocked for
 * up to ten seconds. CId is read when each hit is built, so setting it affects only later hits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace GarroTra.Utilities.GA
{
    /// <summary>
    /// A Google Analytics Measurement Protocol (v1) client: each call POSTs one hit and waits for
    /// the reply. Failures are logged.
    /// </summary>
    public class Tracker
    {
        private const string Endpoint = "https://www.google-analytics.com/collect";

        /// <summary>
        /// One client shared by every tracker; its 10-second timeout bounds each blocking Send.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Log _log = new Log("Tracker");
        private readonly string _trackingId;
        private readonly string _appVersion;
        private readonly string _lang;
        private readonly bool _anonymizeIp;

        public Tracker(string trackingId, string appVersion, string lang, bool anonymizeIp)
        {
            _trackingId = trackingId;
            _appVersion = appVersion;
            _lang = lang;
            _anonymizeIp = anonymizeIp;
        }

        public string CId { get; set; }

        public void TrackPageView(string page)
        {
            var fields = CreateHit("pageview");
            fields["dp"] = page;
            Send(fields);
        }

        public void TrackEvent(string category, string action, string label, string value)
        {
            var fields = CreateHit("event");
            fields["ec"] = category;
            fields["ea"] = action;
            fields["el"] = label;
            // Google takes only a whole number of 0 or more; Resize passes a fraction.
            long eventValue;
            // "3" is sent as ev; "-1", "2.5" and null leave ev out while the rest of the hit is
            // still sent.
            if (long.TryParse(value, out eventValue) && eventValue >= 0)
            {
                fields["ev"] = value;
            }
            Send(fields);
        }

        private Dictionary<string, string> CreateHit(string hitType)
        {
            var fields = new Dictionary<string, string>
            {
                ["v"] = "1",
                ["tid"] = _trackingId,
                ["cid"] = CId,
                ["t"] = hitType,
                ["av"] = _appVersion,
                ["ul"] = _lang
            };
            // aip=1 asks Google to anonymize the sender's IP.
            if (_anonymizeIp)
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
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                // The whole hit is logged as key=value pairs joined by &, with the values not
                // escaped.
                _log.W("Hit {0} failed: {1}", string.Join("&", fields.Select(f => f.Key + "=" + f.Value)), ex.Message);
            }
        }
    }
}
