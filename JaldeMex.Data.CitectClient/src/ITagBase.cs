namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Represents the tag components of a tag.
    /// </summary>
    public interface ITagBase
    {
        /// <summary>Gets the cluster component of the tag.</summary>
        string Cluster { get; }

        /// <summary>Gets the tag component of the tag.</summary>
        string Tag { get; }
    }
}
