/*
 * Resolves a relative URI against the object's "self" link, returning null or absolute input
 * unchanged; file links combine disk paths, and others use normal URI resolution.
 */
using System;
using System.IO;
using SyvaTro.Api.Range.Abstractions.Models;

namespace SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.Services;

public static class LinkObjectExtensions
{
    public static Uri GetAbsoluteUri(this LinkObject linkObject, Uri uri)
    {
        if (uri == null || uri.IsAbsoluteUri) return uri;
        var selfUri = new Uri(linkObject.Links["self"].Href);
        if (selfUri.IsFile)
        {
            var path = selfUri.LocalPath;
            // An existing file resolves from its folder; any other path is treated as the folder
            // itself.
            if (File.Exists(path))
                path = Path.GetDirectoryName(path);
            uri = new Uri(Path.Combine(path, uri.OriginalString));
        }
        else
            uri = new Uri(selfUri, uri.OriginalString);
        return uri;
    }
}
