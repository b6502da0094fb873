/*
 * Describes a tile layout tree that Json.NET fills from JSON: a PageLayout holds Pages, each Page
 * holds Groups, each Group holds Items, and every node carries an Identifier. The flat
 * LayoutResources table maps identifiers, optionally with a version, to display names and URIs.
 * GetLayoutResource resolves a node against that table and falls back to a bracketed placeholder.
 * After deserialization, absent resource arrays become empty arrays, which GetLayoutResource
 * relies on. Metadata keeps its payload as JSON text and turns it into typed objects on demand. A
 * Default instance, built once in the static constructor, supplies a practice page and an
 * all-activities page whose every identifier resolves in its own table.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SyvaTro.Api.Data;
using SyvaTro.Api.Range.Abstractions.Models;
using SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.ViewModels;
using LicenseResource = SyvaTro.Api.Range.Abstractions.Models.License.Resource;
using static SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.Services.LayoutConfiguration.Item.Types;
using static SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.Services.LayoutConfiguration.Page.Layouts;

namespace SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.Services;

public class LayoutConfiguration : LinkObject
{
    /// <summary>
    /// Single shared instance built by the static constructor; its properties have public setters,
    /// so a change made through it is seen by every other user of Default.
    /// </summary>
    public static readonly LayoutConfiguration Default;

    public int Version { get; set; } = 2;

    public PageLayout Layout { get; set; }

    public LayoutResource[] LayoutResources { get; set; }

    [DebuggerDisplay("{Type,nq}/{Kind,nq}")]
    public class PageLayout
    {
        public string Id { get; set; }

        /// <summary>
        /// Json.NET keeps these initializer values when the JSON omits the property; Default
        /// overrides Kind with "Design".
        /// </summary>
        public string Type { get; set; } = "TpsLayout";
        public string Kind { get; set; } = "Standard";
        public Page[] Pages { get; set; }
    }

    [DebuggerDisplay("{Identifier,nq}")]
    public class LayoutItem
    {
        /// <summary>
        /// Int.MinValue puts Identifier before all other properties when a derived Page, Group,
        /// Item or Resource is serialized.
        /// </summary>
        [JsonProperty(Order = int.MinValue)]
        public string Identifier { get; set; }
    }

    [DebuggerDisplay("{Identifier,nq} {Version,nq}")]
    public class Resource : LayoutItem
    {
        public string Version { get; set; }
    }

    public class Page : LayoutItem
    {
        /// <summary>
        /// Holds one of the Layouts constants below by convention; the setter accepts any string.
        /// </summary>
        public string Layout { get; set; } = Layouts.Groups;
        public Group[] Groups { get; set; }

        public static class Layouts
        {
            public const string Tournament = "Tournament";
            public const string Tabs = "Tabs";
            public const string Cards = "Cards";
            public const string Groups = "Groups";
            public const string All = "All";
            public const string Search = "Search";
        }
    }

    public class Group : LayoutItem
    {
        /// <summary>
        /// New groups default to Large4 unless the JSON or initializer says otherwise.
        /// </summary>
        public string Layout { get; set; } = Layouts.Large4;
        public Item[] Items { get; set; }

        public static class Layouts
        {
            public const string Large = "Large";
            public const string Large3 = "Large3";
            public const string Large4 = "Large4";
            public const string Small = "Small";
        }
    }

    public class Item : LayoutItem
    {
        public string Type { get; set; }
        public string SubType { get; set; }
        public string Link { get; set; }
        public Resource[] Resources { get; set; }

        /// <summary>
        /// Imported with using static at the top of the file, which is why the Default tree can
        /// write just TPS.
        /// </summary>
        public static class Types
        {
            public const string TPS = "TPS";
            public const string LayoutLink = "LayoutLink";
            public const string PageLink = "PageLink";
            public const string ThemedGame = "ThemedGame";
            public const string Course = "Course";
            public const string VirtualGolf = "VirtualGolf";
            public const string CasualGame = "CasualGame";
            public const string OrderOfMeritTournament = "OrderOfMeritTournament";
            public const string MultiRoundTournament = "MultiRoundTournament";
            public const string ClosestToPinTournament = "ClosestToPinTournament";
            public const string MultiSport = "MultiSport";
        }

        public static class SubTypes
        {
            public const string ShotAnalysis = "ShotAnalysis";
            public const string TestCenter = "TestCenter";
            public const string SyvaTroCombine = "SyvaTroCombine";
            public const string ShotHistory = "ShotHistory";
            public const string PuttingAnalysis = "PuttingAnalysis";
            public const string PuttingHistory = "PuttingHistory";
            /// <summary>
            /// EventModule, MTM and TMU are spelled exactly like the item identifiers in Default's
            /// all_page_other_group.
            /// </summary>
            public const string EventModule = "eventmodule";
            public const string MTM = "mysyvatro_com";
            public const string TMU = "syvatrouniversity_com";
            public const string OnCoursePractice = "OnCoursePractice";
            public const string TPRange = "TPRange";
            public const string ClosestToThePin = "closesttothepin";
            public const string HitItGame = "HitItGame";
            public const string CaptureTheFlagGame = "CaptureTheFlagGame";
            public const string BullsEyeGame = "BullsEyeGame";
            public const string SearchPlaceHolder = "SearchPlaceHolder";
            public const string MagicPondGame = "MagicPondGame";
            public const string CoursePractice = "CoursePractice";
            public const string CoursePlay = "CoursePlay";
            public const string BullsEye = "BullsEye";
        }
    }

    [DebuggerDisplay("{Identifier,nq} {Version,nq} {DisplayName}")]
    public class LayoutResource
    {
        public string Identifier { get; set; }
        public string Version { get; set; }
        public Uri Uri { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Resolves a layout node to its display entry. A Resource with a non-empty Version needs an
    /// exact identifier-and-version match. Any other node takes the highest version among entries
    /// with its identifier. When nothing matches, it returns a new LayoutResource that is not added
    /// to the table, with a null Uri and a DisplayName such as "[foo]" for identifier "foo".
    /// LayoutResources must be non-null here; deserialization and Default both ensure it.
    /// </summary>
    public LayoutResource GetLayoutResource(LayoutItem item)
    {
        // See if we have the exact same resources
        LayoutResource resource = null;

        // A Resource whose Version is null or "" skips this branch and is treated like a plain
        // item. If the exact match fails, the result is the placeholder, not the newest version.
        if (item is Resource { Version: { Length: > 0 } version })
        {
            resource = LayoutResources.FirstOrDefault(x =>
                x.Identifier == item.Identifier && x.Version == version);

            return resource ?? new LayoutResource
            {
                Identifier = item.Identifier, DisplayName = $"[{item.Identifier}]"
            };
        }

        // Else, find the most recent version of that resource
        resource = LayoutResources.Where(r => r.Identifier == item.Identifier)
            .Select(r => new
            {
                r,
                semVer = SemanticVersion.TryParse(r.Version, out var semVer)
                    ? semVer
                    : new SemanticVersion(0, 0, 0, null, null)
            })
            .OrderByDescending(b => b.semVer)
            .Select(b => b.r).FirstOrDefault();
        // Versions that fail SemanticVersion.TryParse rank as 0.0.0. OrderByDescending is stable,
        // so among equal versions the entry listed first in LayoutResources wins.
        return resource ?? new LayoutResource
        {
            Identifier = item.Identifier, DisplayName = $"[{item.Identifier}]"
        };
    }

    [DebuggerDisplay("{Identifier,nq} {DisplayName}")]
    public class Metadata : LinkObject
    {
        /// <summary>
        /// Created on first DataObject call and keyed by the requested type. Entries are never
        /// removed, so each T is deserialized from Data at most once per instance.
        /// </summary>
        private Dictionary<Type, object> _dataObjectCache;
        public string Id { get; set; }
        public string Identifier { get; set; }
        public string Version { get; set; }
        public string PaddedVersion { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public Media Media { get; set; }
        public CardLabel[] Labels { get; set; }
        public string[] Tags { get; set; }
        public Resource[] Resources { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime LastUpdatedAt { get; set; }

        [JsonConverter(typeof(RawConverter))]
        public string Data { get; set; }

        /// <summary>
        /// Repeated calls with the same T return the same object, so changes made to it persist
        /// between calls. A null result is stored too and returned from the cache next time.
        /// </summary>
        public T DataObject<T>()
        {
            _dataObjectCache ??= new Dictionary<Type, object>();

            if (_dataObjectCache.TryGetValue(typeof(T), out var obj))
                return (T)obj;

            var result = JsonConvert.DeserializeObject<T>(Data);
            _dataObjectCache[typeof(T)] = result;
            return result;
        }
    }

    public class Media
    {
        public MediaItem[] Images { get; set; }
        public MediaItem[] Videos { get; set; }
    }

    [DebuggerDisplay("{Kind,nq}:{Uri,nq}")]
    public class MediaItem
    {
        public string Kind { get; set; }
        public Uri CdnUri { get; set; }
        public Uri Uri { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public long Size { get; set; }
        public string Sha256 { get; set; }
    }

    public class CourseCampaign
    {
        public string CourseIdentifier { get; set; }
        public string[] Campaigns { get; set; }
    }

    public class CourseCampaigns
    {
        public CourseCampaign[] Items { get; set; }
    }

    /// <summary>
    /// Json.NET calls this after filling the object, so a payload without these arrays still leaves
    /// empty arrays for the LINQ in GetLayoutResource.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
        LicenseResources ??= Array.Empty<LicenseResource>();
        LayoutResources ??= Array.Empty<LayoutResource>();
    }

    public LicenseResource[] LicenseResources { get; set; }

    /// <summary>
    /// Builds Default with every page, group and item identifier present in LayoutResources. Items
    /// are plain Item objects, not Resources, so they take the newest-version path; each identifier
    /// has a single entry, so, for example, "all_page" resolves to "All activities".
    /// </summary>
    static LayoutConfiguration()
    {
        Default = new LayoutConfiguration
        {
            Layout = new PageLayout
            {
                Kind = "Design",
                Pages = new[]
                {
                    new Page
                    {
                        // The practice page shows its single group of four TPS items in the Large4
                        // layout, under the page Kind "Design".
                        Identifier = "practice_page",
                        Layout = Page.Layouts.Groups,
                        Groups = new[]
                        {
                            new Group
                            {
                                Identifier = "practice_page_group",
                                Layout = Group.Layouts.Large4,
                                Items = new[]
                                {
                                    new Item { Identifier = "ShotAnalysis", Type = TPS },
                                    new Item { Identifier = "PuttingAnalysis", Type = TPS },
                                    new Item { Identifier = "TestCenter", Type = TPS },
                                    new Item { Identifier = "SyvaTroCombine", Type = TPS }
                                }
                            }
                        }
                    },
                    new Page
                    {
                        Identifier = "all_page",
                        Layout = All,
                        Groups = new[]
                        {
                            new Group
                            {
                                // The all-activities page splits its entries into a practice group
                                // and an "Other" group, both in the Small layout.
                                Identifier = "all_page_practice_group",
                                Layout = Group.Layouts.Small,
                                Items = new[]
                                {
                                    new Item { Identifier = "PuttingAnalysis", Type = TPS },
                                    new Item { Identifier = "ShotAnalysis", Type = TPS },
                                    new Item { Identifier = "ShotHistory", Type = TPS },
                                    new Item { Identifier = "PuttingHistory", Type = TPS },
                                    new Item { Identifier = "TestCenter", Type = TPS },
                                    new Item { Identifier = "SyvaTroCombine", Type = TPS }
                                }
                            },
                            new Group
                            {
                                Identifier = "all_page_other_group",
                                Layout = Group.Layouts.Small,
                                Items = new[]
                                {
                                    new Item { Identifier = "syvatrouniversity_com", Type = TPS },
                                    new Item { Identifier = "eventmodule", Type = TPS },
                                    new Item { Identifier = "mysyvatro_com", Type = TPS }
                                }
                            }
                        }
                    }
                }
            },
            LicenseResources = Array.Empty<LicenseResource>(),
            LayoutResources = new[]
            {
                new LayoutResource
                {
                    // Entries carry no Version, so only lookups that ignore the version, meaning
                    // plain items or Resources with an empty Version, can match them.
                    Identifier = "practice_page",
                    DisplayName = "Practice"
                },
                new LayoutResource
                {
                    Identifier = "practice_page_group",
                    DisplayName = "Practice"
                },
                new LayoutResource
                {
                    Identifier = "shot_analysis_item",
                    DisplayName = "Shot Analysis"
                },
                new LayoutResource
                {
                    Identifier = "test_center_item",
                    DisplayName = "Test Center"
                },
                new LayoutResource
                {
                    Identifier = "shotanalysis_page",
                    DisplayName = "Shot Analysis"
                },
                new LayoutResource
                {
                    Identifier = "shotanalysis_page_group",
                    DisplayName = "Shot Analysis"
                },
                new LayoutResource
                {
                    Identifier = "ShotAnalysis",
                    DisplayName = "Shot Analysis"
                },
                new LayoutResource
                {
                    Identifier = "ShotHistory",
                    DisplayName = "Shot History"
                },
                new LayoutResource
                {
                    Identifier = "PuttingAnalysis",
                    DisplayName = "Putting Analysis"
                },
                new LayoutResource
                {
                    Identifier = "PuttingHistory",
                    DisplayName = "Putting History"
                },
                new LayoutResource
                {
                    Identifier = "testcenter_page",
                    DisplayName = "Test Center"
                },
                new LayoutResource
                {
                    Identifier = "testcenter_page_group",
                    DisplayName = "Test Center"
                },
                new LayoutResource
                {
                    Identifier = "TestCenter",
                    DisplayName = "Test Center"
                },
                new LayoutResource
                {
                    Identifier = "SyvaTroCombine",
                    DisplayName = "SyvaTro Combine"
                },
                new LayoutResource
                {
                    Identifier = "all_page",
                    DisplayName = "All activities"
                },
                new LayoutResource
                {
                    Identifier = "all_page_practice_group",
                    DisplayName = "Practice"
                },
                new LayoutResource
                {
                    Identifier = "all_page_other_group",
                    DisplayName = "Other"
                },
                new LayoutResource
                {
                    Identifier = "syvatrouniversity_com",
                    DisplayName = "University"
                },
                new LayoutResource
                {
                    Identifier = "eventmodule",
                    DisplayName = "Events"
                },
                new LayoutResource
                {
                    Identifier = "mysyvatro_com",
                    DisplayName = "MySyvaTro"
                }
            }
        };
    }
}
