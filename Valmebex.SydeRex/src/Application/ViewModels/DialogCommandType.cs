/*
 * Lists dialog commands: accept, cancel, next, previous, or unknown.
 */
namespace Valmebex.SydeRex.Application.ViewModels
{
    public enum DialogCommandType
    {
        Accept, Cancel, Next, Previous, Unknown
    }
}
