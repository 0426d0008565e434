/*
 * Fatal-severity exception that logs at Fatal level and, when given an identifier, sets that
 * object's Flawless to false. It also carries a ShowMessage flag, true by default, for whoever
 * catches it to read.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.FileInfo;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Exceptions
{
    public class FatalException : BaseException
    {
        public FatalException(string message, IDentifialble identifier = null, bool showMessage = true) :
            base(message, SourceProvider.GetSourceInfo(2), identifier, ExceptionSeverity.Fatal) =>
            ShowMessage = showMessage;

        public FatalException(string message, Exception innerException, IDentifialble identifier = null, bool showMessage = true) :
            base(message, SourceProvider.GetSourceInfo(2), innerException, identifier, ExceptionSeverity.Fatal) =>
            this.ShowMessage = showMessage;

        public bool ShowMessage { get; private set; }
    }
}
