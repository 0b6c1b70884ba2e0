namespace Norlelio.Docify.Application
{
    /// <summary>
    /// Base of every request header class; each public property is sent as one HTTP header.
    /// </summary>
    public class HeaderBase
    {
    }

    /// <summary>
    /// Headers as "Name:Value;Name:Value" and the body sent to an authentication endpoint.
    /// </summary>
    public class AuthenticationApiConfig
    {
        public string Header { get; set; }
        public object AuthenticationBody { get; set; }
    }

    /// <summary>
    /// A file sent from memory under its file name.
    /// </summary>
    public class FileData
    {
        public byte[] Data { get; set; }
        public string FileName { get; set; }
    }
}
