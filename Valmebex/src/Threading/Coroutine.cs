/*
 * Runs a chain of subroutines one after another. The enumerator is advanced on a synchronisation
 * context, each yielded subroutine runs its action on the thread pool, and its Completed event
 * advances the chain to the next one. Only one step is in flight at a time, and the chain ends
 * when MoveNext returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Valmebex.Threading
{
	/// <summary>
	/// Encapsulates an action to be used asynchronously in the co-routine framework.
	/// </summary>
	class Subroutine : ISubroutine
	{
		public event EventHandler Completed;

		private Action m_Action = null;

		public Subroutine(Action action)
		{
			m_Action = action;
		}

		public bool IsSynchronised { get; set; }
		public SynchronizationContext SyncContext { get; set; }

		public void Execute()
		{
			m_Action();
			if (Completed != null)
				Completed(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A static factory that returns useful methods to execute <see cref="IEnumerator{ISubroutine}"/>.
	/// </summary>
	public class Coroutine
	{
		public static void Start(IEnumerator<ISubroutine> subroutines)
		{
			Start(subroutines, SynchronizationContext.Current);
		}

		public static void Start(IEnumerator<ISubroutine> subroutines, SynchronizationContext context)
		{
			new CoroutineWorker(subroutines, context).Enumerate();
		}

		/// <summary>
		/// Get(action, null) leaves SyncContext null, so a synchronised subroutine made here
		/// advances on the worker's default context.
		/// </summary>
		public static ISubroutine Get(Action action, bool synchronise = true)
		{
			Subroutine sr = Get(action, null) as Subroutine;
			sr.IsSynchronised = synchronise;
			return sr;
		}

		public static ISubroutine Get(Action action, SynchronizationContext syncContext)
		{
			return new Subroutine(action) { IsSynchronised = syncContext != null, SyncContext = syncContext };
		}
	}

	/// <summary>
	/// A worker that executes <see cref="IEnumerator{ISubroutine}"/>.
	/// </summary>
    class CoroutineWorker
    {
		public CoroutineWorker(IEnumerator<ISubroutine> enumerator)
			: this(enumerator, SynchronizationContext.Current)
		{
			m_Enumerator = enumerator;
		}

		private IEnumerator<ISubroutine> m_Enumerator = null;
		private SynchronizationContext m_DefaultSyncContext = null;

        public CoroutineWorker(IEnumerator<ISubroutine> enumerator, SynchronizationContext defaultContext)
        {
			m_Enumerator = enumerator;
			m_DefaultSyncContext = defaultContext;
        }

		public void Enumerate()
		{
			ExecuteNext(null, EventArgs.Empty);
		}

		private void ExecuteNext(object sender, EventArgs args)
		{
			// A null sender means the chain is starting, so the default context is used and
			// advancing is treated as synchronised.
			SynchronizationContext synccontext = m_DefaultSyncContext;
			bool issynchronised = true;

			if (sender is ISubroutine)
			{
				ISubroutine syncSub = (ISubroutine)sender;
				// Unsubscribing keeps a subroutine that is yielded again from advancing the chain
				// twice.
				syncSub.Completed -= ExecuteNext;

				if (syncSub.SyncContext != null)
					synccontext = syncSub.SyncContext;

				issynchronised = (sender as Subroutine)?.IsSynchronised ?? true;
			}

			bool hasNext = false;
			SendOrPostCallback sendOrPost = p => { hasNext = m_Enumerator.MoveNext(); };
	
			// MoveNext runs through Send when the step is synchronised and there is a context.
			// Otherwise it runs directly on the calling thread, which after the first step is the
			// thread-pool thread that ran the previous action.
			if (issynchronised && synccontext != null)
			{
				synccontext.Send(sendOrPost, null);
			}
			else
				sendOrPost(null);

			if (hasNext)
			{
				m_Enumerator.Current.Completed += ExecuteNext;
				ThreadPool.QueueUserWorkItem(p => m_Enumerator.Current.Execute());
			}
		}
    }
}
