using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Extensions;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Redux
{
    public static class DidChangeExtensions
    {
        /// <summary>
        /// DidChange helper method
        /// </summary>
        /// <param name="object"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static KeyValuePair<string, DateTime?> LastUpdated<T>(this UpdateObject<T> @object, string key)
        {
            // Null object gives a null date, which DidChange treats like an unfetched value.
            return new KeyValuePair<string, DateTime?>(key, @object?.LastUpdated);
        }

        /// <summary>
        /// DidChange helper method
        /// </summary>
        /// <param name="object"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static KeyValuePair<string, DateTime?> LastStatusChange<T>(this UpdateObject<T> @object, string key)
        {
            // Pairs with DidChange to detect status changes; null object gives a null date.
            return new KeyValuePair<string, DateTime?>(key, @object?.LastStatusChange);
        }
    }
}
