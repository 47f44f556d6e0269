/*
 * An observable collection whose changes are made on the given synchronisation context (the UI's),
 * synchronously: a caller on another thread sees its change as soon as the call returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Valmebex.MVVM
{
	public class ContextCollection<T> : ObservableCollection<T>
	{
		private readonly SynchronizationContext m_Context;

		public ContextCollection(SynchronizationContext context)
		{
			m_Context = context;
		}

		/// <summary>
		/// Adds the items, read on the calling thread, in one go on the context.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			List<T> list = items.ToList();
			Run(() =>
			{
				foreach (T item in list)
					base.InsertItem(Count, item);
			});
		}

		protected override void InsertItem(int index, T item)
		{
			Run(() => base.InsertItem(index, item));
		}

		protected override void ClearItems()
		{
			Run(() => base.ClearItems());
		}

		private void Run(Action action)
		{
			if (m_Context == null || m_Context == SynchronizationContext.Current)
				action();
			else
				m_Context.Send(s => action(), null);
		}
	}
}
