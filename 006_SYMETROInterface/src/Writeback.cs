/*
 * Holds a writeback's state as read from JSON: when processing started, a view count, and when it
 * succeeded, which is nullable so it can be absent.
 */
using System;
using Newtonsoft.Json;

namespace SYMETROInterface
{
    class Writeback
    {
        [JsonProperty("processing_at")]
        public DateTimeOffset ProcessingAt { get; set; }

        [JsonProperty("viewed")]
        public long Viewed { get; set; }

        [JsonProperty("successful_at")]
        public DateTimeOffset? SuccessfulAt { get; set; }

        public static Writeback FromJson(string json) => JsonConvert.DeserializeObject<Writeback>(json, Settings);

        /// <summary>
        /// The reader leaves dates as strings so that only the ISO converter parses them, and that
        /// converter reads a timestamp that has no offset as UTC.
        /// </summary>
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Include,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter
                {
                    DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal
                }
            },
        };
    }
}
