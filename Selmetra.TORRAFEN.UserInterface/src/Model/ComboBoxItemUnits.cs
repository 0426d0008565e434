/*
 * Immutable list entry that pairs a unit's display text with its exponent, prefix text and prefix
 * id, all fixed by the constructor.
 */
using System;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    public class ComboBoxItemUnits
    {
        public ComboBoxItemUnits(String unit, int exponent, String prefixShortcut, UnitPrefixId unitId)
        {
            // The prefix goes before the unit, so "k" and "Hz" display as "kHz".
            DisplayItem = prefixShortcut + unit;
            Exponent = exponent;
            PrefixShortcut = prefixShortcut;
            UnitId = unitId;
        }

        public string DisplayItem { get; private set; }

        public int Exponent { get; private set; }

        public string PrefixShortcut { get; private set; }

        public UnitPrefixId UnitId { get; private set; }
    }
}
