namespace Selmetra.TORRAFEN.BuildingBlocks.Assertion
{
    /// <summary>
    /// How deep an assertion checks: Level1 is the basic check.
    /// </summary>
    public enum Interrogation
    {
        Level1
    }
}
