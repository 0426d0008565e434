using Hjg.Pngcs.Chunks;

namespace Selmetra.TORRAFEN.BuildingBlocks.PNG.Chunks
{
    /// <summary>
    /// Indicates whether a chunk should be put in the list of known chunks or be filtered out (!matches)
    /// 
    /// </summary>
    /// <MetaDataID>{12ab3d0b-e115-4808-91f3-469614b6754a}</MetaDataID>
    public interface ChunkPredicate
    {
        /// <MetaDataID>{2991f471-92ab-40f5-a90d-e939749309a1}</MetaDataID>
        bool Matches(PngChunk chunk);
    }
}
