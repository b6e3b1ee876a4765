/*
 * Carries amounts for one code and exercise number. Code and Exercice are set once and are
 * read-only. MontantValeurD and MontantValeurC have setters, so an instance's two amounts can be
 * updated in place after it is built instead of creating a new object.
 */
namespace eCDFObjects.Data
{
    /// <summary>
    /// Summary description for CValMontantBP.
    /// </summary>
    class CValMontantBP 
    {
        #region Member fields

        private string code;
        private int exercice;
        private decimal montantvaleurd;
        private decimal montantvaleurc;

        #endregion

        #region Properties

        internal string Code
        {
            get { return code; }
        }
        internal int Exercice
        {
            get { return exercice; }
        }
        internal decimal MontantValeurD
        {
            get { return montantvaleurd; }
            set { montantvaleurd = value; }
        }
        internal decimal MontantValeurC
        {
            get { return montantvaleurc; }
            set { montantvaleurc = value; }
        }

        #endregion

        #region Construction

        internal CValMontantBP(string _code, int _exercice, decimal _montantvaleurd, decimal _montantvaleurc)
        {
            code = _code;
            exercice = _exercice;
            montantvaleurd = _montantvaleurd;
            montantvaleurc = _montantvaleurc;
        }

        #endregion

    }
}
