using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmetra.TORRAFEN.BuildingBlocks.Collections
{
    /// <summary>
    /// The instantiation of a value map.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public class ValueMap<TKey, TValue> : ConcurrentDictionary<TKey, TValue>, IValueMap<TKey, TValue>, IDentifialble
    {
        #region Construction

        /// <summary>
        /// Creates a value map.
        /// </summary>
        /// <param name="identification">The value map id.</param>
        /// <param name="index">The index of the value map in it's repository.</param>
        public ValueMap(string identification, long index)
        {
            // Unlike the copy constructor, this one leaves Flawless at false.
            Assert.NotNullOrEmpty(identification);

            Identification = identification;

            Index = index;
        }

        /// <summary>
        /// Creates a value map from a existing value map.
        /// </summary>
        /// <param name="identification">The replication identification.</param>
        /// <param name="source">The source value map.</param>
        public ValueMap(string identification, IValueMap<TKey, TValue> source)
        {
            Assert.NotNullOrEmpty(identification);
            Assert.NotNull(source);

            Identification = identification;

            Flawless = true;

            // The copy keeps the source's index, not a new position.
            Index = source.Index;

            //
            // Copy the content...
            //
            Merge(source);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets identification.
        /// </summary>
        /// <value>
        /// The identification.
        /// </value>
        public string Identification
        {
            get;
            private set;
        }

        /// <summary>
        /// Flags that all the values in this map are good.
        /// </summary>
        /// <value>
        /// Flawless.
        /// </value>
        public bool Flawless
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the index of the value map.
        /// </summary>
        public long Index
        {
            get;
            private set;
        }
        #endregion

        #region Value Methods
        /// <summary>
        /// Determines whether the specified valueTypeId has a given value.
        /// </summary>
        /// <param name="valueId">The valueId.</param>
        /// <returns>
        ///   <c>true</c> if the specified value has valueId; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsValue(TKey valueId)
        {
            try
            {
                Assert.NotNull(valueId);

                // Checks keys, not values, despite the name.
                return base.ContainsKey(valueId);
            }
            catch (Exception exception)
            {
                throw new SmartException("ContainsValue failed", exception, this);
            }
        }

        /// <summary>
        /// Gets a value from the map. If the value does not exist, we return the default value given.
        /// </summary>
        /// <param name="valueId">The valueId.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value.</returns>
        public TValue GetValue(TKey valueId, TValue defaultValue)
        {
            try
            {
                Assert.NotNull(valueId);

                if (base.TryGetValue(valueId, out TValue value))
                {
                    return value;
                }

                return defaultValue;
            }
            catch (Exception exception)
            {
                throw new SmartException("GetValue failed", exception, this);
            }
        }

        /// <summary>
        /// Adds a value to the value map.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <param name="value">The value to be added or replace the already existing value.</param>
        public void AddOrReplace(TKey valueId, TValue value)
        {
            try
            {
                Assert.NotNull(valueId);

                // The check and the write are separate steps; the indexer alone would add or
                // replace the same way.
                if (ContainsKey(valueId))
                {
                    this[valueId] = value;
                }
                else
                {
                    TryAdd(valueId, value);
                }
            }
            catch (Exception exception)
            {
                throw new SmartException("AddOrReplace failed", exception, this);
            }
        }

        /// <summary>
        /// Merges given source with the current.
        /// </summary>
        /// <param name="source">The source map.</param>
        /// <param name="overwrite">If true overwrite values already in the current map.</param>
        public void Merge(IValueMap<TKey, TValue> source, bool overwrite = true)
        {
            try
            {
                Assert.NotNull(source);

                // Enumerating a ConcurrentDictionary source does not lock it, so entries changed
                // meanwhile may or may not be seen.
                foreach (KeyValuePair<TKey, TValue> kv in source)
                {
                    // The check and the write are not atomic, so a concurrent writer can come in
                    // between them.
                    if (ContainsKey(kv.Key))
                    {
                        if (overwrite)
                        {
                            this[kv.Key] = kv.Value;
                        }
                    }
                    else
                    {
                        // If another thread adds the key between the check and this call, TryAdd
                        // returns false and the source value is dropped, even with overwrite set.
                        TryAdd(kv.Key, kv.Value);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new SmartException("Merge failed", exception, this);
            }
        }
        #endregion
    }
}
