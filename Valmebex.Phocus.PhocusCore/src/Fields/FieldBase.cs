namespace Valmebex.Phocus.PhocusCore.Fields
{
	public abstract class FieldBase
	{
		public FieldPriority Priority { get; set; }

		public bool IsChanged { get { return OnHasChanges (); } }

		// Untyped access to the value, so that a parse that is not committed can be rolled back.
		internal abstract object UntypedValue { get; set; }

		public override string ToString ()
		{
			return OnToString ();
		}

		public string ToString (bool changesOnly)
		{
			return (changesOnly && !IsChanged) ? "" : OnToString ();
		}

		public bool Parse (string text)
		{
			return OnParse (text);
		}

		public abstract void AcceptChanges ();

		protected abstract bool OnHasChanges ();

		protected abstract string OnToString ();

		protected abstract bool OnParse (string text);
	}
}
