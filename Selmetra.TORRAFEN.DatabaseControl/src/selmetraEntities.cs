/*
 * Entity Framework object context for the selmetra model. Each constructor binds to the
 * selmetraEntities container, through a named connection string, an explicit connection string or
 * an existing EntityConnection, and turns on lazy loading. The five entity sets are created on
 * first access and then cached. The AddTo methods attach new entities, which are inserted at the
 * next SaveChanges.
 */
using System.Data.Objects;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public class selmetraEntities : ObjectContext
    {
        /// <summary>
        /// The "name=" form looks up the connection string called selmetraEntities in the
        /// application configuration.
        /// </summary>
        public selmetraEntities()
            : base("name=selmetraEntities", "selmetraEntities")
        {
            // Lazy loading fetches related entities from the database when a navigation property
            // is first read, which needs the context still undisposed.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        public selmetraEntities(string connectionString) : base(connectionString, "selmetraEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Database.UseEntityFramework and its version-12 upgrade step use this overload with a
        /// connection built by CreateConnection.
        /// </summary>
        public selmetraEntities(System.Data.EntityClient.EntityConnection connection)
            : base(connection, "selmetraEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        #region ObjectSet Properties

        /// <summary>
        /// Each backing field stays null until its property is first read.
        /// </summary>
        private ObjectSet<Identification> _Identifications;
        private ObjectSet<Version> _Versions;
        private ObjectSet<Setup> _Setups;
        private ObjectSet<Waveform> _Waveforms;
        private ObjectSet<Snapshot> _Snapshots;

        public ObjectSet<Identification> Identifications
        {
            get
            {
                if ((_Identifications == null))
                {
                    // The name passed to CreateObjectSet must match an entity set name in the
                    // model's container.
                    _Identifications = base.CreateObjectSet<Identification>("Identifications");
                }
                return _Identifications;
            }
        }

        public ObjectSet<TORRAFEN.DatabaseControl.Version> Versions
        {
            get
            {
                if ((_Versions == null))
                {
                    _Versions = base.CreateObjectSet<TORRAFEN.DatabaseControl.Version>("Versions");
                }
                return _Versions;
            }
        }

        public ObjectSet<Setup> Setups
        {
            get
            {
                if ((_Setups == null))
                {
                    _Setups = base.CreateObjectSet<Setup>("Setups");
                }
                return _Setups;
            }
        }

        public ObjectSet<Waveform> Waveforms
        {
            get
            {
                if ((_Waveforms == null))
                {
                    _Waveforms = base.CreateObjectSet<Waveform>("Waveforms");
                }
                return _Waveforms;
            }
        }

        public ObjectSet<Snapshot> Snapshots
        {
            get
            {
                if ((_Snapshots == null))
                {
                    _Snapshots = base.CreateObjectSet<Snapshot>("Snapshots");
                }
                return _Snapshots;
            }
        }

        #endregion

        #region AddTo Methods
        public void AddToIdentifications(Identification identification)
        {
            // AddObject locates the set by this name, so it must match the name used by the
            // corresponding property.
            base.AddObject("Identifications", identification);
        }

        public void AddToVersions(TORRAFEN.DatabaseControl.Version version)
        {
            base.AddObject("Versions", version);
        }

        public void AddToSetups(Setup setup)
        {
            base.AddObject("Setups", setup);
        }

        public void AddToWaveforms(Waveform waveform)
        {
            base.AddObject("Waveforms", waveform);
        }

        public void AddToSnapshots(Snapshot snapshot)
        {
            base.AddObject("Snapshots", snapshot);
        }

        #endregion
    }
}
