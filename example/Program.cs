using Jalvavik.Api.Auth.Identity.Dependency;
using Jalvavik.Api.Files.Dependency;
using Jalvavik.Api.PersonalInfo.Dependency;
using Jalvavik.Example;
using Jalvavik.Localization;
using Jalvavik.Monitoring.Abstract;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration.GetValue("Port", 5080)}");

builder.Services.AddMonitoring();
builder.Services.AddApiAuthStandIn<ExampleAuthConfigurator, ExamplePermissions>(builder.Configuration.GetSection("Auth"));
// A relative FilesRoot, or the default "files", is resolved against the content root rather than
// the working directory.
builder.Services.AddApiFileSupport(Path.GetFullPath(builder.Configuration["FilesRoot"] ?? "files", builder.Environment.ContentRootPath));
builder.Services.AddTranslationsFromResource(typeof(ExampleAuthConfigurator).Assembly);
builder.Services.AddApiPersonalInfo<ExampleAuthConfigurator, ExamplePermissions>();
builder.Services.AddApiPersonalInfoJobs();

var app = builder.Build();
app.MapControllers();
app.UseApiPersonalInfo();
app.Run();

public partial class Program;
