// Stand-in for Android's Android.OS: Bundle (an intent's extras, string values by key),
// CancellationSignal and ParcelFileDescriptor (what the print framework hands a print adapter).
namespace Android.OS;

public class Bundle
{
    private readonly Dictionary<string, string?> _values = new();

    public ICollection<string> KeySet() => _values.Keys;

    public string? GetString(string? key) =>
        key != null && _values.TryGetValue(key, out var value) ? value : null;

    public void PutString(string? key, string? value)
    {
        if (key != null)
            _values[key] = value;
    }
}

public class CancellationSignal
{
    public bool IsCanceled { get; private set; }

    public void Cancel() => IsCanceled = true;
}

public class ParcelFileDescriptor
{
    public ParcelFileDescriptor(Java.IO.FileDescriptor fileDescriptor) => FileDescriptor = fileDescriptor;

    public Java.IO.FileDescriptor FileDescriptor { get; }
}
