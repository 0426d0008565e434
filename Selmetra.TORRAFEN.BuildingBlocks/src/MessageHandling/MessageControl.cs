/*
 * Routes user messages and error notices to an IMessageUserInterface, translating the sender and
 * message ids first when asked to and a TranslationControl is set. ReportMessage queues a
 * ParameterEvent on a dispatcher started in the constructor, whose handler later calls
 * OnAsyncMessage; the HandleMessage, HandleMessageException and HandleError calls go straight to
 * OnSyncMessage and return the user's choice. The error methods log details and show a generic
 * "InspectLogFile" message. MessageUserInterface must be set before any message is shown.
 */
using System;
using System.ComponentModel;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Translating;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.BuildingBlocks.MessageHandling
{
  public class MessageControl : IMessageControl, IDisposable
  {
    /// <summary>
    /// Owned by this instance: started in the constructor and stopped in Dispose, which the
    /// finalizer also calls.
    /// </summary>
    private readonly EventDispatcher messageDispatcher;

    private readonly ILogger log = Log.ForContext<MessageControl>();

    public MessageControl()
    {
      this.messageDispatcher = new EventDispatcher("MessageDispatcher", this);
      // Starting here lets ReportMessage queue events right after construction.
      this.messageDispatcher.Start(new int?());
    }

    ~MessageControl()
    {
      this.Dispose();
    }

    public ITranslationControl TranslationControl { get; set; }

    public IMessageUserInterface MessageUserInterface { get; set; }

    public event EventHandler ExitApplication;

    public void ReportMessage(string sender, string messageId, bool translate = true)
    {
      Assert.NotNullOrEmpty(sender, "Sender not specified");
      Assert.NotNullOrEmpty(messageId, "MessageID not specified");
      // Without a TranslationControl, or with translate false, the ids are shown exactly as given.
      if (translate && (this.TranslationControl != null && !string.IsNullOrEmpty(sender)) && !string.IsNullOrEmpty(messageId))
      {
        sender = this.TranslationControl.Translate(sender);
        messageId = this.TranslationControl.Translate(messageId);
      }
      // The message id is the only parameter, at index 0, where AsyncMessageHandler reads it back
      // with GetString(0); the sender travels as the event's sender object.
      ParameterEventArgs eventArgs = new ParameterEventArgs(new object[1] { (object) messageId });
      ParameterEvent parameterEvent = new ParameterEvent("Message", (object) sender, eventArgs);
      parameterEvent.Attach(new ParameterEventHandler(this.AsyncMessageHandler));
      // Returns once the event is queued; the message is shown later, when the dispatcher runs
      // AsyncMessageHandler.
      this.messageDispatcher.AddEvent(parameterEvent);
    }

    public MessageResult HandleMessage(string sender,
      string messageId,
      MessageButtons messageButtons,
      MessageIcon messageIcon,
      bool translate = true)
    {
      Assert.NotNullOrEmpty(sender, "Sender not specified");
      Assert.NotNullOrEmpty(messageId, "MessageID not specified");
      Assert.NotNull(messageButtons, "MessageButtons not specified");
      Assert.NotNull(messageIcon, "MessageIcon not specified");
      if (translate && this.TranslationControl != null && !string.IsNullOrEmpty(sender) && !string.IsNullOrEmpty(messageId))
      {
        sender = this.TranslationControl.Translate(sender);
        messageId = this.TranslationControl.Translate(messageId);
      }
      // Blocks until the user interface returns the user's choice.
      return this.OnSyncMessage(sender, messageId, messageButtons, messageIcon);
    }

    public MessageResult HandleMessageException(string sender,
      string messageId,
      string exMessage,
      MessageButtons messageButtons,
      MessageIcon messageIcon,
      bool translate = true)
    {
      Assert.NotNullOrEmpty(sender, "Sender not specified");
      Assert.NotNullOrEmpty(messageId, "MessageID not specified");
      Assert.NotNull(messageButtons, "MessageButtons not specified");
      Assert.NotNull(messageIcon, "MessageIcon not specified");
      if (translate && this.TranslationControl != null && !string.IsNullOrEmpty(sender) && !string.IsNullOrEmpty(messageId))
      {
        sender = this.TranslationControl.Translate(sender);
        // exMessage is added only in this branch, after one space: a translated "See log" with
        // "Disk full" becomes "See log Disk full".
        messageId = this.TranslationControl.Translate(messageId) + " " + exMessage;
      }
      return this.OnSyncMessage(sender, messageId, messageButtons, messageIcon);
    }

    public void ReportError(string sender, string errorMessage, Exception exception)
    {
      Assert.NotNullOrEmpty(sender, "Sender not specified");
      Assert.NotNull(exception, "Exception not specified");

      // String concatenation turns a null errorMessage into an empty string, so logging cannot
      // fail on it.
      this.log.Error("Exception caught by " + sender);
      this.log.Information("Error message: " + errorMessage);
      this.log.Information("Inner exception: " + exception.Message);

      // Non-blocking: the user sees only a pointer to the log, while the details stay in the log.
      this.ReportMessage("ProgramError", "InspectLogFile");
    }

    public MessageResult HandleError(string sender, string errorMessage, Exception exception)
    {
      Assert.NotNullOrEmpty(sender, "Sender not specified");
      Assert.NotNull(exception, "Inner exception not specified");

      this.log.Error("Exception caught by " + sender);
      this.log.Information("Error message: " + errorMessage);
      this.log.Information("Inner exception: " + exception.Message);

      // Prefers the inner exception's text: a wrapper around an inner "Disk full" exception shows
      // "Disk full".
      string exMessage = exception.InnerException != null ? exception.InnerException.Message : exception.Message;
      // The user's Abort, Retry or Ignore choice is returned to the caller.
      return this.HandleMessageException("ProgramError", "InspectLogFile", exMessage, MessageButtons.AbortRetryIgnore, MessageIcon.Error);
    }

    public void ApplicationExit(string sender,
      bool userNotify,
      FatalException exception = null)
    {
      Assert.NotNullOrEmpty(sender, "Sender not specified");
      if (exception != null)
      {
        this.log.Fatal("Fatal error triggered by " + sender);
        this.log.Information("Inner exception: " + exception.Message);
      }
      // Shown synchronously, so the user dismisses the notice before exit is signalled.
      if (userNotify)
        this.MessageUserInterface.ShowMessage(sender, "ApplicationExit", MessageButtons.OK, MessageIcon.Information);
      // Exit handlers run on a worker thread, so ApplicationExit returns without waiting for them.
      BackgroundWorker backgroundWorker = new BackgroundWorker();
      backgroundWorker.DoWork += (DoWorkEventHandler) ((s, e)=>
      {
        // Reading the delegate into a local means an unsubscribe between the null check and the
        // call cannot cause a null invocation.
        EventHandler exitApplication = this.ExitApplication;
        if (exitApplication == null)
          return;
        // The argument passed to handlers is true for a normal exit and false when a
        // FatalException was given.
        bool flag = exception == null;
        DoWorkEventArgs doWorkEventArgs = new DoWorkEventArgs((object) flag);
        exitApplication(s, doWorkEventArgs);
      });
      backgroundWorker.RunWorkerAsync();

    }

    public void Dispose()
    {
      // Stops the dispatcher, so no queued messages are handled after this.
      this.messageDispatcher.Stop();
    }

    protected virtual void OnAsyncMessage(string sender, string message)
    {
      // Fails through Assert when no user interface has been set.
      Assert.NotNull(this.MessageUserInterface, "MessageUserInterface not available");
      this.MessageUserInterface.ShowMessage(sender, message, MessageButtons.OK, MessageIcon.Information);
    }

    protected virtual MessageResult OnSyncMessage(string sender,
      string message,
      MessageButtons messageButtons,
      MessageIcon messageIcon)
    {
      Assert.NotNull(this.MessageUserInterface, "MessageUserInterface not available");
      return this.MessageUserInterface.ShowMessage(sender, message, messageButtons, messageIcon);
    }

    private void AsyncMessageHandler(object sender, ParameterEventArgs eventArgs)
    {
      // The cast relies on ReportMessage always queueing a string sender.
      this.OnAsyncMessage((string) sender, eventArgs.Parameters.GetString(0));
    }
  }
}
