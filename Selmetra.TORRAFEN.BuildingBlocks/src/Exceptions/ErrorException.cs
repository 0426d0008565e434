/*
 * Error-severity exception with no identifier, so it logs under UNKNOWN and clears no Flawless
 * flag; the second constructor also logs the inner chain.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.FileInfo;

namespace Selmetra.TORRAFEN.BuildingBlocks.Exceptions
{
    public class ErrorException : BaseException
    {
        public ErrorException(string message) : base(message, SourceProvider.GetSourceInfo(2), null, ExceptionSeverity.Error) { }
        public ErrorException(string message, Exception innerException) : base(message, SourceProvider.GetSourceInfo(2), innerException, null, ExceptionSeverity.Error) { }
    }
}
