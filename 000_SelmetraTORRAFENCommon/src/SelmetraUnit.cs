namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A measuring unit, looked up by its code.
    /// </summary>
    public class SelmetraUnit
    {
        private SelmetraUnit(SelmetraUnitId id)
        {
            Id = id;
        }

        public SelmetraUnitId Id { get; }

        public static SelmetraUnit For(SelmetraUnitId id)
        {
            return new SelmetraUnit(id);
        }
    }
}
