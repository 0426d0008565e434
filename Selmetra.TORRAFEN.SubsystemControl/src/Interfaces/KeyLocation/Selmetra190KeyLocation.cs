using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation
{
    /// <summary>
    /// The keys on the remote control view's picture of a T190 model. No key positions are known
    /// for these pictures (the program carries blank ones), so no point is on a key: a click on the
    /// picture sends nothing, as for no device.
    /// </summary>
    public class Selmetra190KeyLocation : ISelmetraKeyLocation
    {
        public Selmetra190KeyLocation(DeviceTypeHashLegacy deviceType)
        {
        }

        public SelmetraKeyID CheckKeyPressed(Int32 xPos, Int32 yPos, Int32 imageWidth)
        {
            return SelmetraKeyID.None;
        }
    }
}
