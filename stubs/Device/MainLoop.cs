// Stands in for Android's UI thread and its Looper: one thread runs the app's posts, awaits and timers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading;

namespace BrireRel.Droid
{
	/// <summary>
	/// A single-threaded loop and the SynchronizationContext on it, so the app's awaits resume on it.
	/// Timers run on a clock of their own that moves only through Wait, so they fire in order and
	/// the same way each run.
	/// </summary>
	public sealed class MainLoop : SynchronizationContext
	{
		readonly object _lock = new object();
		readonly Queue<Action> _queue = new Queue<Action>();
		readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
		readonly List<(TimeSpan Due, long Seq, TimeSpan Interval, Func<bool> Callback)> _timers = new List<(TimeSpan, long, TimeSpan, Func<bool>)>();
		long _seq;
		int _operations;
		Thread _thread;

		/// <summary>The phone's clock for timers: the time passed through Wait.</summary>
		public TimeSpan Now { get; private set; }
		/// <summary>Told of each exception the app's work lets out (on a phone: a crash).</summary>
		public Action<Exception> Crashed;
		/// <summary>Runs after each piece of work, e.g. to bring the screen up to date.</summary>
		public Action AfterEach;
		/// <summary>True while the app waits for the user (an alert), so its pending async work is not waited for.</summary>
		public Func<bool> WaitsForUser = () => false;

		public bool IsInvokeRequired => _thread != null && Thread.CurrentThread != _thread;

		public void Post(Action action)
		{
			lock (_lock)
				_queue.Enqueue(action);
			_signal.Release();
		}

		public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (!IsInvokeRequired) { d(state); return; }
			using (var done = new ManualResetEventSlim())
			{
				Post(() => { try { d(state); } finally { done.Set(); } });
				done.Wait();
			}
		}

		public override SynchronizationContext CreateCopy() => this;

		// async void methods report their start and end here, so the loop knows they are still running.
		public override void OperationStarted() => Interlocked.Increment(ref _operations);
		public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			lock (_lock)
				_timers.Add((Now + interval, _seq++, interval, callback));
		}

		/// <summary>
		/// Runs posted work until the app is idle: nothing queued, no HTTP request in flight and no
		/// async handler still running (unless it waits for the user), for a short quiet period.
		/// </summary>
		public void RunUntilIdle()
		{
			var previous = Current;
			_thread = Thread.CurrentThread;
			SetSynchronizationContext(this);
			try
			{
				var lastActivity = Stopwatch.StartNew();
				// Work the app started on the thread pool (Task.Factory.StartNew) counts as running too, queued or begun.
				int pool = PoolBusy();
				while (true)
				{
					while (TryDequeue(out var action))
					{
						Execute(action);
						lastActivity.Restart();
					}
					if (_signal.Wait(50))
						continue;
					bool http = HttpWatch.InFlight > 0;
					bool busy = http || PoolBusy() > pool || ThreadPool.PendingWorkItemCount > 0 || (Volatile.Read(ref _operations) > 0 && !WaitsForUser());
					// Give up waiting after a request's time-out, or after 5 s of an async handler doing nothing.
					if (!busy || lastActivity.Elapsed > TimeSpan.FromSeconds(http ? 35 : 5))
						break;
				}
			}
			finally
			{
				SetSynchronizationContext(previous);
			}
		}

		static int PoolBusy()
		{
			ThreadPool.GetMaxThreads(out var max, out _);
			ThreadPool.GetAvailableThreads(out var free, out _);
			return max - free;
		}

		/// <summary>Lets time pass: timers due within it fire in order, each followed by the work it causes.</summary>
		public void Wait(TimeSpan span)
		{
			var end = Now + span;
			RunUntilIdle();
			while (true)
			{
				(TimeSpan Due, long Seq, TimeSpan Interval, Func<bool> Callback) next;
				lock (_lock)
				{
					int i = -1;
					for (int k = 0; k < _timers.Count; k++)
						if (_timers[k].Due <= end && (i < 0 || _timers[k].Due < _timers[i].Due || (_timers[k].Due == _timers[i].Due && _timers[k].Seq < _timers[i].Seq)))
							i = k;
					if (i < 0) break;
					next = _timers[i];
					_timers.RemoveAt(i);
					Now = next.Due;
				}
				Post(() =>
				{
					if (next.Callback())
						lock (_lock)
							_timers.Add((Now + next.Interval, _seq++, next.Interval, next.Callback));
				});
				RunUntilIdle();
			}
			Now = end;
		}

		bool TryDequeue(out Action action)
		{
			lock (_lock)
			{
				action = _queue.Count > 0 ? _queue.Dequeue() : null;
				return action != null;
			}
		}

		void Execute(Action action)
		{
			try { action(); }
			catch (Exception e) { if (Crashed == null) throw; Crashed(e); }
			try { AfterEach?.Invoke(); }
			catch (Exception e) { if (Crashed == null) throw; Crashed(e); }
		}
	}

	/// <summary>Counts the HTTP requests in flight in this process, from HttpClient's telemetry (told on the calling thread).</summary>
	sealed class HttpWatch : EventListener
	{
		static int s_inFlight;
		static HttpWatch s_listener;

		public static int InFlight => Volatile.Read(ref s_inFlight);

		public static void Start()
		{
			if (s_listener == null) s_listener = new HttpWatch();
		}

		protected override void OnEventSourceCreated(EventSource source)
		{
			if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
		}

		protected override void OnEventWritten(EventWrittenEventArgs e)
		{
			if (e.EventName == "RequestStart") Interlocked.Increment(ref s_inFlight);
			else if (e.EventName == "RequestStop") Interlocked.Decrement(ref s_inFlight);
		}
	}
}
