/*
 * A resource names the platform it is built for ("Windows" or "Linux", as GetResource sets it), or
 * none when it runs anywhere. Only resources for the running platform can be staged.
 */
using System;
using System.Runtime.InteropServices;
using SyvaTro.Api.Range.Abstractions.Models.License;

namespace IxtaNia.Install
{
  public static class ResourcePlatform
  {
    public static bool IsSupported(Resource resource)
    {
      return string.IsNullOrEmpty(resource.Platform)
        || RuntimeInformation.IsOSPlatform(OSPlatform.Create(resource.Platform));
    }

    public static void Verify(Resource resource)
    {
      if (!IsSupported(resource))
      {
        throw new PlatformNotSupportedException($"{resource.Identifier} {resource.Version} is built for {resource.Platform}");
      }
    }
  }
}
