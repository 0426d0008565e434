/*
 * Drives a System.Threading.Timer as a chain of single shots. Start arms it once, and each OnTick
 * copies the handler delegate under the lock, calls it outside the lock, then re-arms for one more
 * period unless the timer was stopped or is oneShot. The handlers and the running and suspended
 * flags are shared between caller threads and the pool thread, so every access to them goes
 * through sync. Stop and Dispose disarm the timer, but a tick that has already begun still
 * finishes its handlers.
 */
using System;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization
{
    /// <summary>
    /// Calls the attached handlers every TimerPeriod milliseconds on a pool thread (once, when
    /// oneShot). The next period starts when the handlers of a tick have returned, so ticks never
    /// overlap. While suspended the ticks pass without calling the handlers. A handler that throws
    /// makes the timer not Flawless; the ticks go on.
    /// </summary>
    public class CustomTimer : ICustomTimer
    {
        private static readonly ILogger Log = Logging.Logger.GetLogger(typeof(CustomTimer));
        private readonly object sync = new object();
        private readonly bool oneShot;
        private readonly Timer timer;
        private ParameterEventHandler handlers;
        private bool running;
        private bool suspended;

        public CustomTimer(string identification, bool oneShot)
        {
            Identification = identification;
            this.oneShot = oneShot;
            Flawless = true;
            // The timer is created disarmed, with an infinite due time and period, so nothing
            // fires before Start. Every later arming also uses an infinite period, so each tick
            // fires once and only OnTick arms the next one.
            timer = new Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        public string Identification { get; }

        public bool Flawless { get; set; }

        public int TimerPeriod { get; set; }

        public void Attach(ParameterEventHandler callbackHandler)
        {
            lock (sync)
            {
                handlers += callbackHandler;
            }
        }

        public void Detach(ParameterEventHandler callbackHandler)
        {
            lock (sync)
            {
                handlers -= callbackHandler;
            }
        }

        public void Start(long timerPeriod)
        {
            lock (sync)
            {
                TimerPeriod = (int)timerPeriod;
                running = true;
                suspended = false;
                // Calling Start while the timer is running re-arms it from now with the new period
                // and also clears a suspension.
                timer.Change(TimerPeriod, Timeout.Infinite);
            }
        }

        public void Suspend()
        {
            lock (sync)
            {
                suspended = true;
            }
        }

        public void Resume()
        {
            lock (sync)
            {
                suspended = false;
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                running = false;
                // Pending ticks are cancelled. A tick already past its running check still calls
                // its handlers, but its last step sees running false and doesn't re-arm.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
        }

        private void OnTick(object state)
        {
            ParameterEventHandler tick;
            lock (sync)
            {
                if (!running)
                {
                    return;
                }
                // The delegate is copied under the lock; delegates are immutable, so an Attach or
                // Detach during the call only affects later ticks.
                tick = suspended ? null : handlers;
            }

            try
            {
                // The handlers run outside the lock, so a slow handler doesn't hold up Start, Stop
                // or Attach on other threads.
                tick?.Invoke(this, new ParameterEventArgs());
            }
            catch (Exception e)
            {
                // The class never sets Flawless back to true; only its public setter can.
                Flawless = false;
                Log.Error("timer handler failed - " + Identification, e);
            }

            lock (sync)
            {
                if (running && !oneShot)
                {
                    timer.Change(TimerPeriod, Timeout.Infinite);
                }
                else
                {
                    // A one-shot timer, or one stopped during this tick, ends here and needs Start
                    // to run again.
                    running = false;
                }
            }
        }
    }
}
