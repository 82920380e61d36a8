// Stand-in for the phone's side of MAUI Essentials: the app's data and cache folders under the
// phone's data folder, secure storage kept in a file there, and the launcher and share sheet,
// which print what they are handed.
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace Handset;

public sealed class PhoneFileSystem : IFileSystem
{
    public PhoneFileSystem(string dataFolder)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
    }

    public string AppDataDirectory { get; }
    public string CacheDirectory { get; }

    // The app package's files are those shipped beside the app's assembly.
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>
/// Values are kept as plain JSON text in the data folder, unlike MAUI's Android secure storage,
/// which encrypts them with a key held in the Android keystore.
/// </summary>
public sealed class PhoneSecureStorage : ISecureStorage
{
    private readonly string _file;
    private readonly object _gate = new();

    public PhoneSecureStorage(string dataFolder) => _file = Path.Combine(dataFolder, "secure-storage.json");

    public Task<string?> GetAsync(string key)
    {
        lock (_gate)
            return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
    }

    public Task SetAsync(string key, string value)
    {
        lock (_gate)
        {
            var values = Read();
            values[key] = value;
            Write(values);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_gate)
        {
            var values = Read();
            var removed = values.Remove(key);
            Write(values);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (_gate)
            Write(new Dictionary<string, string>());
    }

    private Dictionary<string, string> Read() =>
        File.Exists(_file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file)) ?? new()
            : new();

    private void Write(Dictionary<string, string> values) => File.WriteAllText(_file, JsonSerializer.Serialize(values));
}

public sealed class PhoneLauncher : ILauncher
{
    /// <summary>
    /// Always true in this stub, unlike MAUI, which asks Android whether any installed app can
    /// handle the URI; TryOpenAsync therefore never reports failure either.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Phone.Print($"[launcher] open {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        var path = request.File?.FullPath;
        var size = path != null && File.Exists(path) ? new FileInfo(path).Length : 0;
        Phone.Print($"[launcher] open file {path} ({size} bytes)");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

public sealed class PhoneShare : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        Phone.Print($"[share] {request.Title}: {request.Text} {request.Uri}".TrimEnd());
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request)
    {
        Phone.Print($"[share] {request.Title}: file {request.File?.FullPath}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        Phone.Print($"[share] {request.Title}: files {string.Join(", ", request.Files?.Select(f => f.FullPath) ?? [])}");
        return Task.CompletedTask;
    }
}
