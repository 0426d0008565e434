namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    /// <summary>
    /// Signature of the window function.
    /// </summary>
    /// <MetaDataID>{493d0257-72aa-4e54-81b8-39e8d5536190}</MetaDataID>
    public delegate float WindowFunction(int index, int width);
}
