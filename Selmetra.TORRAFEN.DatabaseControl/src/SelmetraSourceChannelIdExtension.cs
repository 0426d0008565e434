/*
 * Maps each SelmetraSourceChannelID to the SourceChannelID of the same name, turning None into
 * null. Any value not listed in the switch throws ArgumentOutOfRangeException instead of passing
 * through.
 */
using System;

namespace Selmetra.TORRAFEN.DatabaseControl;

public static class SelmetraSourceChannelIdExtension
{
    public static SourceChannelID? Normalize(this SelmetraSourceChannelID id)
    {
        return id switch
        {
            SelmetraSourceChannelID.None => null,
            SelmetraSourceChannelID.InputA => SourceChannelID.InputA,
            SelmetraSourceChannelID.InputB => SourceChannelID.InputB,
            SelmetraSourceChannelID.InputC => SourceChannelID.InputC,
            SelmetraSourceChannelID.InputD => SourceChannelID.InputD,
            SelmetraSourceChannelID.InputExt => SourceChannelID.InputExt,
            SelmetraSourceChannelID.InputABorCD => SourceChannelID.InputABorCD,
            SelmetraSourceChannelID.InputBAorDC => SourceChannelID.InputBAorDC,
            _ => throw new ArgumentOutOfRangeException(nameof(id), id, null),
        };
    }
}
