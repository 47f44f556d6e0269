/*
 * Typed value of a device field that tracks changes against the value last accepted. An optional
 * validation callback can veto writes through Value. UntypedValue bypasses the callback, so a
 * rollback always restores the old value.
 */
using System.Collections.Generic;

namespace Valmebex.Phocus.PhocusCore.Fields
{
	public abstract class Field<T> : FieldBase
	{
		T m_Value;

		readonly FieldValidationCallback m_ValidationCallback;

		protected Field ()
		{
		}

		protected Field (FieldValidationCallback validationCallback)
		{
			m_ValidationCallback = validationCallback;
		}

		public T Value {
			get { return m_Value; }
			set {
				// A value the callback rejects is dropped silently, and the old value stays.
				if (m_ValidationCallback == null || m_ValidationCallback (this, new FieldValidationArgs (value)))
					m_Value = value;
			}
		}

		public T OriginalValue { get; private set; }

		internal override object UntypedValue {
			get { return m_Value; }
			set { m_Value = (T)value; }
		}

		public override void AcceptChanges ()
		{
			OriginalValue = Value;
		}

		protected override bool OnHasChanges ()
		{
			// OriginalValue is default(T) until AcceptChanges first runs, so a field set before
			// that counts as changed.
			return !EqualityComparer<T>.Default.Equals (Value, OriginalValue);
		}
	}
}
