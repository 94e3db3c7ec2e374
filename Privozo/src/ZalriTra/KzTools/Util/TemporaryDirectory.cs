/*
 * Creates a uniquely named directory on construction and deletes it with all its contents on
 * Dispose.
 */
using System;
using System.IO;

namespace ZalriTra.KzTools.Util;

public sealed class TemporaryDirectory : IDisposable
{
    public string Path { get; }

    private bool _disposed = false;

    public TemporaryDirectory() : this(System.IO.Path.GetTempPath(), "kztools_") { /* nothing */ }

    public TemporaryDirectory(string parent, string prefix)
    {
        if (parent == null)
            throw new ArgumentNullException(nameof(parent));

        if (prefix == null)
            prefix = string.Empty;

        // A GUID in "N" format, 32 hex digits with no dashes, follows the prefix.
        Path = System.IO.Path.Combine(parent, prefix + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path);
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        // Set first, so a second Dispose does nothing even if deletion failed.
        _disposed = true;

        // IO and access errors are swallowed, so the directory can remain.
        try
        {
            if (Directory.Exists(Path))
                Directory.Delete(Path, recursive: true);
        }
        catch (IOException)
        { /* ignore */ }
        catch (UnauthorizedAccessException)
        { /* ignore */ }
    }
}
