/*
 * Ways a node projection can place or combine a node.
 */
namespace ZalriTra.KzdLib.KzTools
{
    /// <summary>NodeProjection がノードをどう写すか。</summary>
    public enum ProjectionMode
    {
        Skip,
        CreateNew,
        CreateNewBefore,
        CreateNewAfter,
        Merge,
        Batch,
    }
}
