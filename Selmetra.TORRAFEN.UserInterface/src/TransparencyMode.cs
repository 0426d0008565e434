namespace Selmetra.TORRAFEN.UserInterface
{
    /// <summary>
    /// Whether the analyse chart draws its series see-through; toggled with GetNext.
    /// </summary>
    public enum TransparencyMode
    {
        Disabled,
        Enabled
    }
}
