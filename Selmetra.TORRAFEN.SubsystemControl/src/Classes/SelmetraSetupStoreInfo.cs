/*
 * Keeps stored setups keyed by setup number, together with display flags and usage counts;
 * AddSetup keeps SetupsUsed equal to the number of stored setups.
 */
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// stored setup info block class
    /// </summary>
    public class SelmetraSetupStoreInfo
    {
        // variables
        private int                               setupsUsed;
        private readonly Dictionary<int, SelmetraSetup> storedSetups = new Dictionary<int, SelmetraSetup>();

        // constructors
        public SelmetraSetupStoreInfo()
        {
            CanOpenAllStored       = true;
            ShowTimestampsInCombo  = true;
        }

        // properties
        public bool CanOpenAllStored { get; set; }

        public bool ShowTimestampsInCombo { get; set; }

        public Dictionary<int, SelmetraSetup> StoredSetups => storedSetups;

        /// <summary>
        /// Set by callers; nothing here ties it to the number of stored setups.
        /// </summary>
        public int SetupsTotal { get; set; }

        public int SetupsUsed
        {
            get => setupsUsed;
            set => setupsUsed = value;
        }

        public void AddSetup(int setupNumber, SelmetraSetup setup)
        {
            // Dictionary.Add throws on a duplicate setup number, and SetupsUsed is then not
            // updated.
            storedSetups.Add(setupNumber, setup);
            setupsUsed = storedSetups.Count;
        }
    }
}
