/*
 * Checks a single string value and gives back only a pass or fail result.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

public interface IValidationFormulaContent
{
    bool IsValid(string value);
}
