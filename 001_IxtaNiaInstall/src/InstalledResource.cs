/*
 * Mutable description of an installed package. When it is built from a Resource, Path is the local
 * path of the resource URL, so it suits file URLs.
 */
#region Usings

using System;
using System.Diagnostics;

using SyvaTro.Api.Range.Abstractions.Models.License;

#endregion

namespace IxtaNia.Install
{
	[DebuggerDisplay("{Identifier,nq} ({Version,nq})")]
	public class InstalledResource
	{
		internal InstalledResource() {}

		internal InstalledResource(Resource r)
		{
			Identifier = r.Identifier;
			Type = r.Type;
			Version = r.Version;
			Size = r.Size;
			Path = r.Url.LocalPath;
		}

		#region Properties

		public string Identifier { get; set; }

		public string Type { get; set; }

		public string Version { get; set; }

		public long Size { get; set; }

		public string Path { get; set; }

		#endregion
	}
}
