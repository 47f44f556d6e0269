/*
 * Base of every bindable object: raises PropertyChanged with the name of the property given as a lambda.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Valmebex.MVVM
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the member named by the lambda, e.g. OnPropertyChanged(() => Name).
		/// </summary>
		protected void OnPropertyChanged<T>(Expression<Func<T>> property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
		}
	}
}
