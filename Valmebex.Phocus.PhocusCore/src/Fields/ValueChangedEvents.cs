/*
 * Event argument types for field validation and value changes. ValueChangedEventsArgs takes the
 * old and new values as object and casts them to T. ValueChangingEventsArgs adds a settable
 * AllowChange flag that starts true. FieldValueChangedEventArgs keeps the values untyped, and
 * FieldsChangedEventArgs pairs a new and an old FieldBase.
 */
using System;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	public class FieldValidationArgs
	{
		public object NewValue { get; private set; }

		public FieldValidationArgs (object newValue)
		{
			NewValue = newValue;
		}
	}

	public class ValueChangedEventsArgs<T> : EventArgs
	{
		public T OldValue { get; private set; }

		public T NewValue { get; private set; }

		public FieldBase Field { get; private set; }

		public bool IsParsing { get; private set; }

		public ValueChangedEventsArgs (FieldBase sender, object oldValue, object newValue, bool isParsing)
		{
			IsParsing = isParsing;

			Type t = typeof(T);

			// Null can only be cast to T when T is a reference type or a Nullable<>. For other
			// value types a null value is skipped and the property stays default(T), so T = int
			// with a null oldValue gives OldValue 0 instead of a NullReferenceException.
			bool IsT_Nullable = !t.IsValueType;
			if (t.IsGenericType && t.GetGenericTypeDefinition ().Equals (typeof(Nullable<>)))
				IsT_Nullable = true;

			if (oldValue != null || IsT_Nullable)
				OldValue = (T)oldValue;

			if (newValue != null || IsT_Nullable)
				NewValue = (T)newValue;

			Field = sender;
		}
	}

	public class ValueChangingEventsArgs<T> : ValueChangedEventsArgs<T>
	{
		public bool AllowChange { get; set; }

		public ValueChangingEventsArgs (FieldBase sender, object oldValue, object newValue, bool isParsing)
			: base (sender, oldValue, newValue, isParsing)
		{
			AllowChange = true;
		}
	}

	public class FieldsChangedEventArgs : EventArgs
	{
		public FieldBase NewField { get; private set; }

		public FieldBase OldField { get; private set; }

		public FieldsChangedEventArgs (FieldBase newField, FieldBase oldField)
		{
			NewField = newField;
			OldField = oldField;
		}
	}

	public class FieldValueChangedEventArgs : EventArgs
	{
		public FieldBase ChangedField { get; private set; }

		public object NewValue { get; private set; }

		public object OldValue { get; private set; }

		/// <summary>
		/// Takes the new value before the old one, the reverse of the ValueChangedEventsArgs
		/// argument order.
		/// </summary>
		public FieldValueChangedEventArgs (FieldBase changedField, object newValue, object oldValue)
		{
			ChangedField = changedField;
			NewValue = newValue;
			OldValue = oldValue;
		}
	}
}
