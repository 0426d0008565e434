namespace Selmetra.TORRAFEN.BuildingBlocks.PNG.Chunks
{
    /// <MetaDataID>{1a5caf86-0e34-419a-bb0e-f60350cd043b}</MetaDataID>
    public enum ChunkLoadBehaviour
    {
        /// <MetaDataID>{4edfec31-2254-4d77-9cc3-f97199fd26ea}</MetaDataID>
        LOAD_CHUNK_NEVER = 0, // never load any chunk into memory (but see Note below)
        /// <MetaDataID>{0b809b37-b11d-4eea-9f8b-a19db3d44291}</MetaDataID>
        LOAD_CHUNK_KNOWN = 1, // store all known chunks (the ones defined in this library - but see Note below)
        /// <MetaDataID>{2ed6e0ce-f11c-4eec-8809-582389429cc3}</MetaDataID>
        LOAD_CHUNK_IF_SAFE = 2, // known and "safe": ancillary, non-structural (this is the default)
        /// <MetaDataID>{60bf0449-8912-4cd3-8d30-a68f5ce634e8}</MetaDataID>
        LOAD_CHUNK_ALWAYS = 3 // store all of the chunks (that fit in acceptable chunks) in memory
    }
}
