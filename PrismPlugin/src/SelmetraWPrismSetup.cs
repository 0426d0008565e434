using Selmetra.TORRAFEN.SubsystemControl.Classes;

namespace PrismPlugin
{
    /// <summary>
    /// Setup for the socket-connected instrument. Both constructors only forward to SelmetraSetup.
    /// </summary>
    public class SelmetraWPrismSetup : SelmetraSetup
    {
        public SelmetraWPrismSetup(int setupNumber, string instrumentType)
        {
            Number = setupNumber;
            InstrumentType = instrumentType;
        }

        public SelmetraWPrismSetup(byte[] databaseBlob, string setupDescription = null) : base(databaseBlob, setupDescription)
        {
        }

        public override bool DecodeValueBlock()
        {
            // not needed for W Prism
            return true;
        }
    }
}
