// Replacement for the missing framework's Jalvavik.Api.Core.Types (not served by a registry); written from the module's calls.
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Exceptions;

namespace Jalvavik.Api.Core.Types;

/// <summary>A string-valued "enum": named values made with Init; equal (also to plain strings) by Value.</summary>
public abstract class TypedString<T> : IEquatable<TypedString<T>> where T : TypedString<T>, new()
{
    public string Value { get; private set; } = "";

    protected static T Init(string name) => Create(name);

    internal static T Create(string name) => new T { Value = name };

    public override string ToString() => Value;
    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Value);
    public bool Equals(TypedString<T>? other) => other is not null && string.Equals(Value, other.Value, StringComparison.Ordinal);
    public override bool Equals(object? obj) => obj switch
    {
        TypedString<T> t => Equals(t),
        string s => string.Equals(Value, s, StringComparison.Ordinal),
        _ => false
    };

    public static implicit operator string?(TypedString<T>? value) => value?.Value;

    public static bool operator ==(TypedString<T>? a, TypedString<T>? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(TypedString<T>? a, TypedString<T>? b) => !(a == b);
    public static bool operator ==(TypedString<T>? a, string? b) => a is null ? b is null : string.Equals(a.Value, b, StringComparison.Ordinal);
    public static bool operator !=(TypedString<T>? a, string? b) => !(a == b);
    public static bool operator ==(string? a, TypedString<T>? b) => b == a;
    public static bool operator !=(string? a, TypedString<T>? b) => !(b == a);
}

/// <summary>The values T declares as public static fields or properties of type T, by name.</summary>
internal static class TypedStringValues<T> where T : TypedString<T>, new()
{
    public static readonly IReadOnlyDictionary<string, T> Declared = Load();

    private static Dictionary<string, T> Load()
    {
        RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        var values = typeof(T).GetFields(flags).Where(f => f.FieldType == typeof(T)).Select(f => f.GetValue(null))
            .Concat(typeof(T).GetProperties(flags).Where(p => p.PropertyType == typeof(T) && p.GetIndexParameters().Length == 0).Select(p => p.GetValue(null)))
            .OfType<T>();
        var result = new Dictionary<string, T>(StringComparer.Ordinal);
        foreach (var v in values) result.TryAdd(v.Value, v);
        return result;
    }
}

public static class TypedStringExtensions
{
    /// <summary>The typed value named by the string: null gives null; a type that declares values refuses other names (bad request); a type that declares none takes any name.</summary>
    [return: NotNullIfNotNull(nameof(value))]
    public static T? AsTyped<T>(this string? value) where T : TypedString<T>, new()
    {
        if (value is null) return null;
        var declared = TypedStringValues<T>.Declared;
        if (declared.Count == 0) return TypedString<T>.Create(value);
        return declared.TryGetValue(value, out var typed)
            ? typed
            : throw new ApiBadRequestException($"Invalid {typeof(T).Name} value: {value}");
    }

    /// <summary>Comma-separated names as typed values; null or empty gives an empty array.</summary>
    public static T[] GetTypedArray<T>(this string? values) where T : TypedString<T>, new() =>
        string.IsNullOrWhiteSpace(values)
            ? []
            : values.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(v => v.AsTyped<T>()).ToArray();
}

/// <summary>Writes and reads a typed string as its Value.</summary>
public class TypedStringJsonConverter<T> : JsonConverter<T> where T : TypedString<T>, new()
{
    public override bool HandleNull => false;

    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.String
            ? reader.GetString().AsTyped<T>()
            : throw new JsonException($"Expected a string for {typeof(T).Name}");

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => writer.WriteStringValue(value.Value);
}
