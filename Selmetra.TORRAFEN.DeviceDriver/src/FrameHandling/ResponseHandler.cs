using System;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
	/// <summary>
	/// This class defines attributes an methods which are used by the concrete response thread.
	/// It evaluates the incoming structural data and calls the apropriate method.
	/// </summary>
	public class ResponseHandler : ThreadLoop
	{
		public ICommandHandler CommandHandler { get; set; }

    private ResponseList responseList;
		private WaitQueue<ResponseFrame> responseQueue;
		private readonly ILogger log = Log.ForContext<ResponseHandler>();

    //=====================================================================
    public ResponseHandler(string identification, ResponseList responseList, WaitQueue<ResponseFrame> responseQueue, IMessageControl messageControl) : base(identification, ThreadPriority.Normal, messageControl)
    {
      Logger.Debug("Response Handler " + identification + " created");
      Assert.NotNullOrEmpty(identification, "Identification not specified");
      Assert.NotNull(responseList, "Response list not specified");
      Assert.NotNull(responseQueue, "ResponseQueue not specified");
      Assert.NotNull(messageControl, "MessageControl not specified");
      this.responseList = responseList;
      this.responseQueue = responseQueue;
    }

    /// <summary>
    /// This method is the response execution loop.
    /// </summary>
    protected override int Execute()
    {
			try
			{
				// The one-second timeout lets the loop check regularly for a stop request.
				if (responseQueue.Pull(out ResponseFrame responseFrame, 1000))
				{
					if (responseFrame != null)
					{
						log.Debug($"New response frame found. [ response.ID={ responseFrame.ID }, response.Data.Length={ responseFrame.Params.Length }].");
						// A false result covers both an unhandled ID and a failed handler, and
						// both are reported as a command error.
						bool res = responseList.CallResponseHandler(responseFrame.ID, responseFrame.Params);
						// Without a CommandHandler the response is still dispatched, but
						// completion is not signalled.
						if (CommandHandler != null)
						{
							if (res)
							{
								CommandHandler.OnCommandResponse(responseFrame.ID);
							}
							else
							{
								CommandHandler.OnCommandError(responseFrame.ID);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Only the message is logged, so the stack trace is lost, but the loop keeps
				// running.
				log.Error(ex.Message);
			}
			return 0;
		}

    /// <summary>
    /// This method is used to cancel blocking receive operations of the queue.
    /// </summary>
    protected override void CancelExecute()
    {
      responseQueue.CancelPull();
    }
  }
}
