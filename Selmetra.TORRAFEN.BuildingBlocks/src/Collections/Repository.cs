using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Selmetra.TORRAFEN.BuildingBlocks.Collections
{
    /// <summary>
    /// Provides a temporal repository for values. May in addition store a history.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public class Repository<TKey, TValue> : IRepository<TKey, TValue>, IDentifialble
    {
        #region Construction

        /// <summary>
        /// Creates a value history instance.
        /// </summary>
        /// <param name="identification">The identification.</param>
        /// <param name="holdPreviousValues">true if we want to hold the previous values; otherwise false.</param>
        public Repository(string identification, bool holdPreviousValues)
        {
            // The history needs an identification because every value map it creates is named from
            // it.
            Assert.NotNullOrEmpty(identification);

            Identification = identification;
            
            Flawless = true;
            
            this.holdPreviousValues = holdPreviousValues;

            // The history must exist before CreateNewValueMap, which reads its count to name and
            // index the first map.
            theRepository = new Collection<IValueMap<TKey, TValue>>();

            // There is always an active map from here on, so saving and cancelling only ever swap
            // it and never leave it null.
            CreateNewValueMap();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the identification.
        /// </summary>
        /// <value>
        /// The identification.
        /// </value>
        public string Identification
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether all values are correct.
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
        /// Gets the number of value maps stored in the value history.
        /// </summary>
        public int Length
        {
            get
            {
                lock (mutex)
                {
                    return theRepository.Count;
                }
            }
        }

        /// <summary>
        /// Counts the entries in the active map only, not in the saved history.
        /// </summary>
        public int ValueCount
        {
            get
            {
                try
                {
                    // The active map is read and written outside the lock, so a concurrent save or
                    // cancel can swap it between the check and its use.
                    Assert.NotNull(activeValueMap);

                    return activeValueMap.Count;
                }
                catch (Exception exception)
                {
                    throw new SmartException("ValueCount failed", exception, this);
                }
            }
        }

        #endregion

        #region Methods

        #region Value Methods

        /// <summary>
        /// Determines whether the specified valueTypeId contains key.
        /// </summary>
        /// <param name="valueId">The valueId.</param>
        /// <returns>
        ///   <c>true</c> if the specified value contains key; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsValue(TKey valueId)
        {
            try
            {
                Assert.NotNull(valueId);
                Assert.NotNull(activeValueMap);

                return activeValueMap.ContainsKey(valueId);
            }
            catch (Exception exception)
            {
                throw new SmartException("ContainsValue failed", exception, this);
            }
        }

        /// <summary>
        /// Will add a value with a given TValueType id.
        /// </summary>
        /// <param name="valueId">The TValueType id.</param>
        /// <param name="value">The value to be added.</param>
        public void AddValue(TKey valueId, TValue value)
        {
            try
            {
                Assert.NotNull(valueId);
                Assert.NotNull(activeValueMap);

                // A value already stored under the id is replaced.
                activeValueMap[valueId] = value;
            }
            catch (Exception exception)
            {
                throw new SmartException("AddValue failed", exception, this);
            }
        }

        /// <summary>
        /// Merges input value maps with the current.
        /// </summary>
        /// <param name="source">The source value map.</param>
        /// <param name="overwrite">If true overwrite values already in the current value map.</param>
        public void MergeValues(IValueMap<TKey, TValue> source, bool overwrite = true)
        {
            try
            {
                Assert.NotNull(source);
                Assert.NotNull(activeValueMap);

                activeValueMap.Merge(source, overwrite);
            }
            catch (Exception exception)
            {
                throw new SmartException("MergeValues failed", exception, this);
            }
        }

        /// <summary>
        /// Appends the current value map to the value history.
        /// </summary>
        public void SaveValues()
        {
            // The map is stored as is, not copied, so callers holding the old active map still see
            // changes made to it after saving.
            lock (mutex)
            {
                theRepository.Add(activeValueMap);
            }

            // With holdPreviousValues set, the new map starts as a copy of the one just saved, so
            // values carry over to the next set.
            CreateNewValueMap();
        }

        /// <summary>
        /// Cancels the the changes made to the current value map.
        /// </summary>
        public void CancelValues()
        {
            // Discards the active map, but with holdPreviousValues set the new map is filled from
            // the discarded one, so nothing is lost.
            CreateNewValueMap();
        }

        /// <summary>
        /// Gets a value with a given TValueType id. If the value with the given id does not exist, we return the given default value.
        /// </summary>
        /// <param name="valueId">The TValueType id.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value if found; otherwise the default value.</returns>
        public TValue GetValue(TKey valueId, TValue defaultValue)
        {
            try
            {
                Assert.NotNull(valueId);
                Assert.NotNull(activeValueMap);

                if (activeValueMap.TryGetValue(valueId, out TValue value))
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
        /// Gets the saved values stored in the history. If no measure vector is found at the given index, we return null.
        /// </summary>
        /// <param name="index">Index of the measurement.</param>
        /// <returns>The meaure vector on the given index. Null if not found.</returns>
        public IValueMap<TKey, TValue> GetSavedValues(int index)
        {
            lock (mutex)
            {
                try
                {
                    // Length takes the same lock again, which works because Monitor locks are
                    // reentrant. An empty history gives the range 0 to -1, so every index fails.
                    Assert.IsWithinRange(index, 0, Length - 1);
                    Assert.NotNull(theRepository);

                    return theRepository[index];
                }
                catch (Exception exception)
                {
                    throw new SmartException("GetSavedValues failed", exception, this);
                }
            }
        }

        /// <summary>
        /// Converts the given repository to an array.
        /// </summary>
        /// <param name="valueId">The value id to use when populating the array.</param>
        /// <param name="defaultValue">The default value to use if valueId is not found.</param>
        /// <returns></returns>
        public TValue[] ToArray(TKey valueId, TValue defaultValue)
        {
            try
            {
                Assert.NotNull(valueId);
                Assert.NotNull(theRepository);

                int index = 0;

                // The history is enumerated below without the lock, so a save in between can
                // change its size and break the enumeration.
                TValue[] result = new TValue[Length];

                foreach (IValueMap<TKey, TValue> valueMap in theRepository)
                {
                    // Gives one element per saved map in save order, with the default filling maps
                    // that lack the key, e.g. maps {a=1}, {}, {a=3} with default 0 give [1, 0, 3].
                    if (!valueMap.TryGetValue(valueId, out TValue value))
                    { 
                        value = defaultValue;
                    }

                    result[index++] = value;
                }

                return result;
            }
            catch (Exception exception)
            {
                throw new SmartException("ToArray failed", exception, this);
            }
        }
        #endregion

        /// <summary>
        /// Replaces the active map under the lock and names it after the next history slot, e.g.
        /// "Id[2]" with index 2 when two maps are already saved.
        /// </summary>
        private void CreateNewValueMap()
        {
            lock (mutex)
            {
                try
                {
                    //
                    // Preserve the orginal value map in case we are to hold the
                    // values it contains in the new value map.
                    //
                    IValueMap<TKey, TValue> original = activeValueMap;

                    //
                    // Create a new value map.
                    //
                    activeValueMap = new ValueMap<TKey, TValue>(Identification + "[" + theRepository.Count.ToString() + "]", theRepository.Count);

                    Assert.NotNull(activeValueMap);

                    //
                    // Pull the values from the previous value map?
                    //
                    if (this.holdPreviousValues && original != null)
                    {
                        // Uses Merge's default overwrite; the new map is empty, so every entry of
                        // the original is copied.
                        activeValueMap.Merge(original);
                    }
                }
                catch (Exception exception)
                {
                    throw new SmartException("CreateNewValueMap failed", exception, this);
                }
            }
        }
        #endregion

        #region Data
        private readonly Collection<IValueMap<TKey, TValue>> theRepository;
        private IValueMap<TKey, TValue> activeValueMap;
        private readonly bool holdPreviousValues;
        private readonly object mutex = new object();
        #endregion
    }
}
