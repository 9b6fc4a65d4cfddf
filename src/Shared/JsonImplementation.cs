namespace Shared
{
    /// <summary>
    /// The JSON library JSON uses.
    /// </summary>
    public enum JsonImplementation
    {
        NEWTONSOFT
    }

    /// <summary>
    /// Converts objects to and from JSON.
    /// </summary>
    public interface IJsonConverter
    {
        T ConvertTo<T>(string json);

        string ConvertFrom(object obj);
    }
}
