/*
 * Navigates between pages by posting its key with the page, once the page agrees (PreNavigate).
 */
using System.Collections.Generic;

namespace Valmebex.MVVM.Messaging
{
	/// <summary>
	/// A page that can refuse to be navigated to.
	/// </summary>
	public interface INavigable
	{
		bool PreNavigate();
	}

	public class NavigationService<T> where T : INavigable
	{
		private readonly object m_Key;
		private readonly Stack<T> m_History = new Stack<T>();

		public NavigationService(object key)
		{
			m_Key = key;
		}

		public void NavigateTo(T page, bool addToHistory)
		{
			if (!page.PreNavigate())
				return;
			if (addToHistory)
				m_History.Push(page);
			Mediator.PostMessage(m_Key, page);
		}
	}
}
