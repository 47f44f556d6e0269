/*
 * Delivers messages by key to the methods marked [MediatorMessageSink(key)] of registered view models.
 * Registration is weak, so a view model that is no longer used stops receiving. Delivery runs on a
 * thread-pool thread, one message at a time in the order posted, and never blocks the poster: posters
 * may hold locks (Device posts under its ReaderWriterLockSlim) that a sink needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Valmebex.MVVM.Messaging
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MediatorMessageSinkAttribute : Attribute
	{
		public MediatorMessageSinkAttribute(object messageKey)
		{
			MessageKey = messageKey;
		}

		public object MessageKey { get; private set; }
	}

	public static class Mediator
	{
		private static readonly object m_Lock = new object();
		private static readonly List<WeakReference> m_Targets = new List<WeakReference>();
		private static readonly Dictionary<Type, MethodInfo[]> m_Sinks = new Dictionary<Type, MethodInfo[]>();
		private static readonly Queue<Action> m_Pending = new Queue<Action>();
		private static bool m_Delivering;

		internal static void Register(object target)
		{
			lock (m_Lock)
			{
				if (SinksOf(target.GetType()).Length > 0)
					m_Targets.Add(new WeakReference(target));
			}
		}

		public static void PostMessage(object key)
		{
			PostMessage(key, null);
		}

		public static void PostMessage<T>(object key, T arg)
		{
			PostMessage(key, (object)arg);
		}

		public static void PostMessage(object key, object arg)
		{
			lock (m_Lock)
			{
				m_Targets.RemoveAll(w => !w.IsAlive);
				foreach (WeakReference w in m_Targets)
				{
					object target = w.Target;
					if (target == null)
						continue;
					foreach (MethodInfo sink in SinksOf(target.GetType()).Where(m => Equals(m.GetCustomAttribute<MediatorMessageSinkAttribute>().MessageKey, key)))
						m_Pending.Enqueue(() => sink.Invoke(target, sink.GetParameters().Length == 0 ? null : new[] { arg }));
				}
				if (m_Pending.Count > 0 && !m_Delivering)
				{
					m_Delivering = true;
					ThreadPool.QueueUserWorkItem(s => Deliver());
				}
			}
		}

		private static void Deliver()
		{
			while (true)
			{
				Action next;
				lock (m_Lock)
				{
					if (m_Pending.Count == 0)
					{
						m_Delivering = false;
						return;
					}
					next = m_Pending.Dequeue();
				}
				try { next(); }
				catch (Exception ex) { Utilities.Log.Error("Mediator", "A message sink failed", ex); }
			}
		}

		/// <summary>
		/// The sink methods of a type and its bases, public or not (called under m_Lock).
		/// </summary>
		private static MethodInfo[] SinksOf(Type type)
		{
			MethodInfo[] sinks;
			if (!m_Sinks.TryGetValue(type, out sinks))
			{
				List<MethodInfo> found = new List<MethodInfo>();
				for (Type t = type; t != null; t = t.BaseType)
					found.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.IsDefined(typeof(MediatorMessageSinkAttribute), false)));
				m_Sinks[type] = sinks = found.ToArray();
			}
			return sinks;
		}
	}
}
