using System;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Runs an action whose failure does not matter to the caller: any exception it throws is swallowed.
    /// </summary>
    public static class CatchException
    {
        public static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
            }
        }
    }
}
