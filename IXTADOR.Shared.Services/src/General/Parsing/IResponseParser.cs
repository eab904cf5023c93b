using System;

namespace IXTADOR.Shared.Services.General.Parsing
{
    /// <summary>
    /// Turns response text into typed objects.
    /// </summary>
    public interface IResponseParser
    {
        /// <summary>
        /// Not to be used directly. Use the generic ParseData instead.
        /// </summary>
        object ParseData(string data, Type type);
        /// <summary>
        /// Preferred entry point; the Type overload is for non-generic use only.
        /// </summary>
        T ParseData<T>(string data);
    }
}
