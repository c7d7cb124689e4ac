/*
 * Rebuilds a process response from a stored entity. The template passed as context is mapped
 * first, which yields empty documents. The stored document JSON is then applied onto them, and
 * finally the entity's id, note, timestamp and status are copied.
 */
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;
using Jalvavik.Core.Mapper;

namespace Jalvavik.Api.PersonalInfo;

internal sealed class PersonalDocumentProcessEntityMapperCase
    : IMapperFromCase<DocumentProcessResponse, PersonalDocumentProcessEntity>
{
    public DocumentProcessResponse MapFromModel(PersonalDocumentProcessEntity entity, object? context)
    {
        if (context is not ApiPersonalInfoDocumentProcessTemplate template)
            throw new ApiInvalidOperationException(
                "expected context to be of type ApiPersonalInfoDocumentProcessTemplate");

        // Building from the template first means that every template document exists, even when
        // nothing was stored for it.
        var document = TypeMapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(
            template, (entity.AccountId, entity.WorkspaceId));

        var documentsData = entity.Documents.GetDocumentsDataFromJson();
        var templateDocumentNumbers = template.Documents.Select(d => d.DocumentNumber).ToHashSet();
        // Stored entries whose number is not in the template are ignored. Duplicate stored numbers
        // are applied in order, so the last one wins.
        foreach (var documentData in documentsData.Where(d =>
            templateDocumentNumbers.Contains(d.DocumentNumber)).ToList())
        {
            var processDocument = document.Documents.FirstOrDefault(
                d => d.DocumentNumber == documentData.DocumentNumber);

            if (processDocument != null)
                processDocument = processDocument.EnrichFrom(documentData);
        }

        document.Id = entity.Id;
        document.BlockedNote = entity.BlockedNote!;
        document.LastModified = entity.UpdatedAt;
        // Must be set so that the Status getter can report a final stored status.
        document.SetStatus(entity.Status.AsTyped<ApiPersonalInfoDocumentProcessStatus>());

        return document;
    }
}
