// Stands in for System.Windows.Interactivity.Behavior<T> (Blend SDK, not served here): attaches to one object.
using System;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject obj)
        {
            // Attaching a second time throws here even when obj is the object already held,
            // whereas the Blend SDK Behavior<T> ignores a repeat Attach to the same object.
            if (AssociatedObject != null) throw new InvalidOperationException("Behavior is already attached.");
            AssociatedObject = (T)obj;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }
}
