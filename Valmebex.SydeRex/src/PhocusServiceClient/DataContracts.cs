// Data contracts of the cloud service, as its service reference generates them (members as the code spells them).
using System;
using System.Runtime.Serialization;

namespace Valmebex.SydeRex.PhocusServiceClient
{
    /// <summary>
    /// One logger as the service sends and receives it, with its Epochs and Deployments nested.
    /// DataContractSerializer matches elements by name and namespace, and a DataMember without a
    /// Name uses the property name. So renaming a property or changing this namespace stops it
    /// matching the service. Members without an Order are written in alphabetical order.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/")]
    public class LoggerDataTransfer
    {
        /// <summary>
        /// Nullable members may be absent from a message, while non-nullable ones such as UserID
        /// are always written with a value.
        /// </summary>
        [DataMember] public long? serial { get; set; }
        [DataMember] public string phone_number { get; set; }
        [DataMember] public double? latitude { get; set; }
        [DataMember] public double? longitude { get; set; }
        [DataMember] public string site_name { get; set; }
        [DataMember] public Guid UserID { get; set; }
        [DataMember] public string dma { get; set; }
        /// <summary>
        /// The arrays are null when the message carries none, so check them before iterating.
        /// </summary>
        [DataMember] public EpochDataTransfer[] Epochs { get; set; }
        [DataMember] public DeploymentDataTransfer[] Deployments { get; set; }
    }

    /// <summary>
    /// One recording period of a logger. The sound and radio data arrive as raw bytes.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/")]
    public class EpochDataTransfer
    {
        [DataMember] public DateTime StartDate { get; set; }
        [DataMember] public int CNV { get; set; }
        [DataMember] public int LCF { get; set; }
        [DataMember] public double? Latitude { get; set; }
        [DataMember] public double? Longitude { get; set; }
        [DataMember] public double? RemainingBattery { get; set; }
        [DataMember] public int? Duration { get; set; }
        [DataMember] public int? OutlierThresh { get; set; }
        [DataMember] public int? CNT2 { get; set; }
        [DataMember] public int? CNT3 { get; set; }
        [DataMember] public int? CNT4 { get; set; }
        [DataMember] public int? TH2 { get; set; }
        [DataMember] public int? TH3 { get; set; }
        [DataMember] public int? TH4 { get; set; }
        /// <summary>
        /// DataContractSerializer writes byte arrays as base64 text, so large recordings make large
        /// messages.
        /// </summary>
        [DataMember] public byte[] SoundData { get; set; }
        [DataMember] public byte[] RadioData { get; set; }
        [DataMember] public HistrogramDataTransfer[] Histograms { get; set; }
    }

    /// <summary>
    /// One timestamped set of histogram bins, carried as a byte array.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/")]
    public class HistrogramDataTransfer
    {
        [DataMember] public DateTime timestamp { get; set; }
        [DataMember] public byte[] bins { get; set; }
    }

    /// <summary>
    /// A deployment reading. Its members are non-nullable floats, so a missing value arrives as 0.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/")]
    public class DeploymentDataTransfer
    {
        [DataMember] public DateTime timestamp { get; set; }
        [DataMember] public float battery_remain { get; set; }
        [DataMember] public float battery_voltage { get; set; }
        [DataMember] public float latitude { get; set; }
        [DataMember] public float longitude { get; set; }
        [DataMember] public float temperature { get; set; }
    }

    /// <summary>
    /// Settings for one logger, sent through UploadConfig together with its serial.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/")]
    public class ConfigDataTransfer
    {
        [DataMember] public long duration { get; set; }
        [DataMember] public string name { get; set; }
        /// <summary>
        /// A byte, so only 0 to 255 seconds can be sent.
        /// </summary>
        [DataMember] public byte noiseSeconds { get; set; }
        [DataMember] public bool surveyMode { get; set; }
        [DataMember] public int Threshold { get; set; }
        [DataMember] public Guid user_id { get; set; }
        [DataMember] public EpcohConfigDataTransfer[] EpochConfigs { get; set; }
        [DataMember] public BroadcastConfigDataTransfer modemConfig { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/")]
    public class EpcohConfigDataTransfer
    {
        [DataMember] public DateTime startTime { get; set; }
    }

    /// <summary>
    /// Reporting settings for the logger's modem, nested in ConfigDataTransfer as modemConfig.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/")]
    public class BroadcastConfigDataTransfer
    {
        [DataMember] public string alarmPhone { get; set; }
        [DataMember] public string hostPhone { get; set; }
        /// <summary>
        /// Null when no first transmission time is given.
        /// </summary>
        [DataMember] public DateTime? firstTransmission { get; set; }
        [DataMember] public int period { get; set; }
        [DataMember] public TransmissionReportEnum type { get; set; }
        [DataMember] public int RetryAttempts { get; set; }
        [DataMember] public int RetryDelay { get; set; }
        [DataMember] public bool IsLeak { get; set; }
        [DataMember] public bool DiagnosticFailure { get; set; }
    }
}
