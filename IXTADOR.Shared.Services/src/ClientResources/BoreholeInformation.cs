/*
 * Models a borehole tree: each borehole holds sensors, each sensor holds products, and each
 * product holds per-date file counts. The borehole and product timestamps go through
 * UnixDateTimeConverter. FileInfo.Date goes through IncorrectDateTimeConverter, which writes only
 * the calendar date. On read, that converter first tries ordinary parsing. It then falls back to a
 * strict form with a leading "+" whose oversized years are replaced.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnixDateTimeConverter = IXTADOR.Shared.Services.General.Parsing.UnixDateTimeConverter;
using System;

namespace IXTADOR.Shared.Services.ClientResources
{
    public class BoreholeInformation
    {
        public string BoreholeId { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime LastModifiedDate { get; set; }
        public IEnumerable<SensorInfo> Sensor { get; set; }
    }
    
    public class SensorInfo
    {
        public Sensor SensorId { get; set; }
        public string SensorTitle { get; set; }
        public IEnumerable<ProductInfo> Products { get; set; }
    }

    public class ProductInfo
    {
        public int? FileTypeId { get; set; }
        public string FileTypeTitle { get; set; }
        public string AliasName { get; set; }
        public string InfoUrl { get; set; }
        public string Description { get; set; }
        public bool AdvancedUser { get; set; }
        public int ProductCount { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime LastModifiedDate { get; set; }
        /// <summary>
        /// Each entry pairs one calendar date with a product count for that date.
        /// </summary>
        public IEnumerable<FileInfo> FileDate { get; set; }
    }
    public class FileInfo
    {
        /// <summary>
        /// Uses the tolerant converter below. Because Date is a non-nullable DateTime, a JSON null
        /// here always throws.
        /// </summary>
        [JsonConverter(typeof(IncorrectDateTimeConverter))]
        public DateTime Date { get; set; }
        public int ProductCount { get; set; }
    }
    
    /// <summary>
    /// Reads and writes dates as plain day values. It accepts strings that DateTime.TryParse
    /// understands, a "+year-month-day" fallback form, and Date tokens.
    /// </summary>
    public class IncorrectDateTimeConverter : DateTimeConverterBase
    {
        /// <summary>
        /// Writes year, month and day as "yyyy-MM-dd", so the time of day and any offset are lost
        /// on a round trip.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is DateTime)
            {
                DateTime dateTime = (DateTime)value;
                writer.WriteValue(dateTime.ToString("yyyy-MM-dd"));
            }
            else
            {
                throw new JsonSerializationException("Expected date object value.");
            }
        }

        /// <summary>
        /// Checks the token kinds in order: Null, then String, then Date. Any other token, such as
        /// a number or boolean, throws.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Handle token type LiteralNull
            if (reader.TokenType == JsonToken.Null)
            {
                // Null is returned only when the target is DateTime?; for a plain DateTime, null
                // is an error.
                if (objectType == typeof(DateTime?))
                {
                    return null;
                }

                throw new JsonSerializationException("Cannot convert null value to DateTime.");
            }

            // Handle token type String
            if (reader.TokenType == JsonToken.String)
            {
                string dateStr = reader.Value.ToString();
                              
                DateTime dateTime;
                // If can parse directly to dateTime then everything is fine
                if (DateTime.TryParse(dateStr, out dateTime))
                    return dateTime;

                // Reached only when TryParse fails, for example on strings with a leading "+" that
                // it rejects.
                return ParseIncorrectDateFormat(dateStr);
            }

            // Handle token type Date - can return value directly
            if (reader.TokenType == JsonToken.Date && reader.Value is DateTime)
            {
                return (DateTime)reader.Value;
            }

            throw new JsonSerializationException(
                string.Format("Unexpected token parsing date. Expected String, got {0}.", reader.TokenType));
        }

        /// <summary>
        /// Accepts only strings that start with "+" and split on '-' into exactly three numeric
        /// parts. Anything else throws JsonSerializationException.
        /// </summary>
        private DateTime ParseIncorrectDateFormat(string dateStr)
        {
            if (dateStr.StartsWith("+"))
            {
                try
                {
                    // Any extra '-', such as one in a time or offset suffix, gives more than three
                    // parts and fails.
                    string[] parts = dateStr.Split('-');
                    if (parts.Length == 3)
                    {
                        // The "+" is stripped before parsing. For example, "+99999-01-02" yields
                        // year 99999, which is above 2200, so it becomes 1988-01-02.
                        int year = int.Parse(parts[0].Substring(1));
                        // check if year is incorrect
                        if (year > 2200)
                            year = 1988;
                        int month = int.Parse(parts[1]);
                        int day = int.Parse(parts[2]);
                        // An out-of-range month or day makes this constructor throw. The catch
                        // below wraps that exception with the input string.
                        return new DateTime(year, month, day);
                    }

                    // This throw sits inside the try, so the catch rewraps it. Callers then see a
                    // JsonSerializationException that has an inner exception.
                    throw new JsonSerializationException("Invalid date format: " + dateStr);
                }
                catch (Exception e)
                {
                    throw new JsonSerializationException("Invalid date format: " + dateStr, e);
                }

            }

            throw new JsonSerializationException("Invalid date format: " + dateStr);
        }
    }

    
}
