using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BigDataClientLib
{
    public static class JsonExtension
    {
        /// <summary>
        /// Serializes the proivded object.
        /// </summary>
        /// <typeparam name="T">Object type to Serialize.</typeparam>
        /// <returns>Serialized Object in JSON as string.</returns>
        public static string Serialize<T>(this T value)
        {
            // Null gives an empty string instead of an exception.
            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                JObject jObject = JObject.FromObject(value);
                // Adds the runtime type name as "objectName"; Add throws if the object already has
                // a property with that name.
                jObject.Add("objectName", value.GetType().Name);
                return jObject.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("An error occurred in Serialize", e);
            }
        }

        /// <summary>
        /// Deserializes the provided JSON string into the requested class.
        /// </summary>
        /// <typeparam name="T">Class Type for the deserialized object.</typeparam>
        /// <param name="json">JSON as string.</param>
        /// <returns>Deserialized JSON into objectType T.</returns>
        public static T Deserialize<T>(this string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                // Empty input is rejected along with null.
                throw new NotSupportedException("ERROR: input string cannot be null.");
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                // Errors are wrapped, so callers have to look at InnerException for the parser's
                // details.
                throw new Exception("An error occurred in Deserialize", e);
            }
         }
    }
}
