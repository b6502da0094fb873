/*
 * A resource of a licence as the SyvaTro API lists it: a package (executable or course) with its
 * version, where to get it, and its size and SHA-256 (upper-case hex) to verify it by.
 */
using System;

namespace SyvaTro.Api.Range.Abstractions.Models.License
{
    public class Resource
    {
        public string Identifier { get; set; }

        public string Version { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// "Windows" or "Linux"; null when the resource runs anywhere.
        /// </summary>
        public string Platform { get; set; }

        public string Title { get; set; }

        public Uri Url { get; set; }

        public long Size { get; set; }

        public string Sha256 { get; set; }
    }
}
