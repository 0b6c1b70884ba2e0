namespace Norlelio.Docify.Application.Enum
{
    /// <summary>
    /// HTTP verbs, in RestSharp's Method order so a cast gives the same verb.
    /// </summary>
    public enum RequestType
    {
        GET, POST, PUT, DELETE, HEAD, OPTIONS, PATCH,
        Get = GET, Post = POST, Put = PUT, Delete = DELETE
    }

    /// <summary>
    /// In RestSharp's DataFormat order; form data carries no serialized body format.
    /// </summary>
    public enum RequestFormat
    {
        Json, Xml, None,
        FormData = None
    }

    /// <summary>
    /// How files are attached: as multipart form parts next to the body's fields, or as a raw
    /// binary body. With Json the body goes as JSON and no file is attached.
    /// </summary>
    public enum BodyType
    {
        FormData,
        Binary,
        Json,
        MultipartFormData = FormData
    }
}
