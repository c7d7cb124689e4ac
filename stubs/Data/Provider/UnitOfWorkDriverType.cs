// Replacement for Jalvavik.Api.Data.Provider (framework not served by a registry): the database drivers a unit of work can use.
namespace Jalvavik.Api.Data.Provider;

public enum UnitOfWorkDriverType
{
    MySql,
    PostgreSql,
}

public class ApiUnitOfWorkDbDriverOptions
{
    public UnitOfWorkDriverType DriverType { get; set; }
}
