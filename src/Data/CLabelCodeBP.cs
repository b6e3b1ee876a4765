/*
 * Immutable pair of the two strings CodeBIL_PCN and CodeRUB_PCN. Both are set by the constructor
 * and exposed without setters.
 */
namespace eCDFObjects.Data
{
    /// <summary>
    /// Summary description for CLabelCodeBP.
    /// </summary>
    class CLabelCodeBP 
    {
        #region Member fields
        private string codebil_pcn;
        private string coderub_pcn;

        #endregion 

        #region Properties

        internal string CodeBIL_PCN
        {
            get {return codebil_pcn;}
        }
        internal string CodeRUB_PCN
        {
            get {return coderub_pcn;}
        }

        #endregion

        #region Construction

        internal CLabelCodeBP(string _codebil_pcn, string _coderub_pcn)
        {
            codebil_pcn = _codebil_pcn;
            coderub_pcn = _coderub_pcn;
        }

        #endregion
    }
}
