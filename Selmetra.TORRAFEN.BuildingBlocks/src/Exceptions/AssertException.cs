/*
 * Error-severity exception, logged when constructed, with no identifier, so its log line names
 * UNKNOWN.
 */
using Selmetra.TORRAFEN.BuildingBlocks.FileInfo;

namespace Selmetra.TORRAFEN.BuildingBlocks.Exceptions
{
    public class AssertException : BaseException
    {
        public AssertException(string message) : base(message, SourceProvider.GetSourceInfo(3), null, ExceptionSeverity.Error) { }
    }
}
