/*
 * Supplies the host's settings to the auth and personal-info modules: the database driver and
 * connection string, which projects need a workspace, a fixed country list, and one
 * identity-verification process template with three documents. It also supplies the hooks the
 * module calls as processes and infos change. The countries and templates are built anew on each
 * call and ignore the project and workspace arguments. Field numbers inside document 1 are shared
 * by the template, the age check and the search text, so they must stay in step. The change hooks
 * only log.
 */
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Data.Dependency;
using Jalvavik.Api.Data.Provider;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Extensions;
using Jalvavik.Localization;

namespace Jalvavik.Example;

/// <summary>
/// The host's side of the module: database settings, countries, the process template and the
/// change hooks. It is created twice, by DI and at registration with default arguments, so the
/// database settings are read from appsettings.json and the environment when no configuration is
/// handed in.
/// </summary>
public class ExampleAuthConfigurator : BaseApiAuthConfigurator<ExamplePermissions>, ISupportPersonalInfoConfigurator
{
    /// <summary>
    /// Typed process-type value that the template below uses as its ProcessType, so processes of
    /// that template can be matched against this field.
    /// </summary>
    public static readonly ApiPersonalInfoDocumentProcessType IdentityVerification = "IdentityVerification".AsTyped<ApiPersonalInfoDocumentProcessType>()!;

    private readonly IConfiguration _configuration;
    /// <summary>
    /// Null when the instance is built without DI, so that instance writes no log lines.
    /// </summary>
    private readonly ILogger? _logger;

    public ExampleAuthConfigurator(IConfiguration? configuration = null, ILogger<ExampleAuthConfigurator>? logger = null)
    {
        // Environment variables are added after the JSON file, so they override it key by key. A
        // missing appsettings.json is not an error.
        _configuration = configuration ?? new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .AddEnvironmentVariables()
            .Build();
        _logger = logger;
    }

    /// <summary>
    /// Read again on each access. A missing Database:Driver means PostgreSql, the match ignores
    /// case ("mysql" gives MySql), and a value naming no member makes Enum.Parse throw
    /// ArgumentException.
    /// </summary>
    public override UnitOfWorkDriverType DriverType =>
        Enum.Parse<UnitOfWorkDriverType>(_configuration["Database:Driver"] ?? nameof(UnitOfWorkDriverType.PostgreSql), ignoreCase: true);

    public override void ConfigureUnitOfWorkProvider(ApiUnitOfWorkOptions options)
    {
        var connectionString = _configuration["Database:ConnectionString"];
        options.DriverType = DriverType;
        // A blank or whitespace-only setting falls back to a local default on 127.0.0.1. MySql
        // gets the port-3306 form, and every other driver gets the port-5432 PostgreSQL form.
        options.ConnectionString = !string.IsNullOrWhiteSpace(connectionString) ? connectionString
            : DriverType == UnitOfWorkDriverType.MySql
                ? "Server=127.0.0.1;Port=3306;Database=jalvavik;User ID=jalvavik;Password=jalvavik"
                : "Host=127.0.0.1;Port=5432;Database=jalvavik;Username=jalvavik;Password=jalvavik";
    }

    /// <summary>
    /// Exact, case-sensitive match: only a project named exactly "WorkspaceProject" requires a
    /// workspace.
    /// </summary>
    public bool GetWorkspaceRequiredFor(string projectName) => projectName == "WorkspaceProject";

    /// <summary>
    /// The same two countries come back whatever the project or workspace. Each state lists a
    /// single city.
    /// </summary>
    public IList<CountryTemplate> GetCountries(string projectName, string workspaceId) =>
    [
        new CountryTemplate
        {
            CountryNameKey = "Country.Norway", CountryNameValue = "NO", PhonePrefix = "+47",
            States =
            [
                new StateTemplate { StateNameKey = "State.Oslo", StateNameValue = "Oslo", Cities = [new CityTemplate { CityNameKey = "City.Oslo", CityNameValue = "Oslo" }] },
                new StateTemplate { StateNameKey = "State.Vestland", StateNameValue = "Vestland", Cities = [new CityTemplate { CityNameKey = "City.Bergen", CityNameValue = "Bergen" }] }
            ]
        },
        new CountryTemplate
        {
            CountryNameKey = "Country.Sweden", CountryNameValue = "SE", PhonePrefix = "+46",
            States = [new StateTemplate { StateNameKey = "State.Stockholm", StateNameValue = "Stockholm", Cities = [new CityTemplate { CityNameKey = "City.Stockholm", CityNameValue = "Stockholm" }] }]
        }
    ];

