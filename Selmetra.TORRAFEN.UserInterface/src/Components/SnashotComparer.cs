/*
 * Orders SnapshotModel items by their snapshot's TimeStamp, earliest first. Equal times return
 * zero, so their relative order is left to the sort.
 */
using Selmetra.TORRAFEN.UserInterface.Model;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    class SnashotComparer : IComparer<SnapshotModel>
    {
        public int Compare(SnapshotModel x, SnapshotModel y)
        {
            if (x.Snapshot.TimeStamp.Value < y.Snapshot.TimeStamp.Value) return -1;
            if (x.Snapshot.TimeStamp.Value > y.Snapshot.TimeStamp.Value) return 1;
            return 0;
        }
    }
}
