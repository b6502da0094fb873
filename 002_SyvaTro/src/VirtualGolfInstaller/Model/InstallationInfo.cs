/*
 * An immutable snapshot of a resource set, with its course count, total size, free space and a
 * summary string for display. Add and Remove return new snapshots and shift free space by the
 * resources' sizes: installed size for an IxtaNia installation, archive size otherwise. The public
 * constructors that take a path read free space from the drive at the root of that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyvaTro.Helpers;

namespace SyvaTro.VirtualGolfInstaller.Model;

class InstallationInfo : IFormattable
{
    private readonly bool _useInstalledSize;
    /// <summary>
    /// Text shown when there are no resources. Only the parameterless and installation constructors
    /// set it, so snapshots made by Add or Remove fall back to the free-space text.
    /// </summary>
    private readonly string _emptyString;

    public IReadOnlyCollection<InstallationResource> Resources { get; }
    public int Courses { get; }
    public long Size { get; }
    public long FreeSpace { get; }

    public InstallationInfo Add(IEnumerable<InstallationResource> resources)
    {
        // Items whose identity is already present are ignored. Example: 10 GB free minus a new 2
        // GB item gives 8 GB.
        var installed = Resources.Select(x => x.Identity()).ToHashSet();
        var added = resources.Where(x => !installed.Contains(x.Identity())).ToArray();
        return new InstallationInfo(Resources.Concat(added), FreeSpace - added.Sum(x => _useInstalledSize ? x.InstalledSize : x.Size), _useInstalledSize);
    }

    public InstallationInfo Remove(IEnumerable<InstallationResource> resources)
    {
        var installed = Resources.Select(x => x.Identity()).ToHashSet();
        var removed = resources.Where(x => installed.Contains(x.Identity())).ToArray();
        // Only items whose identity is present count, and their sizes are given back to free
        // space.
        return new InstallationInfo(Resources.Except(removed), FreeSpace + removed.Sum(x => _useInstalledSize ? x.InstalledSize : x.Size), _useInstalledSize);
    }

    private InstallationInfo(IEnumerable<InstallationResource> resources, long freeSpace, bool useInstalledSize)
    {
        _useInstalledSize = useInstalledSize;
        Resources = resources.ToArray();
        // Identifiers starting with "_" are not courses. Example: "_engine", "Pebble", "Pebble"
        // counts as 1.
        Courses = Resources.Select(x => x.Identifier).Where(x => !x.StartsWith("_")).Distinct().Count();
        Size = Resources.Sum(x => x.Size);
        FreeSpace = freeSpace;
    }

    public InstallationInfo(IEnumerable<InstallationResource> resources, string path, bool useInstalledSize)
        : this(resources, new DriveInfo(new DirectoryInfo(path).Root.FullName).AvailableFreeSpace, useInstalledSize)
    {
    }

    /// <summary>
    /// The placeholder with no location: no resources and zero free space.
    /// </summary>
    public InstallationInfo() : this(Array.Empty<InstallationResource>(), 0, false)
    {
        _emptyString = "Please select a location";
    }

    public InstallationInfo(OfflineInstallation installation) : this(installation.GetInstallationResources(), installation.Installation.InstallPath, false)
    {
    }

    public InstallationInfo(IxtaNia.Install.Installation installation) : this(installation.GetInstallationResources(), installation.InstallPath, true)
    {
        _emptyString = "Not currently installed";
    }

    public override string ToString() => ToString(null, null);

    public string ToString(string format, IFormatProvider formatProvider)
    {
        if (Resources.Count == 0)
            return _emptyString ?? $"{FileSystem.FormatFileSize(FreeSpace)} available";
        // Free space at or below zero means the planned additions exceed the drive. The shortfall
        // is shown by negating it.
        if (FreeSpace <= 0)
            return $"Not enough space available. Missing {FileSystem.FormatFileSize(-FreeSpace)}";

        // "c" shows courses only, "u" adds used size, and any other format also adds free space.
        return format switch
        {
            "c" => $"{Courses} courses",
            "u" => $"{Courses} courses using {FileSystem.FormatFileSize(Size)}",
            _ => $"{Courses} courses using {FileSystem.FormatFileSize(Size)}. {FileSystem.FormatFileSize(FreeSpace)} available",
        };
    }
}
