/*
 * Holds a logger site's identity, contact and position data, its logging functions and alarms, and
 * its latest battery and signal readings.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Data
{
    public class Site
    {
        public long ID { get; set; }
        public Guid? SiteUser { get; set; }
        public String SiteName { get; set; }
        public string PhoneNumber { get; set; }
        public int? SerialNumber { get; set; }
        public String LoggerFamily { get; set; }
        public List<LoggingFunction> SiteLoggingFunctions { get; set; }
        public List<Alarm> AlarmList { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }

        /// <summary>
        /// Only the name and logger family are set here; ID defaults to 0 and the lists stay null
        /// until assigned.
        /// </summary>
        public Site(String a_siteName, String a_LoggerFamily)
        {
            SiteName = a_siteName;
            LoggerFamily = a_LoggerFamily;
        }

        public float IntBatteryVoltage { get; set; }
        public float ExtBatteryVoltage { get; set; }
        public float Signal { get; set; }
    }
}
