/*
 * Describes the nested JSON shape of a processed document. A document carries a number, a status,
 * a note and one content block, and the content block holds a type, a list of numbered typed
 * fields and optional file URLs. The required members must be set in any object initializer.
 */
using System.Text.Json;

namespace Jalvavik.Api.PersonalInfo
{
    public sealed class DocumentContentFieldsJsonData
    {
        public required int ContentNumber { get; set; }
        public required string Type { get; set; }
        public required string Value { get; set; }
    }

    public sealed class DocumentContentJsonData
    {
        public required string ContentType { get; set; }
        public required IList<DocumentContentFieldsJsonData> ContentFields { get; set; }
        /// <summary>
        /// The only optional members; content with no attached file leaves both null.
        /// </summary>
        public string? FileUrl { get; set; }
        public string? SecondaryFileUrl { get; set; }
    }

    public sealed class DocumentJsonData
    {
        public required int DocumentNumber { get; set; }
        public required string Status { get; set; }
        public required string Note { get; set; }
        public required DocumentContentJsonData Content { get; set; }
    }
}
