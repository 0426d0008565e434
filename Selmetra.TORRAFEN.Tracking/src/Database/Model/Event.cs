/*
 * Plain row models: Event mirrors one row of the Event table, and About mirrors the single About
 * row.
 */
using System;

namespace Selmetra.TORRAFEN.Tracking.Database.Model
{
    class Event
    {
        public long Id { get; set; }
        public DateTime Created { get; set; }
        public string Json { get; set; }
    }

    class About
    {
        public int Version { get; set; }
        public int DiscardedEvents { get; set; }
        public int SentEvents { get; set; }
    }
}
