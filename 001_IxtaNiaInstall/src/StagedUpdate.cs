/*
 * Describes one staged update folder, reading identifier and version from its path, e.g.
 * staging/Foo/1.2.0 gives identifier Foo and version 1.2.0.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace IxtaNia.Install
{
  [DebuggerDisplay("{Identifier,nq} ({Version,nq})")]
  public class StagedUpdate
  {
    private readonly Lazy<long> _lazySize;

    public string Path { get; }
    public string Identifier { get; }
    public string Type { get; }
    public string Version { get; }
    public long Size => _lazySize.Value;

    internal StagedUpdate(string path, string type)
    {
      Path = path;
      Version = System.IO.Path.GetFileName(path);
      Identifier = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(path));
      Type = type;

      // Size walks the folder only on first access, then reuses the value.
      _lazySize = new Lazy<long>(() => Platform.FileSystem.DirectorySize(Path));
    }
  }
}
