using JaldeMex.Data.Orm;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// A tag of a cluster, as read from the Tag or Trend table.
    /// </summary>
    public class BasicTag : ITagBase
    {
        public BasicTag()
        {
        }

        public BasicTag(string cluster, string tag, string comment)
        {
            Cluster = cluster;
            Tag = tag;
            Comment = comment;
        }

        [Alias("CLUSTER")]
        public string Cluster { get; set; }

        [Alias("TAG")]
        public string Tag { get; set; }

        [Alias("COMMENT")]
        public string Comment { get; set; }
    }
}
