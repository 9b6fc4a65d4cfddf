using System;
using Newtonsoft.Json;

namespace Shared
{
	/// <summary>
	/// This class implements IJsonConverter using the
	/// Newtonsoft Converter.
	/// </summary>
	public class NewtonsoftJsonConverter : IJsonConverter
	{
		/// <summary>
		/// Deserializes a given JSON string to the given type of object.
		/// </summary>
		/// <typeparam name="T">The type of the object into
		/// which the json string values are to be deserialized.
		/// </typeparam>
		/// <param name="json">The JSON string to deserialize.</param>
		/// <returns>The T typed object into which the JSON string
		/// values are deserialized.</returns>
		public T ConvertTo<T>(string json)
		{
			// Wraps the library directly, without the JSON selector.
			return JsonConvert.DeserializeObject<T>(json);
		}

		/// <summary>
		/// Serializes an object to a valid JSON string.
		/// </summary>
		/// <param name="obj">The object that needs to be serialized.</param>
		/// <returns>A JSON string with serialized object values.</returns>
		public string ConvertFrom(object obj)
		{
			// Uses the library's default settings.
			return JsonConvert.SerializeObject(obj);
		}
	}
}
