/*
 * Holds two shared Newtonsoft.Json settings objects, one for persisting data and one for reading
 * responses. Each is created once and returned by a get-only static property, so any change a
 * caller makes to one affects every later use of it.
 */
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.General.Parsing
{
    public static class JsonSerializerSettingOptions
    {
        /// <summary>
        /// Writes $type only where the runtime type differs from the declared type, with full
        /// assembly names, and writes $id/$ref for objects. Data saved this way must be read back
        /// with these same settings.
        /// </summary>
        public static JsonSerializerSettings JsonPersistorSettings { get; } =
            new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                Formatting = Formatting.None,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
                NullValueHandling = NullValueHandling.Include
            };

        /// <summary>
        /// With TypeNameHandling.None, any $type in the payload is not used to pick the concrete
        /// type created.
        /// </summary>
        public static JsonSerializerSettings JsonResponseDeserializeSettings { get; } =
            new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                Formatting = Formatting.None
            };
    }
}
