#if !NET7_0_OR_GREATER
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Specifies that an output may not be <see langword="null"/> even if the
    /// corresponding type allows it. Specifies that an input argument was
    /// not <see langword="null"/> when the call returns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class NotNullAttribute : Attribute
    {
        /// <summary>
        /// Initializes the attribute.
        /// </summary>
        public NotNullAttribute()
        {
        }
    }
}
#endif