    /// <summary>
    /// The template is the same for every project name, with a single process whose documents are
    /// numbered 1 to 3.
    /// </summary>
    public IList<ApiPersonalInfoDocumentProcessTemplate> GetProcessTemplates(string projectName) =>
    [
        new ApiPersonalInfoDocumentProcessTemplate
        {
            ProcessTitleKey = "Process.Identity.Title",
            ProcessDescriptionKey = "Process.Identity.Description",
            ProcessType = IdentityVerification,
            Version = "1",
            Documents =
            [
                new ApiPersonalInfoDocumentTemplate
                {
                    // The content numbers 1–7 below are what GetFieldValue(1, 1), (1, 2),
                    // (documentNumber, 3) and (documentNumber, 4) read. Renumbering a field
                    // changes what the search text and the age check see.
                    DocumentNumber = 1,
                    DocumentTitleKey = "Document.PersonalData.Title",
                    DocumentDescriptionKey = "Document.PersonalData.Description",
                    DocumentType = ApiPersonalInfoDocumentType.DataFields,
                    ContentType = ApiPersonalInfoDocumentContentType.DataFields,
                    AllowedFileExtensions = [],
                    MaxSizeMb = null,
                    ContentFields =
                    [
                        Field(1, "Field.FirstName", ApiPersonalInfoDocumentContentFieldsType.String, transform: ApiPersonalInfoDocumentContentFieldsTransform.Capitalize),
                        Field(2, "Field.LastName", ApiPersonalInfoDocumentContentFieldsType.String, transform: ApiPersonalInfoDocumentContentFieldsTransform.Uppercase),
                        Field(3, "Field.Age", ApiPersonalInfoDocumentContentFieldsType.Number,
                            new ValidationFormula { Type = ValidationFormulaType.Range, Content = new RangeValidationFormulaContent { Min = 18, Max = 120 } }, "Error.Age"),
                        Field(4, "Field.BirthDate", ApiPersonalInfoDocumentContentFieldsType.DateTime,
                            new ValidationFormula { Type = ValidationFormulaType.DateRange, Content = new DateRangeValidationFormulaContent { Min = new DateTime(1900, 1, 1), Max = new DateTime(2010, 12, 31) } }, "Error.BirthDate"),
                        Field(5, "Field.Gender", ApiPersonalInfoDocumentContentFieldsType.OptionList, options: ["Female", "Male", "Other"]),
                        Field(6, "Field.Phone", ApiPersonalInfoDocumentContentFieldsType.PhoneNumber),
                        Field(7, "Field.PostalCode", ApiPersonalInfoDocumentContentFieldsType.String,
                            new ValidationFormula { Type = ValidationFormulaType.Regex, Content = new RegexValidationFormulaContent { Criteria = "^[0-9]{4,5}$" } }, "Error.PostalCode", isRequired: false)
                    ],
                    // The stated age must fit the birth date.
                    ValidContentFieldsAsync = (process, index) =>
                    {
                        // The document is found by the position the module passes in, and its own
                        // DocumentNumber is then used to look up fields 3 (age) and 4 (birth
                        // date).
                        var documentNumber = process.Documents[index].DocumentNumber;
                        var age = double.Parse(process.GetFieldValue(documentNumber, 3));
                        var birthDate = DateTime.Parse(process.GetFieldValue(documentNumber, 4));
                        // 365.25 days per year averages in leap years. For example, 14683 days
                        // since birth gives about 40.2 years.
                        var years = (DateTime.UtcNow - birthDate).TotalDays / 365.25;
                        // Allows up to one year of difference either way. With 40.2 years, a
                        // stated age of 40 (difference 0.2) passes, while 42 (difference 1.8)
                        // throws and is answered as 400.
                        if (Math.Abs(years - age) > 1)
                            throw new ApiBadRequestException("Age does not match the birth date");
                        return Task.CompletedTask;
                    }
                },
                new ApiPersonalInfoDocumentTemplate
                {
                    DocumentNumber = 2,
                    DocumentTitleKey = "Document.GovernmentId.Title",
                    DocumentDescriptionKey = "Document.GovernmentId.Description",
                    DocumentType = ApiPersonalInfoDocumentType.GovernmentId,
                    ContentType = ApiPersonalInfoDocumentContentType.File,
                    ContentFields = null!,
                    AllowedFileExtensions = [".jpg", ".png", ".pdf"],
                    MaxSizeMb = 5
                },
                new ApiPersonalInfoDocumentTemplate
                {
                    DocumentNumber = 3,
                    DocumentTitleKey = "Document.Selfie.Title",
                    DocumentDescriptionKey = "Document.Selfie.Description",
                    DocumentType = ApiPersonalInfoDocumentType.Selfie,
                    ContentType = ApiPersonalInfoDocumentContentType.File,
                    ContentFields = null!,
                    AllowedFileExtensions = [".jpg", ".png"],
                    MaxSizeMb = 5,
                    IsRequired = false
                }
            ]
        }
    ];

