// Replacement for the missing framework's Jalvavik.Localization (not served by a registry); written from the module's calls.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Localization;

/// <summary>
/// Translations read from embedded resources. A resource whose name ends with ".translations.json" holds the
/// default (invariant) texts, one ending with ".translations.&lt;culture&gt;.json" (e.g. ".translations.fr-FR.json")
/// the texts of that culture; each is a flat JSON object key → text. Later loads override earlier ones per key.
/// (MSBuild puts culture-named files in satellite assemblies: mark those EmbeddedResource items WithCulture="false".)
/// </summary>
public static class TranslationExtensions
{
    private const string Suffix = ".translations.json";
    private const string Marker = ".translations.";
    private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Store = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Loads the assembly's translation resources now into the shared store.</summary>
    public static IServiceCollection AddTranslationsFromResource(this IServiceCollection services, Assembly assembly)
    {
        foreach (var resource in assembly.GetManifestResourceNames())
        {
            var name = "." + resource;
            string culture;
            if (name.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase)) culture = "";
            else if (name.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && name.LastIndexOf(Marker, StringComparison.OrdinalIgnoreCase) is var i and >= 0)
                culture = name[(i + Marker.Length)..^".json".Length];
            else continue;
            if (culture.Contains('.')) continue;

            using var stream = assembly.GetManifestResourceStream(resource);
            if (stream is null) continue;
            var texts = JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new();
            var target = Store.GetOrAdd(culture, _ => new ConcurrentDictionary<string, string>(StringComparer.Ordinal));
            foreach (var (key, text) in texts) target[key] = text;
        }
        return services;
    }

    /// <summary>The key's text for CultureInfo.CurrentUICulture (exact name, then its parents, then the default texts); the key itself when unknown.</summary>
    public static string Translate(this string? key)
    {
        if (key is null) return "";
        for (var culture = CultureInfo.CurrentUICulture; ; culture = culture.Parent)
        {
            if (Store.TryGetValue(culture.Name, out var texts) && texts.TryGetValue(key, out var text)) return text;
            if (culture.Name.Length == 0) return key;
        }
    }
}
