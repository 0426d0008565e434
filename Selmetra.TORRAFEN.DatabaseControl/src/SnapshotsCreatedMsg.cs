/*
 * Carries newly created snapshots, plus any nested ones, as read-only collections that can be
 * built only through three factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmetra.TORRAFEN.DatabaseControl;

public class SnapshotsCreatedMsg
{
    public IReadOnlyCollection<Snapshot> Snapshots { get; }
    public IReadOnlyCollection<Snapshot> NestedSnapshots { get; }

    public static SnapshotsCreatedMsg One(Snapshot snapshot) =>
        new(new[] { snapshot }, Array.Empty<Snapshot>());

    /// <summary>
    /// ToArray copies the sequence, so later changes to the source do not alter the message.
    /// </summary>
    public static SnapshotsCreatedMsg Multiple(IEnumerable<Snapshot> snapshots) =>
        new(snapshots.ToArray(), Array.Empty<Snapshot>());

    /// <summary>
    /// A null nested array becomes empty, so NestedSnapshots is never null.
    /// </summary>
    public static SnapshotsCreatedMsg Nested(Snapshot snapshot, Snapshot[]? nestedSnapshots) =>
        new(new[] { snapshot }, nestedSnapshots ?? Array.Empty<Snapshot>());

    private SnapshotsCreatedMsg(IReadOnlyCollection<Snapshot> snapshots, IReadOnlyCollection<Snapshot> nestedSnapshots)
    {
        Snapshots = snapshots ?? throw new ArgumentNullException(nameof(snapshots));
        NestedSnapshots = nestedSnapshots ?? throw new ArgumentNullException(nameof(nestedSnapshots));

    }
}
