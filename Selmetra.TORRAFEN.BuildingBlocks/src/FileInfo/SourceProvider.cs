using System.Diagnostics;

namespace Selmetra.TORRAFEN.BuildingBlocks.FileInfo
{
    /// <summary>
    /// Describes a caller further up the stack, for the log of an exception.
    /// </summary>
    public static class SourceProvider
    {
        /// <summary>
        /// The method, file and line of the frame that many frames above the caller of this method.
        /// </summary>
        public static string GetSourceInfo(int frames)
        {
            var frame = new StackFrame(frames, true);
            var method = frame.GetMethod();
            var name = method == null ? "unknown" : $"{method.DeclaringType?.FullName}.{method.Name}";
            return $"Source: {name} in {frame.GetFileName() ?? "unknown file"} line {frame.GetFileLineNumber()}";
        }
    }
}