    /// <summary>
    /// Builds one content field. With no options the list is empty. Each option becomes an entry
    /// whose label and description keys are "Option." plus the value, while the raw value is what
    /// is saved: "Female" gives key "Option.Female" and saved value "Female". With no formula the
    /// rule holds null. Fields are required unless isRequired is false.
    /// </summary>
    private static ApiPersonalInfoDocumentContentFieldsTemplate Field(int number, string labelKey, ApiPersonalInfoDocumentContentFieldsType type,
        ValidationFormula? formula = null, string errorKey = "", bool isRequired = true, string[]? options = null,
        ApiPersonalInfoDocumentContentFieldsTransform transform = ApiPersonalInfoDocumentContentFieldsTransform.None) => new()
    {
        ContentNumber = number,
        LabelKey = labelKey,
        Type = type,
        OptionsList = (options ?? []).Select(o => new DocumentContentFieldOptionTemplate { LabelKey = "Option." + o, DescriptionKey = "Option." + o, SavedValue = o }).ToList(),
        ValidationRules = new ValidationRulesTemplate { IsRequired = isRequired, ValidationFormula = formula!, ErrorMessageKey = errorKey, Transform = transform }
    };

    /// <summary>
    /// The submitted first and last names, so admins can find a process by name.
    /// </summary>
    public Task<string> GetSearchTextAsync(DocumentProcessResponse process) =>
        Task.FromResult($"{process.GetFieldValue(1, 1)} {process.GetFieldValue(1, 2)}");

    public Task<DocumentProcessResponse> AddDocumentProcessMetadataAsync(DocumentProcessResponse process)
    {
        // NextDocumentNumber is null when the process has no next document. DocumentCount counts
        // all documents of the process.
        process.Metadata = new { NextDocumentNumber = process.NextDoc?.DocumentNumber, DocumentCount = process.Documents.Count };
        return Task.FromResult(process);
    }

    public Task<DocumentProcessOwnSummaryResponse> EnrichDocumentProcessOwnResponseAsync(DocumentProcessResponse process, DocumentProcessOwnSummaryResponse response)
    {
        // Builds the key "ProcessStatus." plus the status value and translates it. A process with
        // no status yet uses "ProcessStatus.NotStarted".
        response.ProcessStatusDescription = ("ProcessStatus." + (response.ProcessStatus?.Value ?? "NotStarted")).Translate();
        return Task.FromResult(response);
    }

    public Task ProcessChangedAsync(ApiPersonalInfoChangeType change, DocumentProcessResponse process, ApiCompleteAccountResponse account)
    {
        // Only logs; the change itself is not altered, and the process goes on unchanged.
        _logger?.LogInformation("Process change {Change} of process {ProcessId} handled for account {AccountId}", change.Value, process.Id, account.AccountId);
        return Task.CompletedTask;
    }

    public Task InfoChangedAsync(ApiPersonalInfoChangeType change, PersonalInfoResponse info, ApiCompleteAccountResponse account)
    {
        // Like ProcessChangedAsync, it only logs the change with the info and account ids.
        _logger?.LogInformation("Info change {Change} of info {InfoId} handled for account {AccountId}", change.Value, info.Id, account.AccountId);
        return Task.CompletedTask;
    }
}
