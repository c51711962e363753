/*
 * Defers callbacks until a time passes, a condition holds or a readiness signal fires. Timer
 * callbacks run off the main thread, so they only queue their action under a lock; Events.Update
 * must be called regularly to run queued timed actions and poll pending predicates on the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;


namespace Mellarel.Global
{
	public class Events
	{
		private static bool hasEvent;
		private static readonly object timedEventsLock = new object();
		private static Action timedEvents = DoAction;
		private static List<PredicatedEvent> predicatedEvents;


		public class AsynchronousEvent
		{
			private Action allActions = DoAction;
			private bool EventReady { get; set; }

			public void SetEventReady(bool b = true)
			{
				var b2 = EventReady != b;
				// Assigns then tests: becoming ready runs every queued action, and the queue is
				// emptied only when the state actually changed, so later Do calls run immediately
				// instead of queuing.
				if(EventReady = b) {
					allActions();
					if(b2)
						allActions = DoAction;
				}
			}

			public void Do(Action a)
			{
				if(EventReady)
					a();
				else
					RecordAction(a);
			}

			private void RecordAction(Action a)
			{
				allActions += a;
			}
		}

		public static AsynchronousEvent OnFirstLoad = new AsynchronousEvent();
		public static AsynchronousEvent OnLocalizationReady = new AsynchronousEvent();

		public static void Update()
		{
			CheckTimedEvents();
			CheckPredicatedEvents();
		}

		private static void CheckTimedEvents()
		{
			Action toRun = null;
			// The delegate is swapped out under the lock and invoked outside it, so actions queued
			// while it runs wait for the next Update.
			lock(timedEventsLock) {
				if(hasEvent) {
					toRun = timedEvents;
					timedEvents = DoAction;
					hasEvent = false;
				}
			}
			if(toRun != null)
				toRun();
		}

		private static void CheckPredicatedEvents()
		{
			if(predicatedEvents != null) {
				if(predicatedEvents.Count > 0) {
					// Matches are collected before removal so the pending list is not changed
					// while being searched.
					var trigger = predicatedEvents.FindAll((PredicatedEvent e) => {
						return e.Check();
					});
					if(trigger.Count > 0) {
						foreach(PredicatedEvent e in trigger) {
							e.TriggerAction();
							predicatedEvents.Remove(e);
						}
					}
				}
			}
		}

		public class TimeEvent
		{
			private Action action;

			public TimeEvent(Action a, float toWait)
			{
				action = a;
				Timer timer = null;
				timer = new Timer((o) => {
					TriggerAction();
					timer.Dispose();
				}, null, (int)(toWait * 1000), Timeout.Infinite);
			}

			internal virtual void TriggerAction()
			{
				AddTimedEvent(action);
			}
		}

		public class AbortableTimeEvent : TimeEvent
		{
			private Action onAbort;
			private bool aborted;

			public AbortableTimeEvent(Action onSuccess, float toWait) : this(onSuccess, null, toWait)
			{
			}

			public AbortableTimeEvent(Action onSuccess, Action onAbort, float toWait) : base(onSuccess, toWait)
			{
				this.onAbort = onAbort;
			}

			public void Abort()
			{
				if(onAbort != null)
					onAbort();
				aborted = true;
			}

			internal override void TriggerAction()
			{
				// Clearing onAbort means a later Abort no longer calls it; an already aborted
				// event queues nothing.
				onAbort = null;
				if(!aborted)
					base.TriggerAction();
			}
		}

		public class PredicatedEvent
		{
			protected Action action;
			private Func<bool> predicate;

			public PredicatedEvent(Func<bool> match, Action a)
			{
				predicate = match;
				action = a;
				// A predicate already true runs the action at once and the event is never
				// registered.
				if(Check())
					TriggerAction();
				else {
					if(predicatedEvents == null)
						predicatedEvents = new List<PredicatedEvent>();
					predicatedEvents.Add(this);
				}
			}

			internal virtual void TriggerAction()
			{
				action();
				// Replaced by the empty action so a second trigger does nothing.
				action = DoAction;
			}

			internal bool Check()
			{
				return predicate();
			}
		}

		public class AbortablePredicatedEvent : PredicatedEvent
		{
			private Action onAbort = null;
			private bool triggered = false;

			public AbortablePredicatedEvent(Func<bool> match, Action onSuccess, Action onAbort = null, float autoAbortTime = 0) : base(match, onSuccess)
			{
				// Field initializers run before the base constructor, whose virtual TriggerAction
				// call may set triggered; then onAbort is dropped because the action already ran.
				if(!triggered)
					this.onAbort = onAbort;
				// Any non-zero time, negative included, schedules Abort after its absolute value
				// in seconds.
				if(autoAbortTime != 0)
					new TimeEvent(Abort, Math.Abs(autoAbortTime));
			}

			internal override void TriggerAction()
			{
				base.TriggerAction();
				triggered = true;
				onAbort = null;
			}

			public void Abort()
			{
				action = DoAction;
				if(onAbort != null)
					onAbort();
				onAbort = null;
                if (predicatedEvents != null)
				    predicatedEvents.Remove(this);
			}
		}

		private static void AddTimedEvent(Action a)
		{
			lock(timedEventsLock) {
				timedEvents += a;
				hasEvent = true;
			}
		}

		private static void DoAction()
		{
		}
	}
}
