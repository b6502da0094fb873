/*
 * A semantic version: major.minor.patch, an optional pre-release after '-' and optional build
 * text after '+'. Versions order by their numbers, then a pre-release before its release, with
 * pre-release identifiers compared one by one (numbers by value, below any text). The build text
 * is kept for ToString and takes no part in the order.
 */
using System;
using System.Text.RegularExpressions;

namespace SyvaTro.Api.Data
{
    /// <summary>
    /// Comparison looks only at the numbers and the pre-release, so two versions that differ only
    /// in build text compare as 0.
    /// </summary>
    public class SemanticVersion : IComparable<SemanticVersion>
    {
        /// <summary>
        /// Anchored, so leading or trailing text fails. Each number is a run of digits, and no "v"
        /// prefix is allowed. Pre-release identifiers are dot-separated runs of letters, digits and
        /// hyphens, and the build text is anything after '+'. For example, "1.10.0-beta.2+x" gives
        /// 1, 10, 0, "beta.2" and "x".
        /// </summary>
        private static readonly Regex Pattern = new Regex(
            @"^(?<major>\d+)\.(?<minor>\d+)\.(?<patch>\d+)(-(?<prerelease>[0-9A-Za-z-]+(\.[0-9A-Za-z-]+)*))?(\+(?<build>.+))?$");

        public SemanticVersion(int major, int minor, int patch, string prerelease, string build)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            // An empty string becomes null, so an unmatched regex group and an explicit null both
            // mean "none". CompareTo and ToString test only for null.
            Prerelease = string.IsNullOrEmpty(prerelease) ? null : prerelease;
            Build = string.IsNullOrEmpty(build) ? null : build;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Patch { get; }

        public string Prerelease { get; }

        public string Build { get; }

        /// <summary>
        /// Throws FormatException for null or malformed text instead of returning false.
        /// </summary>
        public static SemanticVersion Parse(string text)
        {
            return TryParse(text, out var version) ? version : throw new FormatException($"'{text}' is not a semantic version");
        }

        public static bool TryParse(string text, out SemanticVersion version)
        {
            version = null;
            // Null text takes Match.Empty, whose Success is false, so TryParse returns false
            // instead of throwing.
            var match = text is null ? Match.Empty : Pattern.Match(text);

            // The regex accepts any digit run, but int.TryParse fails on one too large for an int,
            // such as "99999999999.0.0", and that text is then rejected.
            if (!match.Success
                || !int.TryParse(match.Groups["major"].Value, out var major)
                || !int.TryParse(match.Groups["minor"].Value, out var minor)
                || !int.TryParse(match.Groups["patch"].Value, out var patch))
                return false;

            // Groups that did not match have Value "", which the constructor turns into null.
            version = new SemanticVersion(major, minor, patch, match.Groups["prerelease"].Value, match.Groups["build"].Value);
            return true;
        }

        public int CompareTo(SemanticVersion other)
        {
            // Any version ranks above null.
            if (other is null) return 1;

            // Numbers are compared by value, in the order major, minor, patch, and the first
            // difference decides. For example, 1.10.0 is above 1.2.0 because minor 10 > 2, even
            // though "1.10" sorts first as text.
            var result = Major.CompareTo(other.Major);
            if (result == 0) result = Minor.CompareTo(other.Minor);
            if (result == 0) result = Patch.CompareTo(other.Patch);
            if (result != 0) return result;

            // A release is above its pre-releases.
            if (Prerelease is null || other.Prerelease is null)
                return (Prerelease is null ? 1 : 0) - (other.Prerelease is null ? 1 : 0);

            // "beta.2" splits into ["beta", "2"], which are compared pairwise below.
            var mine = Prerelease.Split('.');
            var theirs = other.Prerelease.Split('.');

            for (var i = 0; i < Math.Min(mine.Length, theirs.Length); i++)
            {
                var isNumber = int.TryParse(mine[i], out var number);
                var isOtherNumber = int.TryParse(theirs[i], out var otherNumber);

                // Both numeric: compared by value, so "2" < "10". Exactly one numeric: that one is
                // lower, so "2" < "alpha". Both text: ordinal comparison, so "alpha" < "beta".
                result = isNumber && isOtherNumber ? number.CompareTo(otherNumber)
                    : isNumber != isOtherNumber ? (isNumber ? -1 : 1)
                    : string.CompareOrdinal(mine[i], theirs[i]);

                // Math.Sign turns the ordinal difference into -1 or 1.
                if (result != 0) return Math.Sign(result);
            }

            // All shared identifiers are equal, so the longer list is higher: 1.0.0-alpha <
            // 1.0.0-alpha.1.
            return mine.Length.CompareTo(theirs.Length);
        }

        /// <summary>
        /// The left operand must be non-null because CompareTo is called on it; a null right
        /// operand counts as lowest.
        /// </summary>
        public static bool operator >(SemanticVersion left, SemanticVersion right) => left.CompareTo(right) > 0;

        public static bool operator <(SemanticVersion left, SemanticVersion right) => left.CompareTo(right) < 0;

        public override string ToString()
        {
            // Rebuilds the text with the build part included, so "1.0.0-rc.1+b5" prints back
            // unchanged.
            return $"{Major}.{Minor}.{Patch}" + (Prerelease is null ? "" : "-" + Prerelease) + (Build is null ? "" : "+" + Build);
        }
    }
}
