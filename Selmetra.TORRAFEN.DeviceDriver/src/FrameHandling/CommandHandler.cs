/*
 * Sends command frames to a device through a shared queue. For commands that the command list
 * gives an acknowledge ID and a non-zero timeout, it blocks the caller until a matching
 * acknowledge, not-acknowledge, error, cancel or timeout occurs. HandleCommand stores the pending
 * command and its expected response IDs in fields. OnCommandResponse, OnCommandError and
 * CancelCommand compare against those fields and signal one of four wait handles from
 * WaitHandling, which ends the wait. Afterwards the fields are cleared, so later responses are
 * logged as belonging to an unknown command.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
    public class CommandHandler : WaitHandling, ICommandHandler, IDisposable
    {
        private readonly ILogger log = Log.ForContext<CommandHandler>();

        /// <summary>
        /// Response IDs that count as ACK and NACK for the pending command; CommandReset sets them
        /// back to 0.
        /// </summary>
        private long commandAck;
        private long commandNack;
        private int commandTimeOut; // [ms]

        /// <summary>
        /// Indices returned by AddHandle, compared against the index that WaitForAnyHandle returns.
        /// </summary>
        private readonly int errorHandle;
        private readonly int cancelHandle;
        private readonly int ackknowledgeHandle;
        private readonly int notAckknowledgeHandle;

        /// <summary>
        /// The command currently being waited on, or null when none is pending; the response
        /// callbacks signal nothing while it is null.
        /// </summary>
        private CommandFrame command;
        private readonly CommandList commandList;
        private readonly WaitQueue<CommandFrame> commandQueue;

        private bool isDisposed;

        public CommandHandler(
            CommandList commandList, 
            WaitQueue<CommandFrame> commandQueue
            )
        {
            this.commandList = commandList;
            this.commandQueue = commandQueue;

            this.errorHandle = AddHandle(false, false);
            this.cancelHandle = AddHandle(false, false);
            this.ackknowledgeHandle = AddHandle(false, false);
            this.notAckknowledgeHandle = AddHandle(false, false);
        }

        #region Destruction
        ~CommandHandler()
        {
            this.Dispose(false);
        }
        #endregion

        #region ICommandHandler implementation
        // If the command is not waitForResponse the command is send but the response is not handled.
        // The method especially does not block the caller until the response is received.
        public void SendCommand(CommandFrame command, bool waitForResponse = true)
        {
            Assert.NotNull(command);

            log.Debug($"Send command {command.ID}");
            command.WaitForResponse = waitForResponse;
            commandQueue.Push(command);
        }

        /// <summary>
        /// Returns the index of the signalled handle, or -1 on timeout, but extends the wait while
        /// the command still shows recent activity. Example: with commandTimeout 1000, the wait
        /// times out after 1000 ms. If the last activity was 300 ms ago (less than 950), it waits
        /// again for 1000 - 300 = 700 ms.
        /// </summary>
        private int WaitForAnyHandleWithCorrectTimeoutBehavior(CommandFrame command, int commandTimeout)
        {
            var eventNumber = -1;
            var timeout = commandTimeout;
            var checkForTimeout = true;
            while (checkForTimeout)
            {
                eventNumber = WaitForAnyHandle(timeout);

                var inactivityTimeSpan = (int)command.InactivityTimeSpan.TotalMilliseconds;

                // Within 50 ms of the full timeout, the result counts as a real timeout rather
                // than starting another short wait.
                if (eventNumber == -1 && inactivityTimeSpan < commandTimeout - 50)
                {
                    var newTimeout = commandTimeout - inactivityTimeSpan;
                    log.Verbose($"Timeout received after {timeout} ms but communication was active just {inactivityTimeSpan} ms ago. Wait again for {newTimeout} ms.");
                    timeout = newTimeout;
                }
                else
                {
                    checkForTimeout = false;
                }
            }

            return eventNumber;
        }

        // If the command, send to the device, handled by device.
        public TAcknowledgeType HandleCommand(CommandFrame command)
        {
            Assert.NotNull(command);
            var response = TAcknowledgeType.FailedToSend;

            // If not, push and exit
            if (!this.CanCommandBeHandled(command))
            {
                log.Debug($"Send instead of handle for command {command.ID}");
                this.commandQueue.Push(command);
                return TAcknowledgeType.NoResponseExpected;
            }

            // If yes, wait until acknowledge, not acknowledge or timeout
            lock (this)
            {
                this.commandAck = this.commandList.GetAcknowledgeID(command.ID);
                this.commandNack = this.commandList.GetNotAcknowledgeID(command.ID);
                this.commandTimeOut = this.commandList.GetTimeOut(command.ID);
                // The expected IDs and the command are stored before the frame is pushed, so a
                // response that arrives right after Push already finds a match.
                this.command = command;

                if (this.commandTimeOut > 0)
                {
                    Assert.NotNull(command);
                    log.Debug($"Handle command {command.ID}, timeout {this.commandTimeOut}");
                    command.Timeout = this.commandTimeOut;
                    this.commandQueue.Push(command);
                    // Restarting the stopwatch after the push makes the activity-based extension
                    // measure from the moment the command was queued.
                    command.RestartInactivityStopwatch();

                    var triggeredHandle = this.WaitForAnyHandleWithCorrectTimeoutBehavior(command, this.commandTimeOut);

                    if (triggeredHandle == this.errorHandle)
                    {
                        response = TAcknowledgeType.Error;
                    }
                    else if (triggeredHandle == this.cancelHandle)
                    {
                        response = TAcknowledgeType.Canceled;
                    }
                    else if (triggeredHandle == this.ackknowledgeHandle)
                    {
                        response = TAcknowledgeType.Acknowledge;
                    }
                    else if (triggeredHandle == this.notAckknowledgeHandle)
                    {
                        response = TAcknowledgeType.NotAcknowledge;
                    }
                    else if (triggeredHandle == -1)
                    {
                        log.Warning($"Timeout for command {command.ID}");
                        response = command.WaitForResponse ? TAcknowledgeType.TimeOut : TAcknowledgeType.NoResponseExpected;
                    }

                    // Clearing the fields still inside the lock makes late ACK, NACK or error
                    // responses for this command log as unknown.
                    this.CommandReset();
                }
                else
                {
                    log.Debug(string.Format(CustomFormatProvider.CultureInfo, "Send instead of handle command {0:D}", command.ID));
                    this.commandQueue.Push(command);
                    response = TAcknowledgeType.NoTimeOutSpecified;
                }
            }

            return response;
        }

        /// <summary>
        /// Signals the error handle only while a command is pending; otherwise the error ID is just
        /// logged.
        /// </summary>
        public void OnCommandError(long errorID)
        {
            if (this.command != null)
            {
                log.Debug(string.Format(CustomFormatProvider.CultureInfo, "Error({1:D}) received for command {0:D}", this.command.ID, errorID));

                if (this.errorHandle >= 0)
                {
                    this.SetHandle(this.errorHandle);
                }
            }
            else
            {
                log.Debug(string.Format(CustomFormatProvider.CultureInfo, "Error ({0:D}) received for unknown command", errorID));
            }
        }

        /// <summary>
        /// A response ID that matches neither the stored ACK nor the NACK ID is ignored without a
        /// log entry. While idle both IDs are 0, so a response ID of 0 takes the ACK branch and is
        /// logged as unknown.
        /// </summary>
        public void OnCommandResponse(long responseID)
        {
            if (responseID == this.commandAck)
            {
                if (this.command != null)
                {
                    log.Debug(string.Format(CustomFormatProvider.CultureInfo, "ACK received for command {0:D}", this.command.ID));

                    if (this.ackknowledgeHandle >= 0)
                    {
                        this.SetHandle(this.ackknowledgeHandle);
                    }
                }
                else
                {
                    log.Debug(string.Format(CustomFormatProvider.CultureInfo, "ACK received for unknown command"));

                    return;
                }
            }
            else if (responseID == this.commandNack)
            {
                if (this.command != null)
                {
                    log.Debug(string.Format(CustomFormatProvider.CultureInfo, "NACK received for command {0:D}", this.command.ID));

                    if (this.notAckknowledgeHandle >= 0)
                    {
                        this.SetHandle(this.notAckknowledgeHandle);
                    }
                }
                else
                {
                    log.Debug(string.Format(CustomFormatProvider.CultureInfo, "NACK received for unknown command"));
                }
            }
        }

        /// <summary>
        /// Has no effect while no command is pending. Otherwise it wakes the thread blocked in
        /// HandleCommand, which then returns Canceled.
        /// </summary>
        public void CancelCommand()
        {
            if (this.cancelHandle >= 0)
            {
                if (this.command != null)
                {
                    log.Debug(string.Format(CustomFormatProvider.CultureInfo, "Command {0:D} cancelled", this.command.ID));
                    this.SetHandle(this.cancelHandle);
                }
            }
        }
        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Explicit disposal signals the cancel handle, so a thread blocked in HandleCommand
        /// returns Canceled; the finalizer path skips this. After the first call, later calls
        /// neither log nor signal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed == false)
            {
                if (disposing)
                {
                    if (this.cancelHandle >= 0)
                    {
                        this.SetHandle(this.cancelHandle);
                    }
                }

                log.Debug($"CommandHandler disposed ({disposing})");
            }

            this.isDisposed = true;
        }
        #endregion

        /// <summary>
        /// Both conditions are needed: an acknowledge ID other than -1 to match a response against,
        /// and a non-zero timeout to bound the wait.
        /// </summary>
        private bool CanCommandBeHandled(CommandFrame command)
        {
            Assert.NotNull(command);

            var ackID = this.commandList.GetAcknowledgeID(command.ID);
            var timeout = this.commandList.GetTimeOut(command.ID);

            return ackID != -1 && timeout != 0;
        }

        /// <summary>
        /// Reads this.command.ID for the log entry, so it must run only while a command is set, as
        /// it does at the end of HandleCommand.
        /// </summary>
        private void CommandReset()
        {
            log.Debug(string.Format(CustomFormatProvider.CultureInfo, "Command reset {0:D}", this.command.ID));
            this.command = null;
            this.commandAck = 0;
            this.commandNack = 0;
            this.commandTimeOut = 0;
        }
    }
}
