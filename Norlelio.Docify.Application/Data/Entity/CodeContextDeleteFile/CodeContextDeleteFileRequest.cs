using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Norlelio.Docify.Application.Data.Entity.CodeContextDeleteFile
{
    /// <summary>
    /// The request param upload file to get description.
    /// </summary>
    public class CodeContextDeleteFileRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeContextDeleteFileRequest"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="workplacePath">The workplace path.</param>
        public CodeContextDeleteFileRequest(string[] filePath, string workplacePath)
        {
            // The array is stored by reference, so later changes to the caller's array show up in
            // the request. A null or empty array is passed on as-is.
            FilePath = filePath;
            // Uses the JSON key "workplacePath", matching Embedded.WorkplacePath rather than the
            // "workspacePath" key on the upload types.
            WorkplacePath = workplacePath;
            Os = "Win32";
        }

        /// <summary>
        /// Gets or sets the path file.
        /// </summary>
        [JsonProperty("filePath")]
        public string[] FilePath { get; set; }

        /// <summary>
        /// Gets or sets the the workplace path.
        /// </summary>
        [JsonProperty("workplacePath")]
        public string WorkplacePath { get; set; }

        /// <summary>
        /// Gets or sets the OS platform.
        /// </summary>
        [JsonProperty("os")]
        public string Os { get; set; }
    }

    /// <summary>
    /// ToJson serializes with default settings rather than Converter.Settings.
    /// </summary>
    public static class Serialize
    {
        /// <summary>
        /// Serialize <see cref="CodeContextDeleteFileRequest"/>
        /// </summary>
        /// <param name="self">The request.</param>
        /// <returns></returns>
        public static string ToJson(this CodeContextDeleteFileRequest self) => JsonConvert.SerializeObject(self);
    }

    internal static class Converter
    {
        /// <summary>
        /// Dates stay as strings while the JSON is read (DateParseHandling.None), and
        /// IsoDateTimeConverter parses them only when a property is typed as a date. A timestamp
        /// without an offset is taken as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            }
        };
    }
}
