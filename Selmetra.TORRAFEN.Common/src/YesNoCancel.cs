namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Outcome of an operation that can succeed, be declined, or fail/be cancelled.
    /// </summary>
    public enum YesNoCancel
    {
        Yes,
        No,
        Cancel
    }
}
