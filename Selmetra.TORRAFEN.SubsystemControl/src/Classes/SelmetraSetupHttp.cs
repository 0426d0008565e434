/*
 * Setup built from a number and instrument type or, through the base class, from a database blob;
 * DecodeValueBlock reports success without decoding anything.
 */
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class SelmetraSetupHttp: SelmetraSetup
    {
        public SelmetraSetupHttp(int setupNumber, string instrumentType)
        {
            Number = setupNumber;
            InstrumentType = instrumentType;
        }

        public SelmetraSetupHttp(Byte[] databaseBlob, string setupDescription = null) : base(databaseBlob, setupDescription)
        {
        }

        public override bool DecodeValueBlock() => true;
    }
}
