/*
 * Error-severity exception tied to an identifiable object. Building one logs the message under
 * that object's Identification and sets its Flawless to false when the object is non-null;
 * EventControl wraps each failed call this way.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.FileInfo;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Exceptions
{
    public class SmartException : BaseException
    {
        public SmartException(string message, IDentifialble identifier) : base(message, SourceProvider.GetSourceInfo(2), identifier, ExceptionSeverity.Error) { }

        public SmartException(string message, Exception innerException, IDentifialble identifier) :
            base(message, SourceProvider.GetSourceInfo(2), innerException, identifier, ExceptionSeverity.Error)
        { }
    }
}
