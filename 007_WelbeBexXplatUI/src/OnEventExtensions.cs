/*
 * Subscribes callbacks to an object's events, found by reflection, and returns an IDisposable that
 * unsubscribes them. For a specific EventArgs type, it picks the first event whose handler type
 * has that type as a generic argument; for plain EventArgs, it picks the event declared deepest in
 * the emitter's class hierarchy. The fluent selector either attaches at once with Do, or stores a
 * transformed action with Perform, which With then wraps in a delegate type the caller builds.
 * Each disposer removes its handler on the first Dispose and does nothing on later calls.
 */
using System;
using System.Linq;
using System.Reflection;

namespace WelbeBex.Xplat.UI;

#pragma warning disable CA2000 // Dispose objects before losing scope

internal static class OnEventExtensions
{
	/// <summary>
	/// Counts the type itself and each of its base types, so object yields 1 and a direct subclass
	/// of object yields 2.
	/// </summary>
	internal static int GetInheritanceDepth(Type type)
	{
		var depth = 0;
		for (var current = type; current != null; current = current.BaseType)
		{
			depth++;
		}

		return depth;
	}

	public static IDisposable OnEvent<TEventArgs>(this object emitter, Action<object, TEventArgs> action)
		where TEventArgs : EventArgs
	{
		// Plain EventArgs is never a generic argument of an event handler type, so it takes the
		// depth-based lookup, which accepts any event and prefers the one declared in the most
		// derived class.
		if ((typeof(TEventArgs).Equals(typeof(EventArgs)) ? GetEventInfo(emitter) : GetEventInfo<TEventArgs>(emitter))
			is { } foundEventHandler)
		{
			return CreateEventHandlerAndAttach(emitter, foundEventHandler, action);
		}

		throw new ArgumentException($"OnEvent(): {emitter?.GetType().Name ?? "(object is null)"} does not have any events that emit {typeof(TEventArgs).Name}");
	}

	public static OnEventArgsSelector<TEventArgs> OnEvent<TEventArgs>(this object emitter)
		where TEventArgs : EventArgs
	{
		return new OnEventArgsSelector<TEventArgs>(emitter);
	}

	public class OnEventArgsSelector<TEventArgs> where TEventArgs : EventArgs
	{
		private readonly object emitter;

		public OnEventArgsSelector(object emitter)
		{
			this.emitter = emitter;
		}

		private Action<object, TEventArgs>? transformedAction = null;

		/// <summary>
		/// Perform must run first. With then picks the event by declaring depth alone, whatever
		/// TEventArgs is, and lets func build a delegate of the event's own handler type from the
		/// stored action.
		/// </summary>
		public IDisposable With<TEventHandler>(Func<Action<object, TEventArgs>, TEventHandler> func)
			where TEventHandler : Delegate
		{
			if (transformedAction is null)
			{
				throw new InvalidOperationException("WithHandler must be called after Do()!");
			}

			if (GetEventInfo(emitter) is { } foundEventHandler)
			{
				var passedHandler = func(transformedAction);
				foundEventHandler.AddEventHandler(emitter, passedHandler);

				// The disposer captures the exact delegate instance because RemoveEventHandler
				// needs the same delegate that was added.
				return new ObservingDisposer(() =>
				{
					foundEventHandler.RemoveEventHandler(emitter, passedHandler);
				});
			}

			throw new ArgumentException($"OnEvent.Do(): {emitter?.GetType().Name ?? "(object is null)"} does not have any events that emit {typeof(TEventArgs).Name}");
		}

		public OnEventArgsSelector<TEventArgs> Perform<TEventProperty>(Func<TEventArgs, TEventProperty> selector, Action<object, TEventProperty> action)
		{
			// Each Perform call replaces the stored action instead of combining with it, so only
			// the last one reaches With.
			transformedAction = (obj, args) => action(obj, selector(args));
			return this;
		}

		public OnEventArgsSelector<TEventArgs> Perform<TEventProperty>(Func<TEventArgs, TEventProperty> selector, Action<TEventProperty> action)
		{
			transformedAction = (obj, args) => action(selector(args));
			return this;
		}

		public OnEventArgsSelector<TEventArgs> Perform(Action action)
		{
			transformedAction = (obj, args) => action();
			return this;
		}

