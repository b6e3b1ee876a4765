/*
 * Turns a list of balance rubrics into one Declaration XML block written through a shared
 * CFileCDF_CAN, and checks the amounts along the way. CDFBuildXMLElement must run first, since it
 * loads the rubric list from the database through CAccessBilanPP. CDFCreateXMLElement then writes
 * the header fields, every non-zero or mandatory amount and any reference values, and keeps a
 * handful of amounts for cross-field equality checks. Problems are not thrown but recorded with
 * AddErrorMessage on the same file object. That object also carries the cancellation flag checked
 * between steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using eCDFObjects.SqlData;

namespace eCDFObjects.Data
{
    /// <summary>
    /// Summary description for CBilanPP .
    /// </summary>
    class CBilanPP   
    {
        #region Member fields

        /// <summary>
        /// Shared output target: it receives all XML writes, error messages and progress updates,
        /// and holds the cancellation flag polled by both build methods.
        /// </summary>
        private CFileCDF_CAN cdffile;
        /// <summary>
        /// Stays null until CDFBuildXMLElement has run; while null, CDFCreateXMLElement writes no
        /// rubric fields and runs no checks.
        /// </summary>
        private List<CRubriqueBP> rubriclist;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the same list instance, so the in-place sort done by CDFCreateXMLElement is
        /// visible to any caller holding it.
        /// </summary>
        internal List<CRubriqueBP> RubricList
        {
            get { return rubriclist; }
        }
 
        #endregion

        #region Construction
        /// <summary>
        /// Creates a new instance of CBilanPP.
        /// </summary>
        internal CBilanPP(CFileCDF_CAN _cdffile)
        {
            cdffile = _cdffile;
        }
        
        #endregion

        internal CFileCDF_CAN GetCDFFile()    
        {
            return cdffile;            
        }

        /// <summary>
        /// Records an error message instead of throwing, so the XML keeps being written. Only
        /// rubrics flagged DoitEtrePositif are checked. A mandatory one may be zero but not
        /// negative, and an optional one must be above zero. Example: mandatory 0.00 passes, while
        /// optional 0.00 or -3.00 is reported. The caller passes optional amounts only when they
        /// are non-zero, so from there the optional branch only rejects negatives.
        /// </summary>
        private void CheckLogicError(string _coderubrique, bool _doitetrepositif, bool _estobligatoire, decimal _montantvaleur)
        {
            string msgerr = "";
            string fmt = "Le champ {0} doit être numérique et positif";

            if (_estobligatoire == false)
            {
                if (_doitetrepositif)
                    if (_montantvaleur <= 0.00m)
                        msgerr = String.Format(fmt, _coderubrique);
            }
            else
                if (_doitetrepositif)
                    if (_montantvaleur < 0.00m)
                        msgerr = String.Format(fmt, _coderubrique);

            if (msgerr != "")
                cdffile.AddErrorMessage(msgerr);
        }
        /// <summary>
        /// Maps a numeric direction id to TypeSensCalcul: 1 gives tscD_C and 2 gives tscC_D. Any
        /// other value, including 0 or a negative, gives tscNone.
        /// </summary>
        internal TypeSensCalcul GetTypeSensCalc(int _idsenscalcul)
        {
            TypeSensCalcul typesenscalcul = TypeSensCalcul.tscNone;

            switch (_idsenscalcul)
            {
                case 1:
                    typesenscalcul = TypeSensCalcul.tscD_C;
                    break;
                case 2:
                    typesenscalcul = TypeSensCalcul.tscC_D;
                    break;
                default:
                    typesenscalcul = TypeSensCalcul.tscNone;
                    break;
            }
            return typesenscalcul;
        }

        /// <summary>
        /// Loads the rubric list and must precede CDFCreateXMLElement. The CAccessBilanPP query
        /// object is created before the cancellation flag is checked, and a cancelled run returns
        /// before the list is replaced. This instance is handed to GetRubricList so the query code
        /// can call back into it.
        /// </summary>
        internal void CDFBuildXMLElement(string _fileaccessmdb, DataBaseIGE _dbitype, InfosConnectIGE _datadb, InfosConnectIGE _commdb, string _typedecl, int _annee, int _idtypedocument, int _idconfigpcn, int _idoptiondocument
                                      , bool _isconsolidate)
        {
            CAccessBilanPP sqlbilanpp = new CAccessBilanPP(_fileaccessmdb, _dbitype, _datadb, _commdb, _annee, _idtypedocument, _idconfigpcn, _idoptiondocument, _isconsolidate);

            if (cdffile.IsCancelled)
                return;

            rubriclist = sqlbilanpp.GetRubricList(this, _typedecl);
        }

        /// <summary>
        /// Writes one Declaration element containing FormData. Header fields 01, 02 and 03 always
        /// come first, then the rubric amounts in sorted order, then the cross-field checks. The
        /// two closing calls at the end close FormData first and Declaration second.
        /// </summary>
        internal void CDFCreateXMLElement(string _typedecl, string _codelangue, int _annee, DateTime _datedebut, DateTime _datefinal, string _codedevise)
        {
            // Model number for the Declaration attribute. Years before 2011 skip the switch and
            // keep 0, listed years get fixed values, and unlisted years from 2011 on get 1.
            // Example: 2016 with CA_COMPPABR gives "2", 2016 with another type or 2015 gives "1",
            // and 2010 gives "0".
            int schemav = 0;
            
            if (_annee >= 2011)
                switch (_annee)
                {
                    case 2011:
                        schemav = 1;
                        break;
                    case 2012:
                        schemav = 2;
                        break;
                    case 2013:
                        schemav = 2;
                        break;
                    case 2014:
                        schemav = 1;
                        break;
                    case 2016:
                        if ((_typedecl == "CA_COMPP") || (_typedecl == "CA_COMPPABR"))
                            schemav = 2;
                        else
                            schemav = 1;
                        break;
                    case 2020:
                        schemav = 2;
                        break;
                    default:
                        schemav = 1;
                        break;

                }
            string scv = schemav.ToString();
            
            // Begin the Declaration element.
            cdffile.CDFXMLWriteStartElement("Declaration", "type", _typedecl, "model", scv, "language", _codelangue);

            // Declaration Annee
            cdffile.CDFXMLWriteElement("Year", _annee);
            // Declaration Period, mandatory
            cdffile.CDFXMLWriteElement("Period", 1);

            // Begin the FormData element.
            cdffile.CDFXMLWriteStartElement("FormData");

            // Begin the Field element.
            // Field Date de debut
            cdffile.CDFXMLWriteElementID("01", _datedebut);
            // Field Date de fin
            cdffile.CDFXMLWriteElementID("02", _datefinal);
            // Field Code Devise
            cdffile.CDFXMLWriteElementID("03", _codedevise);

            // Without a loaded list, the FormData holds only the three header fields and no
            // cross-field check runs.
            if (rubriclist != null)
            {
                // Orders rubrics by CodeExerciceN_0 through CRubriqueBP.CompareTo, which fixes the
                // order in which fields are written.
                rubriclist.Sort();
                string scodrub = "";
                // Amounts kept for the checks after the loop. A code that never appears keeps
                // 0.00, so two absent codes compare equal and raise no message.
                decimal m201 = 0.00m;
                decimal m202 = 0.00m;
                decimal m405 = 0.00m;
                decimal m406 = 0.00m;
                decimal m637 = 0.00m;
                decimal m638 = 0.00m;
                decimal m641 = 0.00m;
                decimal m642 = 0.00m;
                decimal m667 = 0.00m;
                decimal m668 = 0.00m;
                decimal m669 = 0.00m;
                decimal m670 = 0.00m;
                decimal m737 = 0.00m;
                decimal m738 = 0.00m;

                foreach (CRubriqueBP crbp in rubriclist)
                {
                    // Becomes true once at least one amount of this rubric is written; it gates
                    // the reference field below.
                    bool isAdded = false;
                    // on ne traite pas les montants nuls, sauf s'ils sont obligatoires
                    if ((crbp.MontantValeurN_0 != 0.00m) || (crbp.EstObligatoire == true))
                    {
                        if (!isAdded)
                            isAdded = true;
                        
                        // A mandatory rubric is written even with amount 0.00. The range check
                        // runs after the write, so an out-of-range value still appears in the XML
                        // and the problem is only recorded as a message.
                        cdffile.CDFXMLWriteElementID(crbp.CodeExerciceN_0, crbp.MontantValeurN_0);
                        CheckLogicError(crbp.CodeExerciceN_0, crbp.DoitEtrePositif, crbp.EstObligatoire, crbp.MontantValeurN_0);
                    }
                    // The same rule is applied separately to the second code, so a rubric can
                    // write one, both or neither of its two fields.
                    if ((crbp.MontantValeurN_1 != 0.00m) || (crbp.EstObligatoire == true))
                    {
                        if (!isAdded)
                            isAdded = true;

                        cdffile.CDFXMLWriteElementID(crbp.CodeExerciceN_1, crbp.MontantValeurN_1);
                        CheckLogicError(crbp.CodeExerciceN_1, crbp.DoitEtrePositif, crbp.EstObligatoire, crbp.MontantValeurN_1);
                    }

                    // The reference field is added only for years after 2011, only when this
                    // rubric wrote an amount, and only when both CodeReference and ValeurReference
                    // are non-empty. ValeurReference starts empty in CRubriqueBP, so it is skipped
                    // unless something has set it.
                    if (_annee > 2011)
                        if (isAdded)
                            if ((crbp.CodeReference != "") && (crbp.ValeurReference != ""))
                                cdffile.CDFXMLWriteElementID(crbp.CodeReference, crbp.ValeurReference);

                    // we go on to the BC's verification

                    scodrub = "201";
                    // Each block below keeps the amount for one watched code, matching either of
                    // the rubric's two codes. A later rubric with the same code overwrites the
                    // earlier value, and within one rubric a match on CodeExerciceN_1 wins over
                    // one on CodeExerciceN_0. Capture happens whether or not the amount was
                    // written above.
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m201 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m201 = crbp.MontantValeurN_1;
                    }
                    scodrub = "202";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m202 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m202 = crbp.MontantValeurN_1;
                    }
                    scodrub = "405";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m405 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m405 = crbp.MontantValeurN_1;
                    }
                    scodrub = "406";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m406 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m406 = crbp.MontantValeurN_1;
                    }
                    scodrub = "637";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m637 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m637 = crbp.MontantValeurN_1;
                    }
                    scodrub = "638";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m638 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m638 = crbp.MontantValeurN_1;
                    }
                    scodrub = "641";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m641 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m641 = crbp.MontantValeurN_1;
                    }
                    scodrub = "642";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m642 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m642 = crbp.MontantValeurN_1;
                    }
                    scodrub = "667";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m667 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m667 = crbp.MontantValeurN_1;
                    }
                    scodrub = "668";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m668 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m668 = crbp.MontantValeurN_1;
                    }
                    scodrub = "669";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m669 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m669 = crbp.MontantValeurN_1;
                    }
                    scodrub = "670";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m670 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m670 = crbp.MontantValeurN_1;
                    }
                    scodrub = "737";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m737 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m737 = crbp.MontantValeurN_1;
                    }
                    scodrub = "738";
                    if ((crbp.CodeExerciceN_0 == scodrub) || (crbp.CodeExerciceN_1 == scodrub))
                    {
                        if (crbp.CodeExerciceN_0 == scodrub)
                            m738 = crbp.MontantValeurN_0;
                        if (crbp.CodeExerciceN_1 == scodrub)
                            m738 = crbp.MontantValeurN_1;
                    }

                    // Cancellation is polled once per rubric. If it is set, the method returns at
                    // once, and the remaining rubrics and the cross-field checks are skipped.
                    cdffile.CancelWorkAction();
                    if (cdffile.IsCancelled)
                        return;
                    // Progress advances by one for each rubric processed.
                    cdffile.UpdateJauge(1);
                }   // foreach rubrique

                string printformat = "Le champ {0} doit être identique au champ {1}";
                string printformat2 = "Le champ {0} doit être identique aux champs {1}";

                // Amounts are compared as strings formatted to two decimals, so they only need to
                // agree after that formatting. Example: 100.001 and 100.00 both become 100,00 and
                // pass.
                string s201 = String.Format("{0:0.00}", m201);
                s201 = s201.Replace(".", ",");
                string s405 = String.Format("{0:0.00}", m405);
                s405 = s405.Replace(".", ",");
                // Four pairs are checked the same way: 201 with 405, 202 with 406, 641 with 737,
                // and 642 with 738. Each mismatch adds its own message naming both codes.
                if (s201 != s405)
                {
                    cdffile.AddErrorMessage(String.Format(printformat, 201, 405));
                }

                string s202 = String.Format("{0:0.00}", m202);
                s202 = s202.Replace(".", ",");
                string s406 = String.Format("{0:0.00}", m406);
                s406 = s406.Replace(".", ",");
                if (s202 != s406)
                {
                    cdffile.AddErrorMessage(String.Format(printformat, 202, 406));
                }

                string s641 = String.Format("{0:0.00}", m641);
                s641 = s641.Replace(".", ",");
                string s737 = String.Format("{0:0.00}", m737);
                s737 = s737.Replace(".", ",");
                if (s641 != s737)
                {
                    cdffile.AddErrorMessage(String.Format(printformat, 641, 737));
                }

                string s642 = String.Format("{0:0.00}", m642);
                s642 = s642.Replace(".", ",");
                string s738 = String.Format("{0:0.00}", m738);
                s738 = s738.Replace(".", ",");
                if (s642 != s738)
                {
                    cdffile.AddErrorMessage(String.Format(printformat, 642, 738));
                }

                // From 2020 on, two totals are also checked, comparing decimals exactly with no
                // formatting or rounding. Example: 667 = 10.50 and 637 = 4.25 require 669 = 14.75,
                // so 14.74 adds the 669 message.
                if (_annee >= 2020)
                {
                    decimal m669N = 0.00m;
                    decimal m670N = 0.00m;
                    m669N = m667 + m637;
                    m670N = m668 + m638;

                    if (m669 != m669N)
                    {
                        cdffile.AddErrorMessage(String.Format(printformat2, "669", "(667 + 637)"));
                    }
                    if (m670 != m670N)
                    {
                        cdffile.AddErrorMessage(String.Format(printformat2, "670", "(668 + 638)"));
                    }
                }
            }

            // End Form Data element
            cdffile.CDFXMLWriteEndElement();

            // End the Declaration element.
            cdffile.CDFXMLWriteEndElement();
        }
    }
}
