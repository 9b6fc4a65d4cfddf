using Newtonsoft.Json;

namespace Shared
{
	/// <summary>
	/// This class can serialize and deserialize json strings.
	/// </summary>
	public static class JSON
	{
		/// <summary>
		/// Gets or sets the implementation to be used for serialization and 
		/// deserialization.
		/// </summary>
		public static JsonImplementation JsonImplementation { get; set; }

		/// <summary>
		/// Constructor, Sets the default implementation as Newtonsoft
		/// implementation.
		/// </summary>
		static JSON ()
		{
			// Serialize and Deserialize use this setting; an unhandled value makes them return
			// null or default(T).
			JsonImplementation = JsonImplementation.NEWTONSOFT;
		}

		/// <summary>
		/// Serializes an object to a valid JSON string.
		/// </summary>
		/// <param name="obj">The object that needs to be serialized.</param>
		/// <returns>A JSON string with serialized object values.</returns>
		public static string Serialize(object obj)
		{
			switch(JsonImplementation)
			{
                case JsonImplementation.NEWTONSOFT:
				{
					return JsonConvert.SerializeObject(obj);
				}
			}

			return null;
		}

		/// <summary>
		/// Deserializes a given JSON string to the given type of object.
		/// </summary>
		/// <typeparam name="T">The type of the object into
		/// which the json string values are to be deserialized.
		/// </typeparam>
		/// <param name="json">The JSON string to deserialize.</param>
		/// <returns>The T typed object into which the JSON string
		/// values are deserialized.</returns>
		public static T Deserialize<T>(string json)
		{
			switch(JsonImplementation)
			{
                case JsonImplementation.NEWTONSOFT:
				{
					return JsonConvert.DeserializeObject<T>(json);
				}
			}

			return default(T);
		}
	}
}
