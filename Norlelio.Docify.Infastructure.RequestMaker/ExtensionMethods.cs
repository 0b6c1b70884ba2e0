/*
 * Converts any object to type T by serializing it to JSON and deserializing the result.
 */
namespace Norlelio.Docify.Infastructure.RequestMaker
{
    public static class ExtensionMethods
    {
        public static T ToObject<T>(this object fromObject)
        {
            // Properties are matched by JSON name under default options, so matching is
            // case-sensitive.
            return System.Text.Json.JsonSerializer.Deserialize<T>(System.Text.Json.JsonSerializer.Serialize(fromObject));
        }
    }
}
