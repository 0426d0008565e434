namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a method the compiler runs when the assembly is loaded; declared locally because the target
    /// framework lacks it (internal, so it clashes with no other assembly).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
