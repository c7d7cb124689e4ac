// Replacement for the missing file service (Jalvavik.Api.Files): stores uploads under a local root folder set by the host.
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Extensions;
using Jalvavik.Api.Core.Response;
using Microsoft.AspNetCore.Http;

namespace Jalvavik.Api.Files;

public class FileData
{
    /// <summary>The stored file's name inside its folder ("&lt;id&gt;&lt;ext&gt;"); pass it back as fileId to replace the file.</summary>
    public required string FileUrl { get; init; }
}

public class ApiFileResponse : IApiResponseMessage
{
    public ResponseErrorCode Code { get; init; }
    public string? Message { get; init; }
    public bool IsApiSuccess => Code.IsSuccess();
    public FileData? FileData { get; init; }
}

public interface IApiFileService
{
    /// <summary>Stores file as folder/&lt;fileId without extension&gt;&lt;file's extension&gt;, replacing the file fileId names.
    /// A null file keeps the stored fileId. An extension outside allowedExtensions (null or empty: any) answers BadRequest.</summary>
    Task<ApiFileResponse> UpsertFileAsync(string fileId, IFormFile file, string folder, string[]? allowedExtensions);
    /// <summary>Removes folder/fileUrl; NotFound when there is no such file.</summary>
    Task<IApiResponseMessage> DeleteFileAsync(string fileUrl, string folder);
}

public sealed class ApiLocalFileService(string rootFolder) : IApiFileService
{
    private readonly string _root = Path.GetFullPath(rootFolder);

    public async Task<ApiFileResponse> UpsertFileAsync(string fileId, IFormFile file, string folder, string[]? allowedExtensions)
    {
        if (ResolvePath(folder, fileId) is not { } currentPath)
            return Fail(ResponseErrorCode.BadRequest, $"Invalid file id '{fileId}' or folder '{folder}'");
        if (file is null)
            return File.Exists(currentPath)
                ? new ApiFileResponse { Code = ResponseErrorCode.Success, FileData = new FileData { FileUrl = fileId } }
                : Fail(ResponseErrorCode.NotFound, $"File '{fileId}' not found");

        var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
        if (allowedExtensions is { Length: > 0 }
            && !allowedExtensions.Any(a => string.Equals("." + a.Trim().TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase)))
            return Fail(ResponseErrorCode.BadRequest, $"File extension '{extension}' is not allowed; allowed: {string.Join(", ", allowedExtensions)}");

        var fileUrl = Path.GetFileNameWithoutExtension(fileId) + extension;
        var path = ResolvePath(folder, fileUrl)!;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temporary = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            await using (var stream = File.Create(temporary))
                await file.CopyToAsync(stream);
            File.Move(temporary, path, overwrite: true);
        }
        catch
        {
            File.Delete(temporary);
            throw;
        }
        if (currentPath != path && File.Exists(currentPath))
            File.Delete(currentPath);
        return new ApiFileResponse { Code = ResponseErrorCode.Success, FileData = new FileData { FileUrl = fileUrl } };
    }

    public Task<IApiResponseMessage> DeleteFileAsync(string fileUrl, string folder)
    {
        IApiResponseMessage result;
        if (ResolvePath(folder, fileUrl) is not { } path)
            result = Fail(ResponseErrorCode.BadRequest, $"Invalid file url '{fileUrl}' or folder '{folder}'");
        else if (!File.Exists(path))
            result = Fail(ResponseErrorCode.NotFound, $"File '{fileUrl}' not found");
        else
        {
            File.Delete(path);
            result = new ApiFileResponse { Code = ResponseErrorCode.Success };
        }
        return Task.FromResult(result);
    }

    private static ApiFileResponse Fail(ResponseErrorCode code, string message) => new() { Code = code, Message = message };

    /// <summary>root/folder/name, or null when the name is not one plain file name or the folder leaves the root.</summary>
    private string? ResolvePath(string folder, string name)
    {
        if (string.IsNullOrWhiteSpace(name) || name is "." or ".." || name.Contains("..")
            || name.IndexOfAny(['/', '\\']) >= 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || string.IsNullOrWhiteSpace(folder) || Path.IsPathRooted(folder)
            || folder.Split('/', '\\').Any(s => s is "" or "." or ".."))
            return null;
        var path = Path.GetFullPath(Path.Combine(_root, folder, name));
        return path.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
    }
}
