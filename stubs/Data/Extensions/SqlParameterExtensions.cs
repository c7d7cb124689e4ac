// Replacement for Jalvavik.Api.Data.Extensions (framework not served by a registry): SQL IN lists built from parameters.
namespace Jalvavik.Api.Data.Extensions;

public static class SqlParameterExtensions
{
    /// <summary>Adds each value as parameter prefix0, prefix1, … and returns "@prefix0, @prefix1, …" with the
    /// same dictionary. No values gives "NULL", so that IN (NULL) matches nothing.</summary>
    public static (string sql, Dictionary<string, object?> parameters) BuildInClause(this Dictionary<string, object?> parameters, string[] values, string prefix)
    {
        var names = new string[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            names[i] = "@" + prefix + i;
            parameters.Add(prefix + i, values[i]);
        }
        return (names.Length == 0 ? "NULL" : string.Join(", ", names), parameters);
    }
}
