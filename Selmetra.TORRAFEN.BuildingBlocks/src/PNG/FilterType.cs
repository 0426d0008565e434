namespace Selmetra.TORRAFEN.BuildingBlocks.PNG
{
    /// <MetaDataID>{04db10ae-262d-4d26-bdaf-560c6ee66961}</MetaDataID>
    public enum FilterType
    {
        /// <MetaDataID>{029e7e38-18e7-404b-bec3-54d48f0ce2d7}</MetaDataID>
        FILTER_NONE = 0,
        /// <MetaDataID>{c7431311-0e42-46b0-8948-c423c6139a08}</MetaDataID>
        FILTER_SUB = 1,
        /// <MetaDataID>{4caa34df-66ea-421a-b75f-6f72ff6d4e75}</MetaDataID>
        FILTER_UP = 2,
        /// <MetaDataID>{6b016e6a-f7ee-4bc1-9011-23629fcec241}</MetaDataID>
        FILTER_AVERAGE = 3,
        /// <MetaDataID>{205870ab-6512-441f-8fc1-b7c42ae671ce}</MetaDataID>
        FILTER_PAETH = 4,
        /// <MetaDataID>{62afeb18-8365-4b71-8456-2e80174c8517}</MetaDataID>
        FILTER_DEFAULT = -1,
        /// <MetaDataID>{475215a8-c1e3-4c65-9403-a120defe54e9}</MetaDataID>
        FILTER_AGGRESSIVE = -2,
        /// <MetaDataID>{edfe3fd1-1028-42c2-8f6f-c94e27fa4b4b}</MetaDataID>
        FILTER_VERYAGGRESSIVE = -3,
        /// <MetaDataID>{fae44c18-96cb-4618-9526-413a52608559}</MetaDataID>
        FILTER_CYCLIC = -50,
        /// <MetaDataID>{2e56efff-d6b6-498a-8442-aec1532ddef6}</MetaDataID>
        FILTER_UNKNOWN = -100
    }
}
