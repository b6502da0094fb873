/*
 * Picks the file system implementation for the running OS once, in the static constructor; on any
 * OS other than Windows or Linux, the first access to Platform throws a
 * TypeInitializationException wrapping PlatformNotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using IxtaNia.Install.IO;

namespace IxtaNia.Install
{
  internal static class Platform
  {
    public static readonly FileSystem FileSystem;

    static Platform()
    {
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      {
        FileSystem = new WindowsFileSystem();
      }
      else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
      {
        FileSystem = new LinuxFileSystem();
      }
      else
      {
        throw new PlatformNotSupportedException();
      }
    }
  }
}
