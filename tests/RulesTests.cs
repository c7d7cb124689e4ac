/*
 * Tests the document-process rules directly on the module's classes, without a host or database.
 * RulesTemplate builds a small process template with three documents and maps it through the
 * mapper case to a response. The tests then change statuses, field values or the template itself
 * and check the derived status, the next document, validation results and the structure hash. The
 * template-change tests also round-trip stored documents through their JSON form and apply the
 * revert step, in the order the service uses.
 */
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Extensions;
using Jalvavik.Api.PersonalInfo.Repository.Mapper.Cases;
using Jalvavik.Api.PersonalInfo.Services;
using S = Jalvavik.Api.PersonalInfo.Abstract.ApiPersonalInfoDocumentStatus;
using P = Jalvavik.Api.PersonalInfo.Abstract.ApiPersonalInfoDocumentProcessStatus;
using F = Jalvavik.Api.PersonalInfo.Abstract.ApiPersonalInfoDocumentContentFieldsType;

namespace Jalvavik.Api.PersonalInfo.Tests;

/// <summary>The rules the jobs rest on, through the module's own classes.</summary>
internal static class RulesTemplate
{
    public static readonly PersonalInfoCallerIdentity Caller = new() { ProjectId = "p", ProjectName = "Example", AccountId = "a", ForWorkspaceId = "w" };

    /// <summary>
    /// Every field is required and uses no transform, so tests vary only its number and type.
    /// </summary>
    public static ApiPersonalInfoDocumentContentFieldsTemplate Field(int n, F type) => new()
    {
        ContentNumber = n, LabelKey = $"Field.{n}", Type = type, OptionsList = null!,
        ValidationRules = new ValidationRulesTemplate { IsRequired = true, ValidationFormula = null!, ErrorMessageKey = "", Transform = ApiPersonalInfoDocumentContentFieldsTransform.None }
    };

    /// <summary>
    /// Passing fields makes a data-fields document; passing none makes a file document accepting
    /// pdf and jpg up to 5 MB, with the data-only members left null.
    /// </summary>
    public static ApiPersonalInfoDocumentTemplate Doc(int n, ApiPersonalInfoDocumentType type, params ApiPersonalInfoDocumentContentFieldsTemplate[] fields) => new()
    {
        DocumentNumber = n, DocumentTitleKey = $"Doc.{n}", DocumentDescriptionKey = "", DocumentType = type,
        ContentType = fields.Length > 0 ? ApiPersonalInfoDocumentContentType.DataFields : ApiPersonalInfoDocumentContentType.File,
        ContentFields = fields.Length > 0 ? fields : null!, AllowedFileExtensions = fields.Length > 0 ? null! : ["pdf", "jpg"], MaxSizeMb = fields.Length > 0 ? null : 5
    };

    /// <summary>Documents listed out of number order (2, 1, 3); document 3 is requested only when field 1 of document 1 is "other".</summary>
    public static ApiPersonalInfoDocumentProcessTemplate Build(string version = "1", F? field2Type = null)
    {
        var third = Doc(3, ApiPersonalInfoDocumentType.Selfie);
        third.DocumentSelector = p => p.GetFieldValue(1, 1) == "other";
        // field2Type changes the type of field 2 in document 1 and version changes the template
        // version; the template-change tests use them to alter one document's structure or the
        // whole version.
        return new ApiPersonalInfoDocumentProcessTemplate
        {
            ProcessTitleKey = "Process.Title", ProcessDescriptionKey = "", Version = version,
            ProcessType = "IdentityVerification".AsTyped<ApiPersonalInfoDocumentProcessType>(),
            Documents = [Doc(2, ApiPersonalInfoDocumentType.GovernmentId), Doc(1, ApiPersonalInfoDocumentType.DataFields, Field(1, F.String), Field(2, field2Type ?? F.Number)), third]
        };
    }

    public static DocumentProcessResponse Response(ApiPersonalInfoDocumentProcessTemplate template) =>
        new ApiPersonalInfoDocumentProcessMapperCase().MapFromModel(template, Caller);
}

public class RulesValidationFormulaTests
{
    [Fact]
    public void RegexMatchesPatternOnly()
    {
        // Four or five digits only: "123" is too short and "12a45" contains a letter.
        var regex = new RegexValidationFormulaContent { Criteria = "^[0-9]{4,5}$" };
        Assert.True(regex.IsValid("12345"));
        Assert.False(regex.IsValid("123"));
        Assert.False(regex.IsValid("12a45"));
    }

