/*
 * Runs a subclass's Execute repeatedly on a dedicated thread, sleeping between calls for the
 * number of milliseconds each call returns. Start creates and starts the thread, and Run loops
 * until isRunning is cleared. Stop clears isRunning, then asks the subclass through CancelExecute
 * to interrupt any work in progress before joining. Suspend and Resume only toggle a flag that the
 * loop checks between calls. Exceptions from Execute go to the optional message control, which can
 * end the application, retry the call or ignore it; without one they are only logged.
 */
using System;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization
{
    public abstract class CustomThread : ICustomThread
    {
        #region members
        private static readonly ILogger Log = Logging.Logger.GetLogger();
        private bool isRunning;
        private bool isSuspended;
        private readonly ThreadPriority priority;
        private Thread thread;
        private readonly IMessageControl messageControl;

        #endregion

        #region constructor
        protected CustomThread(string identification, ThreadPriority priority, IMessageControl messageControl = null)
        {
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            Identification = identification;
            // Starts true and is set to false in Run on any caught exception, and stays false
            // unless reset through the public setter.
            Flawless = true;
            this.priority = priority;
            this.messageControl = messageControl;

            Log.Debug("Thread created - " + Identification);
        }
        #endregion

        #region properties
        public string Identification { get; private set; }
        public bool Flawless { get; set; }
        #endregion

        #region public interface - ICustomThread implementation
        public virtual void Start()
        {
            if (!isRunning)
            {
                // A fresh Thread is built on every Start, and Run exits once `thread` no longer
                // refers to it, so an older worker that outlived a previous Stop ends when it
                // wakes.
                thread = new Thread(Run) { Name = Identification, Priority = priority };
                isRunning = true;
                thread.Start();
                Log.Debug("Thread started - " + Identification);
            }
            else
            {
                throw new SmartException("Trying to start a thread that is already started", this);
            }

        }
        public virtual void Stop()
        {
            if (isRunning)
            {
                isRunning = false;
                // Called before the join so the subclass can unblock a long-running Execute;
                // otherwise Join could wait for it to finish on its own.
                CancelExecute();

                // If the worker is sleeping or blocked, Stop returns without waiting, and the loop
                // ends once that sleep finishes and it sees isRunning is false.
                if (thread.ThreadState != ThreadState.WaitSleepJoin)
                {
                    thread.Join();
                }

                Log.Debug("Thread stopped - " + Identification);
            }
        }
        public virtual void Suspend()
        {
            isSuspended = true;
            Log.Debug("Thread suspended - " + Identification);
        }
        public virtual void Resume()
        {
            isSuspended = false;

            Log.Debug("Thread resumed - " + Identification);
        }

        #endregion

        #region private methods

        private void Run()
        {
            var sleepTime = 0;

            while (isRunning && ReferenceEquals(thread, Thread.CurrentThread))
            {
                // A suspension only takes effect between Execute calls, and while suspended the
                // loop checks the flag once a second, so Resume can take up to a second to act.
                if (!isSuspended)
                {
                    bool retry;
                    do
                    {
                        retry = false;
                        try
                        {
                            sleepTime = Execute();
                        }
                        catch (FatalException fe)
                        {
                            Flawless = false;
                            if (messageControl != null)
                            {
                                messageControl.ApplicationExit(Identification, fe.ShowMessage, fe);
                            }
                            else
                            {
                                Log.Fatal(String.Format("Fatal exception caught by {0}", Identification));
                                Log.Info("Inner exception: " + fe.Message);
                            }
                            // Clearing the flag and zeroing the sleep makes the loop exit right
                            // away.
                            isRunning = false;
                            sleepTime = 0;
                        }
                        catch (Exception e)
                        {
                            Flawless = false;
                            if (messageControl != null)
                            {
                                // Retry runs Execute again at once with no sleep. Ignore keeps the
                                // sleep time from the previous successful call, so if that call
                                // returned 500, the loop waits 500 ms.
                                switch (messageControl.HandleError(Identification, "Thread execution failed", e))
                                {
                                    case MessageResult.Abort:
                                        Log.Fatal("Exit application triggered by user");
                                        messageControl.ApplicationExit(Identification, false);
                                        isRunning = false;
                                        sleepTime = 0;
                                        break;
                                    case MessageResult.Retry:
                                        Log.Debug("Retry application triggered by user");
                                        retry = true;
                                        break;
                                    case MessageResult.Ignore:
                                        Log.Debug("Ignore application triggered by user");
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                Log.Error(String.Format("Program exception caught by: {0}", Identification));
                                Log.Info("Inner exception: " + e.Message);
                            }
                        }
                    } while (retry);
                }
                else
                {
                    sleepTime = 1000; // increased sleep time when thread is suspended.
                }

                // Negative results are clamped, so a return of -5 sleeps 0 ms.
                Thread.Sleep(System.Math.Max(0, sleepTime));
            }
        }

        #endregion
        #region template methods
        /// <summary>
        /// Does one unit of work on the worker thread and returns the delay in milliseconds before
        /// the next call.
        /// </summary>
        protected abstract int Execute();
        /// <summary>
        /// Runs on the thread that calls Stop, not on the worker, while Execute may still be
        /// running.
        /// </summary>
        protected abstract void CancelExecute();

        #endregion

    }
}
