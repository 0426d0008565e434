/*
 * Runs a subclass's Execute over and over on its own thread, while Start, Stop, Suspend and Resume
 * move a shared state between Idle, Running and Suspended under one lock. Execute returns a pause
 * in milliseconds, which is waited on the cancellation handle so that Stop can cut it short. An
 * optional count limits the passes, and suspended passes don't use it up. Exceptions from Execute
 * clear Flawless and go to the optional message control, which can end the application. Whenever
 * the loop ends, state goes back to Idle so Start can be called again.
 */
using System;
using System.Threading;
using Selmetra.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization;

public abstract class ThreadLoop : IThreadLoop, IDentifialble
{
	// ReSharper disable once MemberCanBePrivate.Global
	protected readonly ILogger Logger;
	/// <summary>
	/// Volatile because the loop thread reads it on every pass without the lock, while other
	/// threads change it under starterLock.
	/// </summary>
	private volatile ThreadLoopState state = ThreadLoopState.Idle;
	private readonly ThreadPriority priority;
	private Thread? thread;
	private readonly object starterLock = new object();
	private CancellationTokenSource? threadCancel;
	private readonly IMessageControl messageControl;
	/// <summary>
	/// Passes still allowed, where null means unlimited; Start sets it and the loop thread counts
	/// it down.
	/// </summary>
	private int? numberOfExecutions = null;

	/// <summary>
	/// messageControl may be null, and then exceptions from Execute are only logged and the loop
	/// goes on.
	/// </summary>
	protected ThreadLoop(string identification, ThreadPriority priority, IMessageControl messageControl = null)
	{
		Assert.NotNullOrEmpty(identification, "Identification not specified");
		this.Logger = TORRAFEN.Logger.Log.ForContext("SourceContext", identification);
		this.Identification = identification;
		Flawless = true;
		this.priority = priority;
		this.messageControl = messageControl;
		this.Logger.Debug("thread loop " + identification + " created");
	}

	public ThreadLoopState State => this.state;

	public string Identification { get; }

	public bool Flawless { get; set; }

	/// <summary>
	/// The result is the pause in milliseconds before the next pass; zero or less starts the next
	/// pass at once.
	/// </summary>
	protected abstract int Execute();

	/// <summary>
	/// Stop calls this while holding starterLock and before it signals the token, so an Execute
	/// that is still working can be told to end.
	/// </summary>
	protected abstract void CancelExecute();

