using System;
using System.Collections.Generic;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    /// <summary>
    /// Base class for a device with command list and response list.
    /// Commands get sent to device, responses received from device get processed(compare and map to command).
    /// </summary>
    /// <seealso cref="Selmetra.TORRAFEN.DeviceDriver.DeviceHandling.IDevice" />
    public abstract class Device : IDevice
    {
        /// <summary>
        /// Instance logger; the start/stop lock below is shared by all devices, like runningDevices.
        /// </summary>
        private readonly ILogger log = Log.ForContext<Device>();
        private readonly IMessageControl messageControl;
        private static readonly object startStopLock = new object();
        private bool flawless = true;

        // helpers:

        private readonly IProtocol protocol; //our IO protocol

        // Frame collections:

        private readonly CommandList commandList;

        private readonly ResponseList responseList;

        //Infrastructure modules for sending commands and processing of responses:

        private readonly CommandHandler commandHandler;

        private readonly ResponseHandler responseHandler;

        private readonly WaitQueue<CommandFrame> commandQueue;

        private CommandModule commandModule;

        private readonly WaitQueue<ResponseFrame> responseQueue;
        private CommandResponseProcessor commandResponseProcessor;


        /// <summary>
        /// The disposed
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// List of running devices, find all that share the same port
        /// </summary>
        static List<Device> runningDevices = new List<Device>();


        /// <summary>
        /// Device constructor
        /// </summary>
        /// <param name="identification">An enum identification tag</param>
        /// <param name="protocol">'The device's protocol</param>
        /// <param name="messageControl">The message control</param>
        protected Device(DeviceIdLegacy identification, IProtocol protocol, IMessageControl messageControl)
        {
            Assert.NotNull(protocol, "Protocol not specified");
            Assert.NotNull(messageControl, "MessageControl not specified");

            log.Debug($"device {identification} created");

            this.messageControl = messageControl;

            IdentificationEnum = identification;

            // Setting true never touches commandHandler, so this runs safely before the handlers
            // exist.
            Flawless = true;

            try
            {
                this.protocol = protocol;

                // create frame collections:
                commandList = new CommandList();
                responseList = new ResponseList();

                commandQueue = new WaitQueue<CommandFrame>();
                responseQueue = new WaitQueue<ResponseFrame>();

                commandHandler = new CommandHandler(commandList, commandQueue);
                // The handler name is built from the identification, so it must be set before this
                // line.
                responseHandler = new ResponseHandler(IdentificationEnum.ToString() + "::ReponseHandler", responseList, responseQueue, this.messageControl);
            }
            catch (Exception ex)
            {
                throw new SmartException("Construction failed", ex, this);
            }

            // the response handler gets knowledge about the command handler
            responseHandler.CommandHandler = commandHandler;

            // Virtual calls from the base constructor run before the derived constructor body, so
            // overrides must not rely on state it sets. The lists exist at this point.
            AddCommands();

            AddResponses();

        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="Device" /> is reclaimed by garbage collection.
        /// </summary>
        /// <remarks>
        /// This disposes any managed or unmanaged resources held directly by <see cref="Device" />.
        /// </remarks>
        ~Device()
        {
            Dispose(false);
        }

        #region Identification

        string IDentifialble.Identification => IdentificationEnum.ToString();

        /// <summary>
        /// Gets the device identification.
        /// </summary>
        /// <value>
        /// The identification.
        /// </value>
        public DeviceIdLegacy IdentificationEnum { get; }

        #endregion

        #region Flawless Handling

        /// <summary>
        /// Gets an indicator whether internal conditions are flawless
        /// </summary>
        /// <value>
        /// True if no problem or error within device or it's components
        /// </value>
        public bool Flawless
        {
            get
            {
                // Checks run in order and stop at the first failing part; commandModule and
                // commandResponseProcessor are only created in Attach.
                if (!flawless)
                {
                    return false;
                }

                if (!protocol.Flawless)
                {
                    return false;
                }

                if (!commandModule.Flawless)
                {
                    return false;
                }

                if (!commandResponseProcessor.Flawless)
                {
                    return false;
                }


                return true;
            }
            set
            {
                flawless = value;
                // Setting false reports a command error with ID -1 to the command handler.
                if (!flawless)
                {
                    commandHandler.OnCommandError(-1L);
                }
            }
        }

        #endregion

        #region InterfaceHandling

        /// <summary>
        /// Gets the port, the device is attached to.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public IPort Port { get; private set; }

        /// <summary>
        /// Attach the device to a port.
        /// </summary>
        /// <param name="port">The port.</param>
        public void Attach(IPort port)
        {
            Assert.NotNull(port);
            // A device can be attached only once; a second Attach fails this assertion.
            Assert.IsNull(Port);

            log.Debug($"port '{port.Identification}' attached to device {IdentificationEnum}");

            Port = port;

            // Both workers are bound to this port and protocol; they share the queues created in
            // the constructor.
            commandModule = new CommandModule($"{nameof(CommandModule)}-{IdentificationEnum}", Port, protocol, commandQueue, messageControl);
            commandResponseProcessor = new CommandResponseProcessor($"{nameof(CommandResponseProcessor)}-{IdentificationEnum}", Port, protocol, responseQueue, messageControl);
        }
        #endregion

        #region general methods

        /// <summary>
        /// Starts the device.
        ///
        /// </summary>
        public virtual void Start()
        {
            lock (startStopLock)
            {
                Assert.IsFalse(isDisposed, "Device already disposed");
                Assert.NotNull(Port, "Port not available");

                log.Debug($"device {IdentificationEnum} starting...");

                // Ports are compared by reference. A second Start on a running device finds itself
                // here and returns after logging.
                foreach (var runningDevice in runningDevices.Where(c => c.Port == Port))
                {
                    log.Error($"can't start device {IdentificationEnum}, another device {runningDevice.IdentificationEnum} already running on port {Port}");
                    // Returns without throwing and without setting IsRunning, so callers see no
                    // exception for a port conflict.
                    return;
                }

                try
                {
                    responseHandler.Start();
                    log.Debug("Response Handler started");
                    commandModule.Start();
                    log.Debug("Command Control Thread started");
                    commandResponseProcessor.Start();
                    log.Debug("Response Control Thread started");
                    log.Debug("Communication started");
                    // Handles are reset only after all three workers have started.
                    commandHandler.ResetAllHandles();
                    IsRunning = true;

                    log.Debug($"device {IdentificationEnum} started");

                    // The device is listed only after every step succeeded, so a failed start does
                    // not block the port for others.
                    runningDevices.Add(this);
                }
                catch (Exception ex)
                {
                    var msg = $"device {IdentificationEnum} start failed";
                    log.Error(ex, msg);
                    throw new SmartException(msg, ex, this);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c></value>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Stops the device
        /// </summary>
        public virtual void Stop()
        {
            // Checked outside the lock, unlike Start.
            Assert.IsFalse(isDisposed, "Device already disposed");

            lock (startStopLock)
            {
                try
                {
                    log.Debug($"device {IdentificationEnum} stopping...");

                    // Not running is a no-op; the finally block still removes the device from
                    // runningDevices.
                    if (!IsRunning)
                    {
                        log.Verbose($"device {IdentificationEnum} not running, nothing to do");
                        return;
                    }

                    commandHandler.CancelCommand(); // execute , block until command is finished
                    log.Verbose("Command Handler cancelled");
                    commandResponseProcessor.Stop();
                    log.Verbose("Response Control Thread stopped");
                    commandModule.Stop();
                    log.Verbose("Command Control Thread stopped");
                    responseHandler.Stop();
                    log.Debug("Response Handler stopped");
                    // Queues are cleared after the workers are stopped, so nothing refills them
                    // afterwards.
                    commandQueue.Clear();
                    log.Verbose("Command Queue cleared");
                    responseQueue.Clear();
                    log.Verbose("Response Queue cleared");

                    // Reset only when open; a port closed beforehand is left untouched.
                    if (Port.IsOpen())
                    {
                        Port.Reset(TimeSpan.Zero);
                    }

                    IsRunning = false;

                    log.Debug($"device {IdentificationEnum} stopped");

                }
                finally
                {
                    // Runs even when stopping throws or the device was not running, so the port is
                    // released for other devices.
                    runningDevices.RemoveAll(c => c == this);
                }
            }

        }

        #endregion

        #region command handling

        /// <summary>
        /// Sends command to device.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="waitForResponse">Flag indicating whether response is expected(and needs to be waited for)</param>
        /// <remarks>If the command does not require a response, the flag must be set to false, else the module will try to wait for the response -> deadlock.</remarks>
        public virtual void SendCommand(CommandFrame command, bool waitForResponse = true)
        {
            Assert.IsFalse(isDisposed);
            Assert.NotNull(command);
            commandHandler.SendCommand(command, waitForResponse);

        }

        /// <summary>
        /// Handles the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>
        /// Returns <c>true</c>, if the command returned by the device did not contain any error, else the return value is <c>false</c>
        /// </returns>
        public virtual TAcknowledgeType HandleCommand(CommandFrame command)
        {
            Assert.IsFalse(isDisposed);
            Assert.NotNull(command);

            return commandHandler.HandleCommand(command);
        }

        /// <summary>
        /// Cancels the current command.
        /// </summary>
        public virtual void CancelCommand()
        {
            Assert.IsFalse(isDisposed);

            commandHandler.CancelCommand();
        }

        /// <summary>
        /// Gets the command info.
        /// </summary>
        /// <param name="commandID">The command identifier.</param>
        /// <returns></returns>
        public CommandInfo GetCommand(long commandID)
        {
            Assert.IsFalse(isDisposed);

            return commandList.GetCommand(commandID);
        }

        /// <summary>
        /// Add a command.
        /// </summary>
        /// <param name="commandInfo">The command information.</param>
        public void AddCommand(CommandInfo commandInfo)
        {
            Assert.IsFalse(isDisposed, "Device already disposed");
            Assert.NotNull(commandInfo, "CommandInfo not specified");

            commandList.Add(commandInfo);
        }

        #endregion

        #region response handling

        /// <summary>
        /// Gets the response info.
        /// </summary>
        /// <param name="responseID">The response identifier.</param>
        /// <returns></returns>
        public ResponseInfo GetResponse(long responseID)
        {
            Assert.IsFalse(isDisposed);

            return responseList.GetResponse(responseID);
        }

        #endregion

        /// <summary>
        /// Gets or sets the detected information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public DetectedDeviceInfo Info { get; set; }

        /// <summary>
        /// Add a response info.
        /// </summary>
        /// <param name="responseInfo">The response information.</param>
        public void AddResponse(ResponseInfo responseInfo)
        {
            Assert.NotNull(responseInfo, "ResponseInfo not specifed");
            Assert.IsFalse(isDisposed, "Device already disposed");

            responseList.Add(responseInfo);
        }

        /// <summary>
        /// Abstract method to add the device-specific commands to the CommandList
        /// </summary>
        /// <see cref="AddCommand"/>
        /// <see cref="CommandList"/>
        protected abstract void AddCommands();

        /// <summary>
        /// Abstract method to add the device-specific responses to the ResponseList
        /// </summary>
        protected abstract void AddResponses();

        #region IDisposable Support
        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing"> <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        /// <remarks>This code added to correctly implement the disposable pattern.</remarks>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // The device is stopped and the command handler disposed only on the explicit
                    // Dispose path; the finalizer path just marks the device disposed.
                    Stop();
                    commandHandler.Dispose();
                }

                log.Debug($"Device disposed ({disposing})");
            }

            // Set on every call, so repeated Dispose calls log nothing and do nothing.
            isDisposed = true;
        }

        #endregion
    }
}
