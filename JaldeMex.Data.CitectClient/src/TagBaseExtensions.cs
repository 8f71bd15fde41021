using System;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Names tags by their cluster, in the form <c>Cluster.Tag</c>.
    /// </summary>
    public static class TagBaseExtensions
    {
        /// <summary>Returns <c>cluster.tag</c>, or the tag alone when the cluster is blank.</summary>
        public static string ToFullTagName(this string cluster, string tag)
        {
            return string.IsNullOrWhiteSpace(cluster) ? tag : cluster + "." + tag;
        }

        public static string ToFullTagName(this ITagBase tag)
        {
            return ToFullTagName(tag.Cluster, tag.Tag);
        }

        /// <summary>Returns true when the tag has the given cluster and name, ignoring case.</summary>
        public static bool Matches(this ITagBase tag, string cluster, string tagName)
        {
            return string.Equals(tag.Cluster, cluster, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(tag.Tag, tagName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
