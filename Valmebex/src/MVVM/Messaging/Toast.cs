/*
 * A short notice shown to the user: the payload of the ShowToast message; its text is DisplayName.
 */
namespace Valmebex.MVVM.Messaging
{
	public class Toast : ViewModel
	{
	}
}
