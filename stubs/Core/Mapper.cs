// Replacement for the missing framework's Jalvavik.Core.Mapper and Jalvavik.Core.Mapper.Dependency (not served by a registry); written from the module's calls.
using Jalvavik.Core.Mapper.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Core.Mapper
{
    /// <summary>One mapping case: builds a TTo from a TFrom, with an optional caller-supplied context.</summary>
    public interface IMapperFromCase<out TTo, in TFrom>
    {
        TTo MapFromModel(TFrom model, object? context);
    }

    public interface ITypeMapper
    {
        TTo MapFromModel<TTo, TFrom>(TFrom model, object? context = null);
        /// <summary>Maps each model, keeping input order.</summary>
        IList<TTo> MapManyFromModels<TTo, TFrom>(IEnumerable<TFrom> models, object? context = null);
    }

    /// <summary>Static access (for use inside cases) to the cases registered by AddTypeMapper.</summary>
    public static class TypeMapper
    {
        internal static TypeMapperOptions? Registered;

        private static TypeMapperOptions Options =>
            Registered ?? throw new InvalidOperationException("No type mapper registered, call AddTypeMapper first");

        public static TTo MapFromModel<TTo, TFrom>(TFrom model, object? context = null) => Options.Map<TTo, TFrom>(model, context);

        public static IList<TTo> MapManyFromModels<TTo, TFrom>(IEnumerable<TFrom> models, object? context = null) =>
            models.Select(m => Options.Map<TTo, TFrom>(m, context)).ToList();
    }

    internal sealed class RegisteredTypeMapper(TypeMapperOptions options) : ITypeMapper
    {
        public TTo MapFromModel<TTo, TFrom>(TFrom model, object? context = null) => options.Map<TTo, TFrom>(model, context);

        public IList<TTo> MapManyFromModels<TTo, TFrom>(IEnumerable<TFrom> models, object? context = null) =>
            models.Select(m => options.Map<TTo, TFrom>(m, context)).ToList();
    }
}

namespace Jalvavik.Core.Mapper.Dependency
{
    /// <summary>The mapping cases, one per (TTo, TFrom) pair.</summary>
    public sealed class TypeMapperOptions
    {
        private readonly Dictionary<(Type To, Type From), object> _cases = new();

        /// <summary>Registers (or replaces) the case for the pair.</summary>
        public TypeMapperOptions AddCase<TTo, TFrom>(IMapperFromCase<TTo, TFrom> mapperCase)
        {
            _cases[(typeof(TTo), typeof(TFrom))] = mapperCase;
            return this;
        }

        internal TTo Map<TTo, TFrom>(TFrom model, object? context) =>
            _cases.TryGetValue((typeof(TTo), typeof(TFrom)), out var c)
                ? ((IMapperFromCase<TTo, TFrom>)c).MapFromModel(model, context)
                : throw new InvalidOperationException($"No mapper case registered from {typeof(TFrom).FullName} to {typeof(TTo).FullName}");
    }

    public static class TypeMapperServiceCollectionExtensions
    {
        /// <summary>Adds cases to the (single) ITypeMapper singleton; repeated calls add to the same cases.</summary>
        public static IServiceCollection AddTypeMapper(this IServiceCollection services, Action<TypeMapperOptions> configure)
        {
            var options = services.FirstOrDefault(d => d.ServiceType == typeof(TypeMapperOptions) && !d.IsKeyedService)?.ImplementationInstance as TypeMapperOptions;
            if (options is null)
            {
                options = new TypeMapperOptions();
                services.AddSingleton(options);
                services.AddSingleton<ITypeMapper>(new RegisteredTypeMapper(options));
            }
            configure(options);
            TypeMapper.Registered = options;
            return services;
        }
    }
}