    [Fact]
    public void RangeHasInclusiveBoundsAnOpenMissingBoundAndRejectsNonNumbers()
    {
        // Both bounds are inclusive; values that do not parse as numbers, the empty string
        // included, fail.
        var range = new RangeValidationFormulaContent { Min = 18, Max = 120 };
        Assert.True(range.IsValid("18"));
        Assert.True(range.IsValid("120"));
        Assert.False(range.IsValid("17"));
        Assert.False(range.IsValid("121"));
        Assert.False(range.IsValid("abc"));
        Assert.False(range.IsValid(""));
        // With Max unset there is no upper bound, while Min still rejects -1.
        var open = new RangeValidationFormulaContent { Min = 18 };
        Assert.True(open.IsValid("1000000"));
        Assert.False(open.IsValid("-1"));
    }

    [Fact]
    public void DateRangeHasInclusiveBoundsAndRejectsNonDates()
    {
        var range = new DateRangeValidationFormulaContent { Min = new DateTime(1900, 1, 1), Max = new DateTime(2010, 12, 31) };
        Assert.True(range.IsValid("1900-01-01"));
        Assert.True(range.IsValid("2010-12-31"));
        Assert.False(range.IsValid("1899-12-31"));
        Assert.False(range.IsValid("2011-01-01"));
        Assert.False(range.IsValid("not a date"));
        // With Min unset any date up to Max passes, down to the earliest DateTime.
        Assert.True(new DateRangeValidationFormulaContent { Max = new DateTime(2010, 12, 31) }.IsValid("0001-01-01"));
    }
}

public class RulesFieldTypeTests
{
    /// <summary>
    /// Because of params, Field(F.String) passes an empty array and gets an empty options list,
    /// while Field(F.OptionList, null) passes a null array and gets a null list.
    /// </summary>
    private static DocumentContentFieldsResponse Field(F type, params string[]? options) => new()
    {
        ContentNumber = 1, Label = "", Type = type, Value = null, ValidationRules = null!,
        OptionsList = options?.Select(o => new DocumentContentFieldOptionResponse { Label = o, Description = "", SavedValue = o }).ToList()!
    };

    /// <summary>
    /// Prefixes of different lengths, +47 and +354, for the phone checks.
    /// </summary>
    private static readonly CountryTemplate[] Countries =
    [
        new() { CountryNameKey = "NO", CountryNameValue = "NO", PhonePrefix = "+47", States = [] },
        new() { CountryNameKey = "IS", CountryNameValue = "IS", PhonePrefix = "+354", States = [] }
    ];

    [Fact]
    public void StringAcceptsAnythingNumberAndDateMustParse()
    {
        // A String field accepts even a null value.
        Assert.True(Field(F.String).IsValidValue(null));
        Assert.True(Field(F.Number).IsValidValue("42"));
        Assert.False(Field(F.Number).IsValidValue("forty"));
        Assert.True(Field(F.DateTime).IsValidValue("2000-02-29"));
        // 2001 is not a leap year, so 29 February does not parse.
        Assert.False(Field(F.DateTime).IsValidValue("2001-02-29"));
    }

    [Fact]
    public void OptionListMatchesSavedValueCaseSensitivelyAndNullListRejects()
    {
        var field = Field(F.OptionList, "Male", "Female");
        Assert.True(field.IsValidValue("Male"));
        Assert.False(field.IsValidValue("male"));
        Assert.False(field.IsValidValue("Other"));
        // A null options list rejects every value.
        Assert.False(Field(F.OptionList, null).IsValidValue("Male"));
    }

    [Fact]
    public void PhoneNumberNeedsAKnownCountryPrefix()
    {
        var field = Field(F.PhoneNumber);
        Assert.True(field.IsValidValue("+4712345678", Countries));
        Assert.True(field.IsValidValue("+3541234567", Countries));
        // +46 is not the prefix of a listed country; with no country list passed, even a valid
        // number is refused.
        Assert.False(field.IsValidValue("+4612345678", Countries));
        Assert.False(field.IsValidValue(null, Countries));
        Assert.False(field.IsValidValue("+4712345678"));
    }
}

