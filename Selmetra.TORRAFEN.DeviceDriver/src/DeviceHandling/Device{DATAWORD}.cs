/*
 * Abstract base for a device that sends command frames and receives response frames over one port
 * channel through a protocol. The constructor builds the command and response lists and two wait
 * queues, and gives the command queue to a CommandHandler and the response queue to a
 * ResponseHandler. It then links the response handler to the command handler and lets the subclass
 * fill the lists through AddCommands and AddResponses. Attach creates the two port threads, which
 * move frames between the queues and the port through the protocol. Calls must follow the order
 * Attach, Start, then Stop or Detach, and Dispose ends the lifecycle; most public operations
 * assert that the device is not yet disposed.
 */
using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    /// <summary>
    /// Class Device
    /// </summary>
    public abstract class Device<DATAWORD> : IDevice<DATAWORD>
    {
        #region Fields

        // Logging
        static ILogger log = BuildingBlocks.Logging.Logger.GetLogger();
		
		/// <summary>
		/// The same instance is passed to the response handler and to both port threads.
		/// </summary>
		IMessageControl messageControl;
		
		// Protocol
		IProtocol<DATAWORD> protocol;
		
		// Commands
		CommandList commandList;
		/// <summary>
		/// Filled by the subclass through AddResponses or AddResponse and given to the
		/// ResponseHandler when it is built.
		/// </summary>
		ResponseList responseList;	
		
		/// <summary>
		/// Both handlers live for the whole life of the device; only the two control threads are
		/// created on Attach and dropped on Detach.
		/// </summary>
		CommandHandler commandHandler;
		ResponseHandler responseHandler;
		
		/// <summary>
		/// Hand-off between commandHandler, which is built with this queue, and the command control
		/// thread, which pulls from it; Stop clears it.
		/// </summary>
		WaitQueue<CommandFrame> commandQueue;
		CommandControlThread<DATAWORD> commandControlThread;
		
		/// <summary>
		/// Hand-off from the response control thread, which pushes completed frames into it, to the
		/// response handler, which is built with it; Stop clears it.
		/// </summary>
		WaitQueue<ResponseFrame> responseQueue;
		ResponseControlThread<DATAWORD> responseControlThread;		
		
		/// <summary>
		/// Set at the end of Dispose(bool); once true, the assertions make Start, Stop and the
		/// command and response calls fail.
		/// </summary>
		bool isDisposed = false;
		
		#endregion
		#region Abstract methods
		
		/// <summary>
		/// Called once at the end of the base constructor, after commandList and responseList
		/// exist, so an override can call AddCommand; fields assigned in the subclass constructor
		/// body are not yet set when it runs.
		/// </summary>
		protected abstract void AddCommands();
		protected abstract void AddResponses();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identification">Identification</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="messageControl">Message control</param>
        public Device(string identification, 
			IProtocol<DATAWORD> protocol,
            IMessageControl messageControl)
        {       
			// Arguments are checked before any field is assigned.
			Assert.NotNullOrEmpty(identification, "Identification not specified");
   			Assert.NotNull(protocol, "Protocol not specified");			
			Assert.NotNull(messageControl, "MessageControl not specified");
			
			this.messageControl = messageControl;
            this.Identification = identification;

            // Only the false branch of the setter touches commandHandler, which is why setting
            // true works here before commandHandler exists.
            this.Flawless = true;

			// Any failure while building the lists, queues or handlers is rethrown as a
			// SmartException naming this device.
			try
            {
				this.protocol = protocol;
			
				commandList = new CommandList();
				responseList = new ResponseList();
				
				commandQueue = new WaitQueue<CommandFrame>();
				responseQueue = new WaitQueue<ResponseFrame>();
				
				commandHandler = new CommandHandler(commandList, commandQueue);
				responseHandler = new ResponseHandler(this.Identification + "::ReponseHandler", responseList, responseQueue, this.messageControl);
            }
            catch (Exception e)
            {
                throw new SmartException("Construction failed", e, this);
            }
			
			// Done after the try block so that both handlers exist before they are linked.
			responseHandler.CommandHandler = commandHandler;
				
			// Create commands, add to list
			AddCommands();
			// Create responses, add to list
			AddResponses();
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~Device()
        {
            // The finalizer path, Dispose(false), skips Stop and commandHandler.Dispose and only
            // logs.
            Dispose(false);
        }

        #endregion
        #region IDentifialble implementation

        /// <summary>
        /// Get identification
        /// </summary>
        public string Identification
        {
            get;
            private set;
        }

        bool flawless = true;
        
        /// <summary>
        /// Get/Set global flawless state
        /// </summary>
        public bool Flawless
        {
            // The combined state is false if any one of the device's own flag, the protocol, the
            // command thread or the response thread reports false; because it reads both threads,
            // Attach must have created them first.
            get
            {
                if (!this.flawless)
                {
                    return false;
                }

                if (!this.protocol.Flawless)
                {
                    return false;
                }

                if (!this.commandControlThread.Flawless)
                {
                    return false;
                }

                if (!this.responseControlThread.Flawless)
                {
                    return false;
                }

                return true;
            }

            // Setting changes only the device's own flag, not the protocol or thread states;
            // setting false also reports a command error with code -1 to commandHandler.
            set
            {
                this.flawless = value;

                if (!this.flawless)
                {
                    this.commandHandler.OnCommandError(-1);
                }
            }
        }

        #endregion
        #region IDevice implementation

        /// <summary>
        /// Get port
        /// </summary>
        public IPort<DATAWORD> Port
        {
            get;
            private set;
        }

        /// <summary>
        /// Attach to port
        /// </summary>
        public void Attach(IPort<DATAWORD> port, long channelID)
        {
            // A device holds one port at a time, so a second Attach without a Detach fails the
            // IsNull check; channelID must be 0 or greater.
            Assert.NotNull(port);
            Assert.IsPositiveOrZero(channelID);
            Assert.IsNull(this.Port);

            this.Port = port;

            // Both threads share the port, channel, protocol and messageControl, and each gets one
            // of the two queues; their names are derived from Identification.
            commandControlThread = new CommandControlThread<DATAWORD>(this.Identification + "::CommandControlThread", this.Port, channelID, protocol, commandQueue, messageControl);
            responseControlThread = new ResponseControlThread<DATAWORD>(this.Identification + "::ResponseControlThread", this.Port, channelID, protocol, responseQueue, messageControl);
        }

        /// <summary>
        /// Detach from port if exists
        /// </summary>
        public void Detach()
        {
			// Stops first so that neither thread is running when the port and thread references
			// are dropped; a later Attach creates new threads.
			Stop();
			
			this.Port = null;
            commandControlThread = null;
            responseControlThread = null;
        }

        /// <summary>
        /// Starts as true, so a Stop before any Start, or a second Stop, returns at once.
        /// </summary>
        bool isStopped = true;

        /// <summary>
        /// Start
        /// </summary>
        public virtual void Start()
        {
			// Start requires a prior Attach, because the threads are created there.
			Assert.IsFalse(isDisposed, "Device already disposed");
			
			Assert.NotNull(this.Port, "Port not available");

			// The response handler is started before either port thread, and the handles are reset
			// only after all three are running. If any step throws, isStopped stays true and the
			// exception is wrapped in a SmartException.
			try
            {
				// Start response handler
			    responseHandler.Start();
            
                log.Debug("Response Handler started");
                
                // Start command control thread 
                commandControlThread.Start();
                log.Debug("Command Control Thread started");

                // Start response control thread
                responseControlThread.Start();
                log.Debug("Response Control Thread started");

                log.Debug("Communication started");


                // All command units are available
                commandHandler.ResetAllHandles(); 
                
                isStopped = false;
            }
            catch (Exception e)
            {
                throw new SmartException("Start failed", e, this);
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        public virtual void Stop()
        {
			// The order is: cancel the current command, stop both port threads, then stop the
			// response handler. The queues are cleared last, so frames left in them are not
			// handled after the next Start.
			Assert.IsFalse(isDisposed, "Device already disposed");

            if(isStopped)
            {
                return;
            }

            // Cancel command handler
            commandHandler.CancelCommand();
            log.Debug("Command Handler cancelled");

 			// Stop response control thread. Stop thread before destroying IPort object
            responseControlThread.Stop();
            log.Debug("Response Control Thread stopped");

			// Stop command control thread. Stop thread before releasing IPort object
			commandControlThread.Stop();
            log.Debug("Command Control Thread stopped");


            // Stop response handler
            responseHandler.Stop();
            log.Debug("Response Handler stopped");

        
			// Clear queues
			commandQueue.Clear();
			log.Debug("Command Queue cleared");
			
			responseQueue.Clear();
			log.Debug("Response Queue cleared");

            isStopped = true;
        }

        /// <summary>
        /// Send command
        /// </summary>
        public virtual void SendCommand(CommandFrame command, bool waitForResponse = true)
        {
            // waitForResponse defaults to true and is passed unchanged to commandHandler.
            Assert.IsFalse(isDisposed);
			Assert.NotNull(command);
			
			commandHandler.SendCommand(command, waitForResponse);
        }

        /// <summary>
        /// Send immediate command
        /// </summary>
        public virtual TAcknowledgeType HandleCommand(CommandFrame command)
        {
            Assert.IsFalse(isDisposed);
			Assert.NotNull(command);
			
			return commandHandler.HandleCommand(command);
        }

        /// <summary>
        /// Cancel command
        /// </summary>
        public virtual void CancelCommand()
        {
            Assert.IsFalse(isDisposed);
			
			commandHandler.CancelCommand();
        }

        /// <summary>
        /// The lookup by ID is delegated to commandList, which decides what an unknown ID returns.
        /// </summary>
        public CommandInfo GetCommand(long commandID)
        {
            Assert.IsFalse(isDisposed);

            return commandList.GetCommand(commandID);
        }

        /// <summary>
        /// Can be called from AddCommands during construction or at any later time before Dispose.
        /// </summary>
        public void AddCommand(CommandInfo commandInfo)
        {
            Assert.IsFalse(isDisposed, "Device already disposed");

            Assert.NotNull(commandInfo, "CommandInfo not specifed");

            commandList.Add(commandInfo);
        }

        public ResponseInfo GetResponse(long responseID)
        {
            Assert.IsFalse(isDisposed);

            return responseList.GetResponse(responseID);
        }

        public void AddResponse(ResponseInfo responseInfo)
        {
            Assert.NotNull(responseInfo, "ResponseInfo not specifed");
            Assert.IsFalse(isDisposed, "Device already disposed");

            responseList.Add(responseInfo);
        }

        #endregion
        #region IDisposable implementation

        /// <summary>
        /// IDisposable.Dispose
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize comes after the managed cleanup so that the finalizer does not run
            // Dispose(false) again.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose module resources
        /// </summary>
        /// <param name="disposing">true when called from "Dispose", false when called from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only commandHandler is disposed, and only from Dispose, which first stops a started
            // device. The finalizer path just logs.
            if (!isDisposed)
            {
                // Stop must run here, before isDisposed is set below, because Stop itself asserts
                // that the device is not disposed.
                if (disposing)
                {
                    // Stop threads and handlers while stopping is still allowed
                    Stop();

                    // Release disposable objects
					commandHandler.Dispose();
                }

                log.Debug("Device disposed (" + disposing + ")");
            }

            // Declare as disposed
            isDisposed = true;
        }   

        #endregion
    }
}
