/*
 * An API object that carries named links, such as "self", each to an address.
 */
using System.Collections.Generic;

namespace SyvaTro.Api.Range.Abstractions.Models
{
    public class LinkObject
    {
        public Dictionary<string, Link> Links { get; set; } = new Dictionary<string, Link>();
    }

    public class Link
    {
        public string Href { get; set; }
    }
}