public class RulesTransformTests
{
    /// <summary>
    /// Capitalize makes the first letter upper case and the rest lower case; an empty string stays
    /// empty.
    /// </summary>
    [Theory]
    [InlineData("jOHN", ApiPersonalInfoDocumentContentFieldsTransform.Uppercase, "JOHN")]
    [InlineData("jOHN", ApiPersonalInfoDocumentContentFieldsTransform.Lowercase, "john")]
    [InlineData("jOHN", ApiPersonalInfoDocumentContentFieldsTransform.Capitalize, "John")]
    [InlineData("", ApiPersonalInfoDocumentContentFieldsTransform.Capitalize, "")]
    [InlineData("jOHN", ApiPersonalInfoDocumentContentFieldsTransform.None, "jOHN")]
    public void TransformChangesCaseAsConfigured(string value, ApiPersonalInfoDocumentContentFieldsTransform transform, string expected) =>
        Assert.Equal(expected, ApiPersonalDocumentProcessService.TransformValue(value, transform));
}

public class RulesProcessStatusTests
{
    /// <summary>
    /// Columns are document 1 status, document 2 status, the value of field 1 of document 1, the
    /// stored process status, the expected status and the expected next document. For example,
    /// document 1 Approved and document 2 Rejected give PendingSubmit over a stored Blocked, with
    /// document 2 next.
    /// </summary>
    [Theory]
    // Pending or rejected send the process back to the user, even over a stored final status; the lowest number is next.
    [InlineData("Rejected", "PendingSubmit", "x", "Approved", "PendingSubmit", 1)]
    [InlineData("Approved", "Rejected", "x", "Blocked", "PendingSubmit", 2)]
    // Document 3 counts only when the selector requests it.
    [InlineData("Approved", "Approved", "x", null, "Approved", null)]
    [InlineData("Approved", "Approved", "other", null, "PendingSubmit", 3)]
    // Skipped documents are ignored; all skipped counts as approved.
    [InlineData("Skipped", "Approved", "x", null, "Approved", null)]
    [InlineData("Skipped", "Skipped", "x", "InReview", "Approved", null)]
    // A stored final status holds when nothing is pending; otherwise in review.
    [InlineData("InReview", "Approved", "x", "Blocked", "Blocked", null)]
    [InlineData("InReview", "Approved", "x", "InReview", "InReview", null)]
    public void StatusAndNextDocFollowRequestedDocuments(string doc1, string doc2, string field1, string? stored, string expected, int? next)
    {
        var response = RulesTemplate.Response(RulesTemplate.Build());
        // Documents are keyed by number because the template lists them as 2, 1, 3.
        var docs = response.Documents.ToDictionary(d => d.DocumentNumber);
        docs[1].Status = doc1.AsTyped<S>();
        docs[2].Status = doc2.AsTyped<S>();
        // ContentFields[0] is field 1 of document 1, whose value decides whether document 3 is
        // requested.
        docs[1].Content.ContentFields[0].Value = field1;
        // SetStatus stores a process status, which the derived Status can override, as the cases
        // show.
        if (stored != null) response.SetStatus(stored.AsTyped<P>());

        Assert.Equal(expected.AsTyped<P>(), response.Status);
        // NextDoc is null when nothing is pending.
        Assert.Equal(next, response.NextDoc?.DocumentNumber);
    }

    [Fact]
    public void ChangeTypeMapsEveryProcessStatus()
    {
        Assert.Equal(ApiPersonalInfoChangeType.ProcessStatusInReview, ApiPersonalInfoChangeType.FromProcessStatus(P.InReview));
        Assert.Equal(ApiPersonalInfoChangeType.ProcessStatusPendingSubmit, ApiPersonalInfoChangeType.FromProcessStatus(P.PendingSubmit));
        Assert.Equal(ApiPersonalInfoChangeType.ProcessStatusApproved, ApiPersonalInfoChangeType.FromProcessStatus(P.Approved));
        Assert.Equal(ApiPersonalInfoChangeType.ProcessStatusBlocked, ApiPersonalInfoChangeType.FromProcessStatus(P.Blocked));
    }
}

