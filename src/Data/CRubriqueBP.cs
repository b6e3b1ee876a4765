/*
 * Holds one balance rubric: its code, label, parent, mandatory and positive flags, two field codes
 * with their amounts, a calculation direction, and an optional reference code and value. Most
 * values are fixed at construction. Only the two amounts and the reference value can change later,
 * through setters. Instances sort by their first field code, and CBilanPP relies on that ordering
 * to lay out the XML fields.
 */
using System;

namespace eCDFObjects.Data
{
    /// <summary>
    /// Summary description for CRubriqueBP.
    /// </summary>
    class CRubriqueBP : IComparable 
    {
        #region Member fields

        private string code;
        private string libelle;
        private string codeparent;
        private bool estobligatoire;
        private bool doitetrepositif;
        private string codereference;
        private string valeurreference;
        private string codeexercicen_0;
        private string codeexercicen_1;
        private decimal montantvaleurn_0;
        private decimal montantvaleurn_1;
        private TypeSensCalcul typesenscalc;

        #endregion

        #region Properties

        internal string Code
        {
            get { return code;}
        }
        internal string Libelle
        {
            get { return libelle;}
        }
        internal string CodeParent
        {
            get { return codeparent;}
        }
        internal bool EstObligatoire
        {
            get { return estobligatoire; }
        }
        internal bool DoitEtrePositif
        {
            get { return doitetrepositif; }
        }
        internal string CodeReference
        {
            get { return codereference; }
        }
        internal string ValeurReference
        {
            get { return valeurreference; }
            set { valeurreference = value; }
        }
        internal string CodeExerciceN_0
        {
            get { return codeexercicen_0;}
        }
        internal string CodeExerciceN_1
        {
            get { return codeexercicen_1; }
        }
        internal decimal MontantValeurN_0
        {
            get { return montantvaleurn_0; }
            set { montantvaleurn_0 = value;}
        }
        internal decimal MontantValeurN_1
        {
            get { return montantvaleurn_1; }
            set { montantvaleurn_1 = value; } 
        }
        internal TypeSensCalcul TypeSensCalc
        {
            get { return typesenscalc;}
        }

        #endregion

        #region Construction
        /// <summary>
        /// Creates a new instance of CRubriqueBP.
        /// </summary>
        internal CRubriqueBP(string _code, string _libelle, string _codeparent, string _codereference
                          , string _codeexercicen_0, string _codeexercicen_1
                          , decimal _montantvaleurn_0, decimal _montantvaleurn_1,TypeSensCalcul _typesenscalc
                          , bool _estobligatoire, bool _doitetrepositif)
      {
            this.code = _code;
            this.libelle = _libelle;
            // The reference value always starts as an empty string rather than coming from a
            // parameter. The XML writer skips a reference whose value is empty, so the reference
            // is not output until the setter fills it.
            valeurreference = "";
            this.codeparent = _codeparent;
            this.typesenscalc = _typesenscalc;
            this.codereference = _codereference;
            this.estobligatoire = _estobligatoire;
            this.doitetrepositif = _doitetrepositif;
            this.codeexercicen_0 = _codeexercicen_0;
            this.codeexercicen_1 = _codeexercicen_1;
            this.montantvaleurn_0 = _montantvaleurn_0;
            this.montantvaleurn_1 = _montantvaleurn_1;
        }

        #endregion

        #region IComparable Membres

        /// <summary>
        /// Compares only CodeExerciceN_0, using culture-sensitive string comparison, so "10" sorts
        /// before "9". Rubrics sharing that code count as equal, and List.Sort, which is unstable,
        /// may leave them in any relative order. An argument of any other type, including null,
        /// throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is CRubriqueBP)
            {
                return this.codeexercicen_0.CompareTo(((CRubriqueBP)obj).codeexercicen_0);
            }
            throw new ArgumentException("Object is not a CRubriqueGL");
        }

        #endregion
    }
}
