/*
 * Ties one handler to one observable event: Start subscribes this observer, Stop unsubscribes it,
 * and OnEvent receives each occurrence. With a dispatcher, OnEvent wraps the sender and arguments
 * in a ParameterEvent that carries the handler and passes it to the dispatcher's AddEvent, so the
 * handler runs wherever the dispatcher runs it. Without one, the handler runs straight away on the
 * thread that raised the event. Any exception from subscribing, dispatching or the handler is
 * rethrown as a SmartException that carries this observer, with the original as inner exception.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling;

public class EventObserver : IEventObserver, IDentifialble
{
	private readonly IObservableEvent eventToObserve;
	private readonly ParameterEventHandler eventHandler;
	private readonly IEventDispatcher eventDispatcher;

	private readonly ILogger Log = Selmetra.TORRAFEN.Logger.Log.ForContext<EventObserver>();

	public EventObserver(
		string identification,
		IObservableEvent eventToObserve,
		ParameterEventHandler eventHandler,
		IEventDispatcher eventDispatcher = null
	)
	{
		Assert.NotNullOrEmpty(identification, "Identification not specified");
		Assert.NotNull(eventHandler, "EventHandler not specified");
		Assert.NotNull(eventToObserve, "EventToObserve not specified");
		this.Identification = identification;
		Flawless = true;
		this.eventToObserve = eventToObserve;
		this.eventHandler = eventHandler;
		this.eventDispatcher = eventDispatcher;
	}

	public string Identification { get; }

	public bool Flawless { get; set; }

	public void Start()
	{
		try
		{
			eventToObserve.Subscribe(this);
		}
		catch (Exception ex)
		{
			throw new SmartException("Start failed", ex, this);
		}
	}

	public void OnEvent(object sender, ParameterEventArgs eventArgs)
	{
		try
		{
			if (eventDispatcher != null)
			{
				// Checking the level first skips building the message string when debug logging is
				// off.
				if (this.Log.IsEnabled(LogEventLevel.Debug))
				{
					this.Log.Debug(
						"Asynchronous event '"
						+ eventToObserve.Identification
						+ "' handled by '"
						+ Identification
						+ "'"
					);
				}

				ParameterEvent ev = new ParameterEvent(
					eventToObserve.Identification,
					sender,
					eventArgs
				);
				// The handler is attached before the event reaches the dispatcher, so the
				// dispatcher gets an event that already has its handler.
				ev.Attach(eventHandler);
				eventDispatcher.AddEvent(ev);
			}
			else
			{
				if (this.Log.IsEnabled(LogEventLevel.Debug))
				{
					this.Log.Debug(
						"Synchronous event '"
						+ eventToObserve.Identification
						+ "' handled by '"
						+ Identification
						+ "'"
					);
				}

				eventHandler(sender, eventArgs);
			}
		}
		catch (Exception ex)
		{
			throw new SmartException("OnEvent failed", ex, this);
		}
	}

	public void Stop()
	{
		try
		{
			eventToObserve.UnSubscribe(this);
		}
		catch (Exception ex)
		{
			throw new SmartException("Stop failed", ex, this);
		}
	}
}