public class RulesTemplateChangeTests
{
    [Fact]
    public void StructureHashIgnoresOrderButNotDocumentOrFieldType()
    {
        // ComputeStructureHash turns one document template into a 64-character string, compared
        // here across variants.
        var hash = ApiPersonalInfoDocumentProcessMapperCase.ComputeStructureHash;
        var data = RulesTemplate.Doc(1, ApiPersonalInfoDocumentType.DataFields, RulesTemplate.Field(2, F.Number), RulesTemplate.Field(1, F.String));
        var reordered = RulesTemplate.Doc(1, ApiPersonalInfoDocumentType.DataFields, RulesTemplate.Field(1, F.String), RulesTemplate.Field(2, F.Number));
        var file = RulesTemplate.Doc(2, ApiPersonalInfoDocumentType.GovernmentId);
        var fileReordered = RulesTemplate.Doc(2, ApiPersonalInfoDocumentType.GovernmentId);
        // The same extensions in another order must leave the file document's hash unchanged, as
        // asserted below.
        fileReordered.AllowedFileExtensions = ["jpg", "pdf"];

        Assert.Equal(64, hash(data).Length);
        Assert.Equal(hash(data), hash(reordered));
        Assert.Equal(hash(file), hash(fileReordered));
        // Changing field 2 from Number to String changes the hash, as does changing the file
        // document's type.
        Assert.NotEqual(hash(data), hash(RulesTemplate.Doc(1, ApiPersonalInfoDocumentType.DataFields, RulesTemplate.Field(2, F.String), RulesTemplate.Field(1, F.String))));
        Assert.NotEqual(hash(file), hash(RulesTemplate.Doc(2, ApiPersonalInfoDocumentType.Selfie)));
    }

    /// <summary>Stores an all-approved process built from template v1 and reads it back against another template, as the service does.</summary>
    private static Dictionary<int, S> Reload(ApiPersonalInfoDocumentProcessTemplate current, bool legacySnapshot = false)
    {
        // The stored process always comes from version 1, with every document approved.
        var stored = RulesTemplate.Response(RulesTemplate.Build());
        foreach (var d in stored.Documents) d.Status = S.Approved;
        // Field 2 of document 1 is a Number under version 1, so "42" is a value that parses for
        // it.
        stored.Documents.Single(d => d.DocumentNumber == 1).Content.ContentFields[1].Value = "42";
        // Round-trips through the JSON form the service stores.
        var json = stored.GetDocumentsJsonData();
        var data = json.GetDocumentsDataFromJson();
        // Clearing Version and StructureHash makes the stored data look like data saved without
        // them.
        if (legacySnapshot) foreach (var d in data) (d.Version, d.StructureHash) = (null, null);

        var response = RulesTemplate.Response(current);
        // Each current document takes its stored state from the stored document with the same
        // number; Single throws unless exactly one matches.
        foreach (var d in response.Documents) d.EnrichFrom(data.Single(x => x.DocumentNumber == d.DocumentNumber));
        response.ApplyTemplateChangeRevert(data);
        return response.Documents.ToDictionary(d => d.DocumentNumber, d => d.Status);
    }

    [Fact]
    public void UnchangedTemplateKeepsStoredStatuses()
    {
        Assert.All(Reload(RulesTemplate.Build()).Values, s => Assert.Equal(S.Approved, s));
        Assert.All(Reload(RulesTemplate.Build(), legacySnapshot: true).Values, s => Assert.Equal(S.Approved, s));
    }

    [Fact]
    public void ChangedStructureRevertsOnlyThatDocumentAndNewVersionRevertsAll()
    {
        // Only document 1's structure changed, with field 2 going from Number to DateTime, so only
        // it goes back to PendingSubmit.
        var changed = Reload(RulesTemplate.Build(field2Type: F.DateTime));
        Assert.Equal(S.PendingSubmit, changed[1]);
        Assert.Equal(S.Approved, changed[2]);
        Assert.Equal(S.Approved, changed[3]);

        // Without a stored version or hash the changed document is still reverted and the others
        // kept.
        var legacy = Reload(RulesTemplate.Build(field2Type: F.DateTime), legacySnapshot: true);
        Assert.Equal(S.PendingSubmit, legacy[1]);
        Assert.Equal(S.Approved, legacy[2]);

        // A new version sends every document back to PendingSubmit, even with an unchanged
        // structure.
        Assert.All(Reload(RulesTemplate.Build(version: "2")).Values, s => Assert.Equal(S.PendingSubmit, s));
    }
}
