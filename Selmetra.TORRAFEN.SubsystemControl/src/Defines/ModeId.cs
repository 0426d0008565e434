/*
 * Mode names as string constants. Being const, their values are compiled into callers, so changing
 * one means rebuilding them.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public static class ModeId
    {
        public const string Idle = "Idle";
        public const string Running = "Running";
        public const string Error = "Error";
        public const string Exit = "Exit";
    }
}
