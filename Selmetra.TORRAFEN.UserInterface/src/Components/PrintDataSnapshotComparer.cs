/*
 * Orders snapshot models by snapshot timestamp, earliest first.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.UserInterface.Model;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    internal class PrintDataSnapshotComparer : IComparer<SnapshotModel>
    {
        public int Compare(SnapshotModel x, SnapshotModel y)
        {
            // Null models throw instead of sorting to one end.
            if (x == null || y == null)
            {
                throw new Exception("Cannot compare if object is null!");
            }

            // If either timestamp is missing, or both are equal, the pair counts as equal, so a
            // snapshot without a timestamp ranks level with every other snapshot.
            if (y.Snapshot.TimeStamp.HasValue)
            {
                if (x.Snapshot.TimeStamp.HasValue)
                {
                    var result = x.Snapshot.TimeStamp.Value;

                    if (result < y.Snapshot.TimeStamp.Value)
                        return -1;
                    else if (result > y.Snapshot.TimeStamp.Value)
                        return 1;
                }
            }
            return 0;
        }
    }
}
