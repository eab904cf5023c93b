using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXTADOR.Shared.Services.General.Extensions;

namespace IXTADOR.Shared.Services.General.Parsing;

/// <summary>
/// Converts objects whose concrete type is named by an "ObjectType" property, so a base or
/// interface type can be read back as the right subclass.
/// </summary>
public abstract class PolymorphicJsonObjectConverter<T> : JsonConverter where T : class, IPolymorphicJsonObject
{
    /// <summary>
    /// Create an object of the type specified by the <paramref name="objectType" />
    /// </summary>
    /// <param name="objectType">The type of object to create</param>
    /// <returns>A populated object instance of the specified type</returns>
    protected abstract T Create(string objectType);

    /// <summary>
    /// Confirm this converter applies for the given type.  Converters must 
    /// be for classes that self-define a value for the 'ObjectType' property.
    /// In general, only classes derived from a PolymorphicJsonObject base class, or
    /// implementing the IPolymorphicJsonObject interface can be used directly with this converter;
    /// exclusions are for explicit converter-based deserialization used when
    /// registering the converter with the Json serializer (which is done by the base API object).
    /// </summary>
    /// <param name="objectType">Type we're checking to see if we can convert</param>
    /// <returns>True if we can convert this object type, or false otherwise.</returns>
    public override bool CanConvert(Type objectType)
    {
        // Accepts T itself and every type assignable to it, so one converter covers a whole
        // hierarchy.
        return typeof(T).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
    }

    /// <summary>
    /// Given a Json reader, this method deserializes an object from the Json string
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        try
        {
            // JObject.Load throws when the current token is not an object, and the catch below
            // rewraps that with the target type name.
            var realObject = JObject.Load(reader);

            if (realObject == null)
            {
                throw new JsonSerializationException("Invalid JSON object");
            }

            // A concrete requested type wins over the JSON tag; the tag is only consulted when the
            // requested type cannot be instantiated.
            var target = this.CreateTargetInstance(objectType);

            if (target == null)
            {
                // Both casings are checked because camel-cased payloads write the tag as
                // "objectType".
                var objectTypeName = realObject["ObjectType"]?.ToString() ?? realObject["objectType"]?.ToString();

                if (!string.IsNullOrWhiteSpace(objectTypeName))
                {
                    target = this.Create(objectTypeName);
                }
            }

            if (target == null)
            {
                // An unknown or missing tag yields null instead of an exception, so callers must
                // handle null entries.
                return null;
            }

            // Populate fills the instance created here instead of letting the serializer create
            // one, which would recurse back into this converter.
            serializer.Populate(realObject.CreateReader(), target);

            return target;
        }
        catch (Exception ex)
        {
            // Every failure, including Create throwing, surfaces as JsonSerializationException
            // with the inner exception kept.
            throw new JsonSerializationException("Error deserializing " + objectType.Name + ": " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Create an instance of the target type (this is the basis for how the created object instance is populated)
    /// </summary>
    /// <param name="objectType">Type of the Target object</param>
    /// <returns>An instance based off the specified ObjectType, likely the base instance</returns>
    private T CreateTargetInstance(Type objectType)
    {
        if (objectType == null)
            return null;

        if (!objectType.GetTypeInfo().IsAbstract && !objectType.GetTypeInfo().IsInterface)
        {
            try
            {
                // Needs a public parameterless constructor; without one this returns null and the
                // JSON tag decides.
                return (T)Activator.CreateInstance(objectType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Writes a Json string from an object
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }

        // The serializer is cloned so its settings and converters are reused when building the
        // token.
        var serialized = (serializer != null)
            ? JToken.FromObject(value, serializer.CloneByReference())
            : JToken.FromObject(value);

        if (serialized is JObject sourceObject)
        {
            if (value is IPolymorphicJsonObject)
            {
                // The tag is always overwritten with the runtime class name, so Create must accept
                // the plain type name, without namespace.
                var typeProperty = (sourceObject.Property("ObjectType") ?? sourceObject.Property("objectType"));
                var objectTypeName = value.GetType().Name;
                if (typeProperty != null)
                {
                    typeProperty.Value = objectTypeName;
                }
                else
                {
                    // AddFirst puts the tag ahead of the other properties when it is missing.
                    sourceObject.AddFirst(new JProperty("ObjectType", objectTypeName));
                }
            }

            sourceObject.WriteTo(writer);
        }
        else
        {
            serialized.WriteTo(writer);
        }
    }
}
