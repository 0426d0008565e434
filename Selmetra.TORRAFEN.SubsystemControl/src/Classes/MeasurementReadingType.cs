/*
 * Plain value struct for one reading's configuration: its SelmetraReadingID, an active flag, the
 * source channel, unit, characteristic, presentation and resolution. Assignment copies all seven
 * fields.
 */
using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public struct MeasurementReadingType
    {
        public SelmetraReadingID           Id;
        public Boolean                  Active;
        public SourceChannelID          SourceChannel;
        public SelmetraUnitId              Unit;
        public SelmetraCharacteristicID    Characteristic;
        public SelmetraPresentationID      Presentation;
        public Single                   Resolution;
    }
}