		/// <summary>
		/// Unlike With, Do attaches at once and ignores any action stored by Perform.
		/// </summary>
		public IDisposable Do<TEventProperty>(Func<TEventArgs, TEventProperty> selector, Action<object, TEventProperty> action)
		{
			if ((typeof(TEventArgs).Equals(typeof(EventArgs)) ? GetEventInfo(emitter) : GetEventInfo<TEventArgs>(emitter))
				is { } foundEventHandler)
			{
				var a = new Action<object, TEventArgs>((obj, args) => action(obj, selector(args)));

				return CreateEventHandlerAndAttach(emitter, foundEventHandler, a);
			}

			throw new ArgumentException($"OnEvent.Do(): {emitter?.GetType().Name ?? "(object is null)"} does not have any events that emit {typeof(TEventArgs).Name}");
		}

		public IDisposable Do<TEventProperty>(Func<TEventArgs, TEventProperty> selector, Action<TEventProperty> action)
		{
			if ((typeof(TEventArgs).Equals(typeof(EventArgs)) ? GetEventInfo(emitter) : GetEventInfo<TEventArgs>(emitter))
				is { } foundEventHandler)
			{
				var a = new Action<object, TEventArgs>((obj, args) => action(selector(args)));

				return CreateEventHandlerAndAttach(emitter, foundEventHandler, a);
			}

			throw new ArgumentException($"OnEvent.Do(): {emitter?.GetType().Name ?? "(object is null)"} does not have any events that emit {typeof(TEventArgs).Name}");
		}

		public IDisposable Do(Action action)
		{
			if ((typeof(TEventArgs).Equals(typeof(EventArgs)) ? GetEventInfo(emitter) : GetEventInfo<TEventArgs>(emitter))
				is { } foundEventHandler)
			{
				var a = new Action<object, TEventArgs>((obj, args) => action());

				return CreateEventHandlerAndAttach(emitter, foundEventHandler, a);
			}

			throw new ArgumentException($"OnEvent.Do(): {emitter?.GetType().Name ?? "(object is null)"} does not have any events that emit {typeof(TEventArgs).Name}");
		}
	}

	private static EventInfo? GetEventInfo<TEventArgs>(object? emitter)
	{
		if (emitter is null)
		{
			return null;
		}

		// Only events whose handler type has TEventArgs as a generic argument, such as
		// EventHandler<TEventArgs>, can match; if several match, the first one returned by
		// GetEvents is used.
		return emitter.GetType().GetEvents().FirstOrDefault(info =>
						info.EventHandlerType.GenericTypeArguments.Any(t =>
					t == typeof(TEventArgs)));
	}

	private static EventInfo? GetEventInfo(object? emitter)
	{
		if (emitter is null)
		{
			return null;
		}

		// Returns null when the type has no public events, which the callers turn into an
		// ArgumentException.
		return emitter.GetType().GetEvents().OrderByDescending(info => GetInheritanceDepth(info.DeclaringType)).FirstOrDefault();
	}

	private static IDisposable CreateEventHandlerAndAttach<TEventArgs>(object emitter, EventInfo eventInfo, Action<object, TEventArgs> action)
	{
		// AddEventHandler needs a delegate of the event's handler type, so plain EventArgs gets a
		// non-generic EventHandler and every other type gets EventHandler<TEventArgs>.
		if (typeof(TEventArgs).Equals(typeof(EventArgs)))
		{
			var nonGenericEventHandler = new EventHandler(action as Action<object, EventArgs>);
			eventInfo.AddEventHandler(emitter, nonGenericEventHandler);

			return new ObservingDisposer(() => eventInfo.RemoveEventHandler(emitter, nonGenericEventHandler));
		}
		else
		{
			var eventHandler = new EventHandler<TEventArgs>(action);
			eventInfo.AddEventHandler(emitter, eventHandler);

			return new ObservingDisposer(() => eventInfo.RemoveEventHandler(emitter, eventHandler));
		}
	}

	internal class ObservingDisposer : IDisposable
	{
		private Action? unsubscriber;

		public ObservingDisposer(Action unsubscriber)
		{
			this.unsubscriber = unsubscriber;
		}

		public void Dispose()
		{
			// Clearing the action after the first call makes later Dispose calls do nothing.
			if (unsubscriber is { } a)
			{
				a();
			}

			unsubscriber = null;
		}
	}
}
