using System;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;

namespace Selmetra.TORRAFEN.BuildingBlocks.MessageHandling
{
    /// <summary>
    /// Interface of the message handler service.
    /// </summary>
    /// <MetaDataID>{76d61873-a281-41bd-80e3-90e3b5135d40}</MetaDataID>
    public interface IMessageControl : IDisposable
    {
        /// <summary>
        /// Reports a message with the option of translating.
        /// </summary>
        /// <param name="sender">The mesage sender.</param>
        /// <param name="messageId">The message symbolic identification.</param>
        /// <param name="translate">if set to <c>true</c> then translate.</param>
        /// <MetaDataID>{d1004d76-856a-47aa-8c21-e85a12b0449a}</MetaDataID>
        void ReportMessage(string sender, string messageId, bool translate = true);
        /// <summary>
        /// Handles the report message.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageButtons">The message buttons_.</param>
        /// <param name="messageIcon">The message icon_.</param>
        /// <param name="translate">if set to <c>true</c> [translate].</param>
        /// <MetaDataID>{c610c9dd-6c08-41c9-991d-4992fd17e100}</MetaDataID>
        MessageResult HandleMessage(string sender, string messageId, MessageButtons messageButtons,
                                    MessageIcon messageIcon, bool translate = true);
        /// <summary>
        /// Reports an exception error.
        /// </summary>
        /// <param name="sender">The sender of the error.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The error exception.</param>
        /// <MetaDataID>{fa65a51f-4401-4d68-bd6c-08d427c17371}</MetaDataID>
        void ReportError(string sender, string errorMessage, Exception exception);
        /// <summary>
        /// Handles the report error.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="exception">The exception.</param>
        /// <MetaDataID>{a1a6d505-5a97-4df1-a755-5421161cb298}</MetaDataID>
        MessageResult HandleError(string sender, string errorMessage, Exception exception);

        /// <summary>
        /// The last call a user has before closing the application. All result must be saved at this point.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="userNotify">If true the user will be notified if an error occurs.</param>
        /// <param name="exception">Indicates if the exit is due to a fatal exception</param>
        /// <MetaDataID>{17f1a740-f30f-4556-a939-72d8de3afe8e}</MetaDataID>
        void ApplicationExit(string sender, bool userNotify, FatalException exception = null);
    }
}
