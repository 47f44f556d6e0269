/*
 * Kinds of record content; SymphonieRecord is another name for Deployment.
 */
namespace Valmebex.Phocus.PhocusCore.Data
{
    public enum RecContent
    {
        Unknown,
        Log,
        Deployment,
        SymphonieRecord = Deployment
    }
}
