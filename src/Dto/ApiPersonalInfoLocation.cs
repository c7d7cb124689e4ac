/*
 * Country, state and city lists in two forms: templates with a name key and a value, and responses
 * with a name and a value. Each country carries a phone prefix.
 * DocumentContentFieldsResponse.IsValidValue uses that prefix to accept phone-number values.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

public class CityTemplate
{
    public required string CityNameKey { get; set; }
    public required string CityNameValue { get; set; }
}

public class StateTemplate
{
    public required string StateNameKey { get; set; }
    public required string StateNameValue { get; set; }
    public required CityTemplate[] Cities { get; set; }
}

public class CountryTemplate
{
    public required string CountryNameKey { get; set; }
    public required string CountryNameValue { get; set; }
    /// <summary>
    /// Matched with an ordinal, case-sensitive starts-with against phone-number field values.
    /// </summary>
    public required string PhonePrefix { get; set; }
    public required StateTemplate[] States { get; set; }
}

public class CityResponse
{
    public required string CityName { get; set; }
    public required string CityNameValue { get; set; }
}

public class StateResponse
{
    public required string StateName { get; set; }
    public required string StateNameValue { get; set; }
    public required CityResponse[] Cities { get; set; }
}

public class CountryResponse
{
    public required string CountryName { get; set; }
    public required string CountryNameValue { get; set; }
    public required string PhonePrefix { get; set; }
    public required StateResponse[] States { get; set; }
}