	public virtual int Start(int? numberOfExecutions = null)
	{
		// A null count compares false here and passes as unlimited; 0 and negative counts throw.
		if (numberOfExecutions <= 0)
		{
			throw new ArgumentOutOfRangeException();
		}

		lock (starterLock)
		{
			switch (state)
			{
			// these states don't make sense to start, although 'stop' is harmless
			case ThreadLoopState.Running:
			case ThreadLoopState.Suspended:
			{
				string message = $"can't start in {state} state";
				Logger.Error(message);
				throw new SmartException(message, this);
			}
			case ThreadLoopState.Idle:
			{
				this.numberOfExecutions = numberOfExecutions;
				
				// just to make sure, sequence is irrelevant
				Interlocked.Exchange(ref this.threadCancel, new CancellationTokenSource())?.Dispose();
				
				this.thread = new Thread(this.Loop)
				{
					Name = this.Identification,
					Priority = this.priority,
				};
				Logger.Debug($"managed thread [{thread.ManagedThreadId}-{thread.Name}] created");
				// Set before the thread starts, because a first pass that saw Idle would throw.
				this.state = ThreadLoopState.Running;
				this.thread.Start();
				return this.thread.ManagedThreadId;
			}
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}

	public virtual void Stop()
	{
		// The caption is built before the lock, so the thread id may be "?" if no thread was ever
		// started.
		string caption = "stop thread " + GetLoopThreadIdOrDefault("?") + "-" + this.Identification;
		this.Logger.Debug(caption + " started");
		lock (this.starterLock)
		{
			switch (this.state)
			{
			// idle is harmless, too
			case ThreadLoopState.Idle:
				break;
			case ThreadLoopState.Running:
			case ThreadLoopState.Suspended:
				CancelExecute();
				// Cancelling ends the loop's while condition and wakes any WaitOne on the token's
				// handle, so the Join below does not sit out a long pause.
				this.threadCancel!.Cancel();
				//wait until loop will actually exit
				if (!this.thread!.Join(TimeSpan.FromSeconds(5)))
				{
					// After the timeout Stop returns anyway; state stays as it is until the loop
					// reaches its finally, which then sets Idle without the lock.
					this.Logger.Warning(caption + " timeout for join");
				}

				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		this.Logger.Debug(caption + " finished");
	}

	private string GetLoopThreadIdOrDefault(string defaultValue)
	{
		try
		{
			if (this.thread != null)
			{
				return this.thread.ManagedThreadId.ToString();
			}
			else
			{
				return defaultValue;
			}
		}
		catch
		{
			//there is no way to hinder exception other than this try-catch
			return defaultValue;
		}
	}

	/// <summary>
	/// Only the state changes here; the loop sees it on its next pass, so an Execute already
	/// running finishes first.
	/// </summary>
	public virtual void Suspend()
	{
		lock (this.starterLock)
		{
			switch (this.state)
			{
			case ThreadLoopState.Idle:
			case ThreadLoopState.Suspended:
				this.Logger.Warning($"can't suspend when in {state} state");
				break;
			case ThreadLoopState.Running:
				this.Logger.Debug("suspend thread loop [" + GetLoopThreadIdOrDefault("?") + "]");
				this.state = ThreadLoopState.Suspended;
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// Resuming a loop that is already running does nothing.
	/// </summary>
	public virtual void Resume()
	{
		lock (this.starterLock)
		{
			switch (this.state)
			{
			case ThreadLoopState.Idle:
				this.Logger.Error($"can't resume in {state} state");
				break;
			case ThreadLoopState.Running:
				break;
			case ThreadLoopState.Suspended:
				this.Logger.Debug("resume thread loop [" + GetLoopThreadIdOrDefault("?") + "]");
				this.state = ThreadLoopState.Running;
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// With a count of 2, the first pass leaves 1, the second leaves 0 and the third returns false;
	/// with null, null &lt;= 0 is false and null - 1 stays null, so it never ends.
	/// </summary>
	private bool PassNumberOfExecutions()
	{
		// only "null" means "unlimited"
		if (numberOfExecutions <= 0)
		{
			return false;
		}
		
		// decrement only if not null
		this.numberOfExecutions = this.numberOfExecutions - 1;
		return true;
	}

	private void Loop()
	{
		this.Logger.Debug($"thread loop {Identification} started, numberOfExecutions={numberOfExecutions}");
		try
		{
			// Cancellation is checked first, so a cancelled loop does not use up a count.
			while (!this.threadCancel!.IsCancellationRequested && PassNumberOfExecutions())
			{
				switch (this.state)
				{
				case ThreadLoopState.Idle:
					// Idle is only set when a loop exits, so seeing it here is an error; the throw
					// still ends the loop through the finally.
					throw new ArgumentException("running in idle state");
				case ThreadLoopState.Suspended:
					//may spend full second waiting for resume or cancel
					this.threadCancel.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(1));
					// a suspended pass does not count as an execution; null stays null
					this.numberOfExecutions = this.numberOfExecutions + 1;
					break;
				case ThreadLoopState.Running:
					try
					{
						//may spend time permitted by execute method, if cancel requested 
						var millis = this.Execute();
						if (millis > 0)
						{
							// WaitOne returns early once Stop cancels, so the pause never delays
							// shutdown.
							this.threadCancel.Token.WaitHandle.WaitOne(millis);
						}
					}
					catch (FatalException fex)
					{
						//this is very bad, exit immediately
						this.Logger.Fatal(fex, "execute failed fatally, exiting application");
						this.Flawless = false;
						this.messageControl?.ApplicationExit(this.Identification, fex.ShowMessage, fex);
						// Returning still runs the finally, which sets the state back to Idle.
						return;
					}
					catch (Exception ex)
					{
						this.Logger.Error(ex, "execute failed");
						this.Flawless = false;
						if (this.messageControl != null)
						{
							// Only Abort ends the loop; Retry, Ignore and any other value fall
							// through to the next pass, which takes a fresh count.
							MessageResult reaction = this.messageControl.HandleError(this.Identification, "Thread execution failed", ex);
							switch (reaction)
							{
							case MessageResult.Abort:
								this.Logger.Fatal("user wants to abort, exiting application");
								this.messageControl.ApplicationExit(this.Identification, false);
								return;
							// discard failed try and try again
							case MessageResult.Retry:
								this.Logger.Debug("user wants to retry");
								break;
							// continue with next try
							case MessageResult.Ignore:
								this.Logger.Debug("user wants to ignore");
								break;
							default:
								this.Logger.Debug($"unknown user reaction {reaction}, let's continue");
								break;
							}
						}
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
				}
			}
		}
		finally
		{
			this.Logger.Debug("thread loop " + Identification + " finished");
			// Reached on every exit, including cancellation, an exhausted count and exceptions, so
			// Start can be called again.
			// Stop holds starterLock while it waits for this thread, so the lock is skipped once
			// cancellation is requested.
			bool locked = false;
			try
			{
				while (!locked && !this.threadCancel!.IsCancellationRequested)
				{
					// Retries in 10 ms slices, so that if Stop takes the lock and cancels in the
					// meantime, this wait ends.
					Monitor.TryEnter(this.starterLock, 10, ref locked);
				}

				this.state = ThreadLoopState.Idle;
			}
			finally
			{
				// Exit only when the lock was taken, since Monitor.Exit throws for a thread that
				// does not own it.
				if (locked)
				{
					Monitor.Exit(this.starterLock);
				}
			}
		}
	}
}
