using System;

namespace IXTADOR.Shared.Services
{
    /// <summary>
    /// Wrapper class for cachable data.
    /// </summary>
    /// <typeparam name="T">Type of the data to cache</typeparam>
    public class Cachable<T>
    {
        /// <summary>
        /// Initializes an instance of <see cref="Cachable{T}"/>.
        /// </summary>
        /// <param name="modifiedDate">The date this data was last modified</param>
        /// <param name="data">The data to cache</param>
        /// <param name="didChange">Tracks whether the last update change the underlying data object</param>
        public Cachable(DateTime modifiedDate, T data, bool didChange)
        {
            // All three values are fixed at construction; a new instance is needed to record a
            // later update.
            ModifiedDate = modifiedDate;
            Data = data;
            // DidChange lets callers skip work when a refresh returned the same data under a new
            // date.
            DidChange = didChange;
        }

        /// <summary>
        /// The date this data was last modified.
        /// </summary>
        public DateTime ModifiedDate { get; }
        /// <summary>
        /// The data to cache.
        /// </summary>
        public T Data { get; }
        /// <summary>
        /// Tracks whether the last update change the underlying data object.
        /// </summary>
        public bool DidChange { get; }
    }
}
