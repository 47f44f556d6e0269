/*
 * Gives access to a synchronization context and a way to close the view.
 */
namespace Valmebex.SydeRex.Application
{

    public interface IShellView
    {
        System.Threading.SynchronizationContext Context { get; }
        void Close();
    }
}
