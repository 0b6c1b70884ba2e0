/*
 * Holds shared Json.NET settings that read cancel responses without guessing at dates.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Norlelio.Docify.Application.Data.Entity.CancelResponse
{
    internal static class Converter
    {
        /// <summary>
        /// Metadata keys such as $type are read as ordinary properties, and date strings stay
        /// strings until the converter reads them, assuming UTC when no zone is given.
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
