using Selmetra.TORRAFEN.BuildingBlocks.Identification;



namespace Selmetra.TORRAFEN.BuildingBlocks.Collections
{
    /// <summary>
    /// Interface that defines a repository for a value map. A value map represents a table with value ids and values. 
    /// The value map represents a single record/row in a table.
    /// The value repository represents a table with many multiple record/row. The repository has the sharing model where
    /// values can be merged with commoon values.
    /// The index represents the row number.
    /// Multiple makes a shallow/deep copy of the value maps depending on the contra variance of the TVALUE genericarguments. 
    /// </summary>
    public interface IRepository<TKey, TValue> : IDentifialble
    {
        /// <summary>
        /// Gets the length of the repository. The length indicates the number of saved values records.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        int Length { get; }

        /// <summary>
        /// Gets the number of values in the values map. If 0 then the list is empty.
        /// </summary>
        /// <value>
        /// The value count.
        /// </value>
        int ValueCount { get; }

        /// <summary>
        /// Indicates if the repository contains a record/value pair with the sent record id.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <returns>Returns true if a value is found with the sent value id,
        /// false otherwise.</returns>
        bool ContainsValue(TKey valueId);

        /// <summary>
        /// Adds the sent value to the repository, identified with the sent record id. If a record already exists
        /// with the sent record id, the old value/record is replaced with the sent value/record.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <param name="value">The value.</param>
        void AddValue(TKey valueId, TValue value);

        /// <summary>
        /// Merges the values from the specified source. If a value with the same value id exists it is overwritten 
        /// if the overwrite flag is true.s
        /// </summary>
        /// <param name="source">The source of value/records to be merged with the value/record in the repository.</param>
        void MergeValues(IValueMap<TKey, TValue> source, bool overwrite = true);

        /// <summary>
        /// Saves the current page and starts a new value map, that is the last page is closed and a new opens.
        /// </summary>
        /// <seealso cref="CancelValues"/>
        void SaveValues();

        /// <summary>
        /// Cancels the saving of values and clears the current value map. In other words removes the
        /// current page and sets the last page being the current page. This function do not close the last page
        /// but just continues on this page, that is the last page is saved but the current page is cleared and
        /// adding value to the current page goes to the last page which has to be reedited.
        /// </summary>
        /// <seealso cref="SaveValues"/>
        void CancelValues();

        /// <summary>
        /// Gets the value from the repository with the sent record id. If a value/record is not found, the
        /// specified default value (by the deprecated overloaded method it was a fresh valued instance of TValue) is returned.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Returns the value with the sent value id, if value is not found the specified default 
        /// value is returned.</returns>
        TValue GetValue(TKey valueId, TValue defaultValue);

        /// <summary>
        /// Returns the saved value map at the given row index, as counted by Length.
        /// </summary>
        IValueMap<TKey, TValue> GetSavedValues(int index);

        /// <summary>
        /// Creates an array from the elements at all indexes for the sent value id. If the value id not found 
        /// the sent default value is returned at the specific array position.
        /// </summary>
        /// <param name="valueId">The value id.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Returns an array of TValue.</returns>
        TValue[] ToArray(TKey valueId, TValue defaultValue);
    }
}
