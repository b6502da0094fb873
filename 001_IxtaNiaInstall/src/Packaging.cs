/*
 * Turns a staged update folder into an uncompressed zip named by identifier, version and checksum
 * prefix, and returns a Resource describing it. The archive is first written under a temporary
 * name, hashed, then moved into place.
 */
using System;
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SyvaTro.Api.Data;
using SharpCompress.Writers;
using SyvaTro.Api.Range.Abstractions.Models.License;

namespace IxtaNia.Install
{
  public static class Packaging
  {
    public static Resource Package(this StagedUpdate update, string outputDirectory)
    {
      Directory.CreateDirectory(outputDirectory);

      var packagePath = Path.Combine(outputDirectory, "package.tmp");

      using (var archive = ZipArchive.Create())
      {
        archive.AddAllFromDirectory(update.Path);
        archive.SaveTo(packagePath, new WriterOptions(CompressionType.None));
      }

      var checkSum = Installation.GetCheckSum(packagePath);
      // Only the first 10 checksum characters go into the name, e.g. Foo, 1.2.0 and a checksum
      // starting abcdef0123 give Foo.1.2.0+abcdef0123.zip; the checksum must have at least 10
      // characters.
      var targetPath = Path.Combine(outputDirectory, $"{update.Identifier}.{update.Version}+{checkSum.Substring(0, 10)}.zip");

      if (File.Exists(targetPath))
      {
        File.Delete(targetPath);
      }

      File.Move(packagePath, targetPath);

      return new Resource
      {
        Identifier = update.Identifier,
        Version = update.Version,
        Sha256 = checkSum,
        Size = new FileInfo(targetPath).Length,
        Type = update.Type,
        Url = new Uri(Path.GetFullPath(targetPath))
      };
    }
  }
}
