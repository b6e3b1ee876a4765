namespace eCDFObjects
{
    /// <summary>
    /// Document type of the balance sheet and of the profit and loss: complete, abridged or
    /// soparfi.
    /// </summary>
    public enum ETypeDocumentCDF_CAN
    {
        ecanDocumentComplet,
        ecanDocumentAbrege,
        ecanDocumentSoParFi
    }
}
