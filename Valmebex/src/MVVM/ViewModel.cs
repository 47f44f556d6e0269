/*
 * A view model with a display name. Each instance registers (weakly) with the Mediator when created,
 * so its [MediatorMessageSink] methods receive messages while it is alive.
 */
using System;
using Valmebex.MVVM.Messaging;

namespace Valmebex.MVVM
{
	public abstract class ViewModel : ViewModelBase
	{
		private string m_DisplayName;

		/// <summary>
		/// Raised by Close for whoever shows this view model.
		/// </summary>
		public event EventHandler RequestClose;

		protected ViewModel()
		{
			Mediator.Register(this);
		}

		public virtual string DisplayName
		{
			get { return m_DisplayName; }
			set
			{
				m_DisplayName = value;
				OnPropertyChanged(() => DisplayName);
			}
		}

		/// <summary>
		/// Asks whoever shows this view model to close it.
		/// </summary>
		public void Close()
		{
			RequestClose?.Invoke(this, EventArgs.Empty);
		}
	}
}
