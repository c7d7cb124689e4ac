/*
 * Lists the text transforms a data field can use. None is the first member and so the default
 * value.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

public enum ApiPersonalInfoDocumentContentFieldsTransform
{
    None,
    Uppercase,
    Lowercase,
    Capitalize
}
