namespace eCDFObjects.Data
{
    /// <summary>
    /// Direction of a line's balance: debit minus credit, credit minus debit, or none.
    /// </summary>
    enum TypeSensCalcul
    {
        tscNone,
        tscD_C,
        tscC_D
    }
}
