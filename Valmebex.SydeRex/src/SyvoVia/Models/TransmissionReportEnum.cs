/*
 * Stores each transmission report kind as its letter's character code.
 */
namespace SyvoVia.Models
{
    public enum TransmissionReportEnum
    {
        None = 'N',
        Periodic = 'P',
        Monthly = 'M',
    }
}
