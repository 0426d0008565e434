using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Collections
{
    /// <summary>
    /// Interface of a dictionary where a value id is used to retrieve a value.
    /// </summary>
    /// <MetaDataID>{7ef49aef-f890-4d82-830c-fdc06788c26b}</MetaDataID>
    public interface IValueMap<TKey, TValue> : IDictionary<TKey, TValue>, IDentifialble
    {
        /// <summary>
        /// Gets the index of the value map in the repository.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        long Index { get; }

        /// <summary>
        /// Indicates if the value map contains a value/pair with the sent key.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <returns>Returns true if a value is found with the sent key,
        /// false otherwise.</returns>
        bool ContainsValue(TKey valueId);

        /// <summary>
        /// Gets the value from the value map with the sent value id. If a value is not found, the
        /// specified default value (by the deprecated overloaded method it was a fresh valued instance of TValue) is returned.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Returns the value with the sent value id, if value is not found the specified default 
        /// value is returned.</returns>
        TValue GetValue(TKey valueId, TValue defaultValue);

        /// <summary>
        /// Adds the sent value to the current values map, identified with the sent value id. If a value already 
        /// exists with same value id, the old valued/value pair is replaced with the sent value.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <param name="value">The value.</param>
        void AddOrReplace(TKey valueId, TValue value);

        /// <summary>
        /// Merges the specified source. If a value/value pair with the same value id exists it is overwritten 
        /// if the overwrite flag is true.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="overwrite">if set to <c>true</c> overwrite the values in the target value map.</param>
        void Merge(IValueMap<TKey, TValue> source, bool overwrite = true);
    }
}
