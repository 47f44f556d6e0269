namespace Valmebex.Phocus.PhocusCore.Data
{
    /// <summary>
    /// The modem (cell) readings of a logger record.
    /// </summary>
    public class LogModem
    {
        public int? BCCH { get; set; }
        public int? CellID { get; set; }
        public int RSSI { get; set; }
        public int? BSIC { get; set; }
        public int? LAC { get; set; }
        public int? MCC { get; set; }
        public int? MNC { get; set; }
        public int? BER { get; set; }
        public RecStatus Status { get; set; }
    }
}
