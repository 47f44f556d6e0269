/*
 * Entity Framework entity classes for the database tables. Logger holds its Epoches and
 * DeploymentRecords, Epoch points to a Configuration and holds its Histograms, and Configuration
 * points to its driveby and broadcast settings and holds its EpochConfigurations. Constructors
 * create empty collections, so children can be added to a new entity before it is saved. Logger
 * and Configuration keys are supplied by the caller. Numbers here are stored as long or float
 * where the transfer contracts use int or double, so copying between the two needs casts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Valmebex.SydeRex.SydeRexDatabase
{
    // The tables of the database (Schema.sql); navigations are virtual so that they load lazily.
    public class Logger
    {
        /// <summary>
        /// Starts with empty lists so that Epoches.Add works on a new logger that has no loaded
        /// navigation yet.
        /// </summary>
        public Logger()
        {
            Epoches = new List<Epoch>();
            DeploymentRecords = new List<DeploymentRecord>();
        }

        /// <summary>
        /// Not generated by the database: the caller must set serial before saving, and two loggers
        /// with the same serial collide on the key when saved.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long serial { get; set; }
        public float? latitude { get; set; }
        public float? longitude { get; set; }
        public string phone { get; set; }

        /// <summary>
        /// Display-only hexadecimal form of the serial, for example 255 gives "FF". Because it is
        /// NotMapped, it is not stored and cannot be used in LINQ to Entities queries.
        /// </summary>
        [NotMapped]
        public string SerialTitle { get { return serial.ToString("X"); } }

        public virtual ICollection<Epoch> Epoches { get; set; }
        public virtual ICollection<DeploymentRecord> DeploymentRecords { get; set; }
    }

    public class Epoch
    {
        public Epoch()
        {
            Histograms = new List<Histogram>();
        }

        /// <summary>
        /// A single numeric key named id, left to Entity Framework's default, which has the
        /// database generate it.
        /// </summary>
        public long id { get; set; }
        public long logger_serial { get; set; }
        public DateTime start_date_time { get; set; }
        public float? latitude { get; set; }
        public float? longitude { get; set; }
        /// <summary>
        /// These are long here but int in EpochDataTransfer, so copying a stored value out narrows
        /// it.
        /// </summary>
        public long cnv { get; set; }
        public long lcf { get; set; }
        public float? battery_percent_remaining { get; set; }
        public float? battery_voltage { get; set; }
        public float? temperature { get; set; }
        public int? coulomb_count { get; set; }
        public int? epoch_result_code { get; set; }
        public int? outlier_thresh { get; set; }
        public int? TH2 { get; set; }
        public int? TH3 { get; set; }
        public int? TH4 { get; set; }
        public int? CNT2 { get; set; }
        public int? CNT3 { get; set; }
        public int? CNT4 { get; set; }
        public int? duration { get; set; }
        public long? config_guid { get; set; }
        /// <summary>
        /// The sound data is kept as file names here, while EpochDataTransfer carries the raw
        /// bytes.
        /// </summary>
        public string sound_file { get; set; }
        public string radio_sound_file { get; set; }

        public virtual Configuration Configuration { get; set; }
        public virtual ICollection<Histogram> Histograms { get; set; }
    }

    public class Histogram
    {
        public long id { get; set; }
        public long epoch_id { get; set; }
        public DateTime timestamp { get; set; }
        // The bins as 32-bit little-endian integers.
        public byte[] bins_array { get; set; }

        /// <summary>
        /// Not stored: a view of bins_array as integers. Both get and set go through bins_array.
        /// </summary>
        [NotMapped]
        public List<int> ListOfBins
        {
            // Each call builds a new list, so adding to the returned list leaves bins_array
            // unchanged; assign the list back to store it.
            get
            {
                var bins = new List<int>();
                // Reads 4 bytes per bin in the machine's byte order, and any trailing bytes short
                // of 4 are dropped. For example, 10 bytes give 2 bins. A null array gives an empty
                // list.
                for (int i = 0; bins_array != null && i + 4 <= bins_array.Length; i += 4)
                    bins.Add(BitConverter.ToInt32(bins_array, i));
                return bins;
            }
            // Null stores null. Otherwise each int becomes 4 bytes, so [1, 256] becomes 01 00 00
            // 00 00 01 00 00 on a little-endian machine.
            set { bins_array = value == null ? null : value.SelectMany(BitConverter.GetBytes).ToArray(); }
        }
    }

    public class Configuration
    {
        public Configuration()
        {
            EpochConfigurations = new List<EpochConfiguration>();
        }

        /// <summary>
        /// Like Logger.serial, the caller supplies guid; it is not generated on insert.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long guid { get; set; }
        public string name { get; set; }
        public long duration { get; set; }
        public long max_seconds_histogram { get; set; }
        public bool? auto_readback { get; set; }
        public bool? survey_mode { get; set; }
        public int? threshold { get; set; }
        public long? driveby_id { get; set; }
        public long? broadcast_id { get; set; }

        /// <summary>
        /// Loaded lazily, and null when driveby_id or broadcast_id points to no row.
        /// </summary>
        public virtual DrivebyConfiguration DrivebyConfiguration { get; set; }
        public virtual BroadcastConfiguration BroadcastConfiguration { get; set; }
        public virtual ICollection<EpochConfiguration> EpochConfigurations { get; set; }
    }

    public class EpochConfiguration
    {
        public long id { get; set; }
        public DateTime? start_time { get; set; }
        public int? Threshold { get; set; }
    }

    public class DrivebyConfiguration
    {
        public long id { get; set; }
        public bool? enabled { get; set; }
        public DateTime start_time { get; set; }
        public DateTime end_time { get; set; }
        public int interval { get; set; }
        // Weekdays, bit 0 Sunday ... bit 6 Saturday.
        public int days { get; set; }
    }

    public class BroadcastConfiguration
    {
        public long id { get; set; }
        public string host_phone { get; set; }
        public string alarm_phone { get; set; }
        public string commission_number { get; set; }
        public string domain { get; set; }
        public string path { get; set; }
        public int? retry_attempts { get; set; }
        public int? retry_delay { get; set; }
        public int? commission_delay { get; set; }
        public int? dst_adjust { get; set; }
        public DateTime? first_transmission { get; set; }
        public DateTime? dst_date { get; set; }
        public DateTime report_time { get; set; }
        public bool? http_checked { get; set; }
        public bool? onleak_event { get; set; }
        public bool? on_diagnostic_failure_event { get; set; }
        // FM frequency x 10.
        public short? frequency { get; set; }
        // Report type as a character code: 'P' (80) every day, 'M' (77) days of week.
        public int? type { get; set; }
        public byte? day_of_broadcast { get; set; }
        public int? transmission_length { get; set; }
        public int? port { get; set; }
    }

    public class DeploymentRecord
    {
        /// <summary>
        /// Composite key: one record per logger per timestamp. The Column Order values fix the
        /// order of the key parts, which Entity Framework needs for a composite key.
        /// </summary>
        [Key, Column(Order = 0)]
        public long logger { get; set; }
        [Key, Column(Order = 1)]
        public DateTime timestamp { get; set; }
        public float? latitude { get; set; }
        public float? longitude { get; set; }
        public float? battery_voltage { get; set; }
        public float? battery_remain { get; set; }
        public float? temperature { get; set; }
    }

    public class BatchDetail
    {
        public BatchDetail()
        {
            Loggers = new List<Logger>();
        }

        /// <summary>
        /// A single long key, so by convention it is database-generated, unlike Logger.serial.
        /// </summary>
        [Key]
        public long batch_id { get; set; }
        public string description { get; set; }

        public virtual ICollection<Logger> Loggers { get; set; }
    }

    public class Comment
    {
        /// <summary>
        /// Composite key: one comment per logger per timestamp, so a second comment with the same
        /// time cannot be saved.
        /// </summary>
        [Key, Column(Order = 0)]
        public long logger_serial { get; set; }
        [Key, Column(Order = 1)]
        public DateTime timestamp { get; set; }
        public string comment_text { get; set; }
    }

    // Not stored: a report's details and a pipe, named by the views.
    public class ReportDetail
    {
        public long report_id { get; set; }
    }

    public class Pipe
    {
    }
}
