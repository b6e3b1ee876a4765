/*
 * Builds the list of balance-sheet and result rubrics of a declaration, each with an amount for
 * year N and for year N-1. Rubric definitions come from an Access (.mdb) parameter file, account
 * balances from a data database, and per-configuration account mappings from a second database.
 * GetRubricList first computes the overall result, which is credit minus debit over class 6 and 7
 * accounts. It then reads the simple rubrics through one of three variants chosen by document
 * type, rolling each non-zero amount up its parent chain, and finally evaluates the sum rubrics.
 * Balances and mapping rows are each loaded once per instance, on the first rubric lookup, and
 * reused for every later lookup. The long loops check the cancel flag of GetCDFFile() after each
 * row and advance its gauge.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// eCDF - AccessRubriqueElement
/// Selection liste des rubriques comptes de la liasse
/// </summary>

namespace eCDFObjects.SqlData
{
    /// <summary>
    /// Thin entry point: the constructor builds the worker that holds all state and GetRubricList
    /// forwards to it. Balances and mappings are cached inside that worker with the values of the
    /// first call. A new instance is therefore needed whenever the year, document type,
    /// configuration or option changes.
    /// </summary>
    class CAccessBilanPP
    {
        /// <summary>
        /// The only worker of this instance; its cached balances and mapping rows live as long as
        /// this object does.
        /// </summary>
        CAccessRubriqueElement MyAccessRubriqueElement;

        /// <summary>
        /// _fileaccessmdb names the Access parameter file read for rubric definitions. Traced
        /// through the nested constructors, _datadb is the connection used for balances and _commdb
        /// the one used for the account-mapping detail. The arguments are passed on in a different
        /// order than they arrive, so keep both signatures in step when adding a parameter.
        /// </summary>
        internal CAccessBilanPP(string _fileaccessmdb, DataBaseIGE _dbitype, InfosConnectIGE _datadb, InfosConnectIGE _commdb,
            int _annee, int _idtypedocument, int _idconfigpcn, int _idoptiondocument, bool _isconsolidate)
        {
            MyAccessRubriqueElement = new CAccessRubriqueElement(_fileaccessmdb,
                _annee, _idtypedocument, _idconfigpcn, _idoptiondocument, _isconsolidate,
                _dbitype, _datadb, _commdb);
        }

        /// <summary>
        /// Selection liste des rubriques comptes de la liasse
        /// </summary>
        /// <param name="_bilanpp"></param>
        /// <param name="_typedecl"></param>
        internal List<Data.CRubriqueBP> GetRubricList(Data.CBilanPP _bilanpp, string _typedecl)
        {
            // The returned list can be null when no rubric row at all was read, because the list
            // is only created at the first row added; callers have to test for null, not only for
            // an empty list.
            return MyAccessRubriqueElement.GetRubricList(_bilanpp, _typedecl);
        }

        /// <summary>
        /// Reads rubric definitions from the parameter file through the connections its Access base
        /// class hands out via TheNewConnection, and asks its CAccessRubriqueValeur for the
        /// amounts. The four settings fixed at construction drive every query, the year-dependent
        /// result codes and the variant that runs.
        /// </summary>
        private class CAccessRubriqueElement : CAccessDataACCESS
        {
            /// <summary>
            /// Year N of the declaration; year N-1 is always requested as annee - 1. The same value
            /// selects the rubric validity window, DebutValidite &lt;= annee &lt;= FinValidite, and
            /// the year-dependent result and report codes.
            /// </summary>
            private int annee;
            /// <summary>
            /// Passed down to the mapping reader to select the user's account mapping in
            /// RUBRIQUE_BILAN_PCN_DETAIL.
            /// </summary>
            private int idconfigpcn;
            /// <summary>
            /// Filters RUBRIQUE_BILAN, RUBRIQUE_SUM and TABLEAU_PASSAGE. It also picks the variant:
            /// 1 or 4 for COM, 2 or 5 for ABR, 3 or 6 for SPF.
            /// </summary>
            private int idtypedocument;
            /// <summary>
            /// Used as the IDTypeDocument filter of the mapping detail. It also enables the
            /// standard-mapping comparison when it is 1 or 2, and the report-line netting of the
            /// ABR variant when it is 2.
            /// </summary>
            private int idoptiondocument;

            /// <summary>
            /// One balance reader is shared by every call of this instance. It caches the balances
            /// and mapping rows after the first GetSoldeRubrique call, so all rubrics of a run are
            /// computed from the same snapshot.
            /// </summary>
            private CAccessRubriqueValeur MyAccessRubriqueValeur;

            /// <summary>
            /// _nombddaccess goes to the Access base class. _isconsolidate and both connection
            /// infos only concern the balance reader.
            /// </summary>
            internal CAccessRubriqueElement(string _nombddaccess,  
                int _annee, int _idtypedocument, int _idconfigpcn, int _idoptiondocument, bool _isconsolidate,
                DataBaseIGE _dbitype, InfosConnectIGE _icidatainfos, InfosConnectIGE _icicomminfos):
                base(_nombddaccess)
            {
                this.annee = _annee;
                this.idconfigpcn = _idconfigpcn;
                this.idtypedocument = _idtypedocument;
                this.idoptiondocument = _idoptiondocument;
                MyAccessRubriqueValeur = new CAccessRubriqueValeur(_dbitype, _icidatainfos, _icicomminfos, _isconsolidate);
            }

            /// <summary>
            /// Adds a child's N and N-1 amounts to its parent rubric and, by recursion, to every
            /// ancestor up to a rubric with an empty CodeParent. The parent is looked up by Code
            /// among the rubrics already in the list, and the first match is used. If the parent is
            /// not in the list yet, nothing is added and the recursion stops. Example: child 120
            /// has parent 100, whose parent is 10. Adding 500 for N raises 100 by 500, and then 10
            /// by 500 as well.
            /// </summary>
            private void UpdateValeurParent(ref List<Data.CRubriqueBP> _rubriclist, string _codeparent,
                decimal _valeurexercicen_0, decimal _valeurexercicen_1)
            {
                // A null list means no rubric has been added yet, so there is no parent to update
                // and the call does nothing.
                if (_rubriclist != null)
                {
                    Data.CRubriqueBP objparent = _rubriclist.Find(delegate(Data.CRubriqueBP rbp) { return rbp.Code == _codeparent; });
                    if (objparent != null)
                    {
                        objparent.MontantValeurN_0 += _valeurexercicen_0;
                        objparent.MontantValeurN_1 += _valeurexercicen_1;
                        // Moves up one level per call. The chain ends at a rubric whose CodeParent
                        // is empty, or at a parent code that is not yet in the list.
                        if (objparent.CodeParent != "")
                        {
                            UpdateValeurParent(ref _rubriclist, objparent.CodeParent, _valeurexercicen_0, _valeurexercicen_1);
                        }
                    }
                }
            }

            // ------------------------------------------------------------------------------------------------------

            private void GetMappingTable(Data.CBilanPP _bilanpp, 
                ref List<Data.CLabelCodeBP> _standardmaptablelist,
                ref List<Data.CFieldAccount> _fieldaccountlist)
            {
                // The two tables are only loaded for years from 2000 and for document types 1, 2,
                // 4 and 5, which are the types of the COM and ABR variants. Otherwise both ref
                // lists stay null, and GetSoldeRubrique later gets a null standard list and a null
                // field-account list.
                if (this.annee >= 2000)
                {
                    if (this.idtypedocument == 1 || this.idtypedocument == 2 ||
                        this.idtypedocument == 4 || this.idtypedocument == 5)
                    {
                        // The finally block closes this connection on every exit: normal end, a
                        // cancel return inside either loop, or a failure.
                        System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                        try
                        {                          
                            MyConnection.Open();

                            // TABLEAU_PASSAGE maps each bilan code of the document type to its
                            // standard PCN codes. Later each rubric collects every CodePCN whose
                            // CodeBilan equals its own Code, so the ORDER BY only affects the
                            // order inside those lists.
                            System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                                String.Format("SELECT CodeBilan, CodePCN FROM TABLEAU_PASSAGE WHERE (IDTypeDocument = {0}) ORDER BY CodeBilan, CodePCN ", idtypedocument), MyConnection);
                            System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();
                            while (MyReader.Read())
                            {
                                // Null columns become empty strings, and the pair is still added
                                // with the empty part.
                                string strCodeBIL_PCN = "";
                                if (!(MyReader.IsDBNull(0)))
                                {
                                    strCodeBIL_PCN = MyReader.GetString(0);
                                }
                                string strCodeRUB_PCN = "";
                                if (!(MyReader.IsDBNull(1)))
                                {
                                    strCodeRUB_PCN = MyReader.GetString(1);
                                }
                                // The list is created at the first row only, so an empty table
                                // leaves the caller's list null rather than empty; both callers
                                // test for null before using it.
                                if (_standardmaptablelist == null)
                                {
                                    _standardmaptablelist = new List<eCDFObjects.Data.CLabelCodeBP>();
                                }
                                _standardmaptablelist.Add(
                                    new eCDFObjects.Data.CLabelCodeBP(strCodeBIL_PCN, strCodeRUB_PCN));
                                // On cancel the method returns at once with partly filled lists;
                                // the finally block still closes the connection.
                                _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                                if (_bilanpp.GetCDFFile().IsCancelled) { return; }
                            }
                            MyReader.Close();

                            // PLAN_COMPTABLE, except account 142, gives each account code its
                            // debit and credit codes, CodeTraiterSoldeNetD and
                            // CodeTraiterSoldeNetC. GetSoldeRubrique uses them to build the
                            // account mapping of rubrics whose user mapping differs from the
                            // standard one. The mapping reader also drops 142 from the user
                            // mapping from 2020 on, so both sides leave it out.
                            MyCommand = new System.Data.OleDb.OleDbCommand(
                            "SELECT Code, CodeTraiterSoldeNetD, CodeTraiterSoldeNetC FROM PLAN_COMPTABLE WHERE (Code <> '142') ORDER BY Code ", MyConnection);
                            MyReader = MyCommand.ExecuteReader();
                            while (MyReader.Read())
                            {
                                string strCode = "";
                                if (!(MyReader.IsDBNull(0)))
                                {
                                    strCode = MyReader.GetString(0);
                                }
                                string strCodeTrSoldeNetD = "";
                                if (!(MyReader.IsDBNull(1)))
                                {
                                    strCodeTrSoldeNetD = MyReader.GetString(1);
                                }
                                string strCodeTrSoldeNetC = "";
                                if (!(MyReader.IsDBNull(2)))
                                {
                                    strCodeTrSoldeNetC = MyReader.GetString(2);
                                }
                                if (_fieldaccountlist == null)
                                {
                                    _fieldaccountlist = new List<eCDFObjects.Data.CFieldAccount>();
                                }
                                _fieldaccountlist.Add(
                                    new eCDFObjects.Data.CFieldAccount(strCode, strCodeTrSoldeNetD, strCodeTrSoldeNetC));
                                _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                                if (_bilanpp.GetCDFFile().IsCancelled) { return; }
                            }
                            MyReader.Close();
                        }
                        catch
                        {
                            // Any failure writes a message to the console and rethrows the same
                            // exception, so the caller still receives it; the finally block closes
                            // the connection.
                            Console.Write("Impossible de récupérer le tableau de passage.");
                            throw;
                        }
                        finally
                        {
                            MyConnection.Close();
                        }
                    }
                }
            }

            /// <summary>
            /// GetSimpleParams pour COMPTABLE
            /// </summary>
            /// <param name="_bilanpp"></param>
            /// <param name="_typedecl"></param>
            /// <param name="_rubriclist"></param>
            private void GetSimpleParamsCOM(Data.CBilanPP _bilanpp, string _typedecl, 
                ref List<Data.CRubriqueBP> _rubriclist, decimal _resultexern0, decimal _resultexern1)
            {
                // Pour comptable, codes des rubriques pour CR
                string _compteResultatGlobalProduit = "";
                string _compteResultatSynthetiqueProduit = "";
                string _compteResultatSynthetiqueCharge = "";

                // The result rubric codes depend on the year. For 2011 to 2013 the profit side is
                // PP11200 and the loss side PP21000, and for 2014 and 2015 they are PP11300 and
                // PP21100. From 2016 both sides are PP18000, which turns off the profit/loss split
                // below and keeps the signed result in one rubric. P106000 is the global result
                // code for every year from 2011. Before 2011 all three codes stay empty and no
                // result rubric is designated.
                if (this.annee >= 2011)
                {
                    switch (this.annee)
                    {
                        case 2011:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11200";
                            _compteResultatSynthetiqueCharge = "PP21000";
                            break;
                        case 2012:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11200";
                            _compteResultatSynthetiqueCharge = "PP21000";
                            break;
                        case 2013:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11200";
                            _compteResultatSynthetiqueCharge = "PP21000";
                            break;
                        case 2014:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11300";
                            _compteResultatSynthetiqueCharge = "PP21100";
                            break;
                        case 2015:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11300";
                            _compteResultatSynthetiqueCharge = "PP21100";
                            break;
                        default:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP18000";
                            _compteResultatSynthetiqueCharge = "PP18000";
                            break;
                    }
                }

                // The standard mapping and the field-account list are read once per call, before
                // the rubric loop, and reused for every rubric. Both stay null when
                // GetMappingTable skips this year or document type.
                List<Data.CLabelCodeBP> standardmaptablelist = null;
                List<Data.CFieldAccount> fieldaccountlist = null;
                GetMappingTable(_bilanpp, ref standardmaptablelist, ref fieldaccountlist);

                // A separate connection is opened after GetMappingTable has closed its own; it is
                // closed at the end of the loop, or before returning on cancel.
                System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                MyConnection.Open();

                    // Reads every rubric of this document type that is valid in year N, in Code
                    // order. The order matters: a parent only receives roll-ups from rubrics read
                    // after it, and the final list keeps this order.
                    System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                        String.Format("SELECT Code, CodeParent, Libelle1, CodeReference, CodeTraiterExerciceN, CodeTraiterExerciceN_1, ValeurPositive, IDSensCalcul FROM RUBRIQUE_BILAN WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ",
                            this.idtypedocument, this.annee), MyConnection);
                System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();

                while (MyReader.Read())
                {
                    // Every null column falls back to a neutral value: empty strings here, false
                    // for ValeurPositive and tscNone for the direction.
                    string strCode = "";
                    if (!(MyReader.IsDBNull(0)))
                    {
                        strCode = MyReader.GetString(0);
                    }
                    string strCodeParent = "";
                    if (!(MyReader.IsDBNull(1)))
                    {
                        strCodeParent = MyReader.GetString(1);
                    }
                    string strLibelle1 = "";
                    if (!(MyReader.IsDBNull(2)))
                    {
                        strLibelle1 = MyReader.GetString(2);
                    }
                    string strCodeReference = "";
                    if (!(MyReader.IsDBNull(3)))
                    {
                        strCodeReference = MyReader.GetString(3);
                    }
                    string strCodeTrExerciceN_0 = "";
                    if (!(MyReader.IsDBNull(4)))
                    {
                        strCodeTrExerciceN_0 = MyReader.GetString(4);
                    }
                    string strCodeTrExerciceN_1 = "";
                    if (!(MyReader.IsDBNull(5)))
                    {
                        strCodeTrExerciceN_1 = MyReader.GetString(5);
                    }
                    bool boolValeurPositive = false;
                    if (!(MyReader.IsDBNull(6)))
                    {
                        boolValeurPositive = MyReader.GetBoolean(6);
                    }
                    // A rubric without IDSensCalcul keeps tscNone, for which CalcSoldeRubrique
                    // returns 0 whatever balances are mapped.
                    eCDFObjects.Data.TypeSensCalcul typesenscalc =
                        eCDFObjects.Data.TypeSensCalcul.tscNone;
                    if (!(MyReader.IsDBNull(7)))
                    {
                        // The stored ID is translated into a direction by the CBilanPP. Only
                        // tscD_C and tscC_D yield a non-zero balance in CalcSoldeRubrique.
                        Int16 nIDSensCalcul = (Int16)MyReader.GetInt16(7);
                        typesenscalc =
                            _bilanpp.GetTypeSensCalc(nIDSensCalcul);
                    }
                    
                    // From 2020 the rubric collects every standard PCN code that TABLEAU_PASSAGE
                    // maps to its Code, for GetSoldeRubrique to compare with the user's mapping.
                    // Before 2020, or without any standard row for this code, the list stays null.
                    List<string> paramstandardlist = null;
                    if (annee >= 2020)
                    {
                        if (standardmaptablelist != null)
                        {
                            foreach (var value in standardmaptablelist)
                            {
                                if (value.CodeBIL_PCN == strCode)
                                {
                                    if (paramstandardlist == null)
                                    {
                                        paramstandardlist = new List<string>();
                                    }
                                    paramstandardlist.Add(value.CodeRUB_PCN);
                                }
                            }
                        }
                    }

                    // Both amounts start at zero, but GetSoldeRubrique resets and overwrites them
                    // anyway; year N-1 is always passed as annee - 1.
                    bool isresultat = false;
                    decimal valeurexercicen_0 = 0.00M;
                    decimal valeurexercicen_1 = 0.00M;
                    InfosFieldMapping infosfieldmapping = new InfosFieldMapping();
                    // Looks up the user's PCN codes for this rubric and sums their cached balances
                    // for N and N-1 in the rubric's direction. When the 2020 standard comparison
                    // finds a difference, it also fills infosfieldmapping, with
                    // strCodeTrExerciceN_0 recorded as the field id.
                    MyAccessRubriqueValeur.GetSoldeRubrique(this.idconfigpcn, this.idoptiondocument, 
                        strCode, strCodeTrExerciceN_0, annee, ref valeurexercicen_0, annee - 1, ref valeurexercicen_1,
                        typesenscalc, paramstandardlist, ref infosfieldmapping, fieldaccountlist);
                    // Called for every rubric, including those for which GetSoldeRubrique left
                    // FieldId empty and AccountMapList null because the mapping matched the
                    // standard.
                    _bilanpp.GetCDFFile().AddMappingInfos(
                        _typedecl, infosfieldmapping);

                    // For result rubrics, the two synthetic codes discard their own account
                    // balance and take the overall result alone. The global code P106000 keeps its
                    // balance and adds the result on top of it.
                    if (strCode == _compteResultatSynthetiqueProduit || strCode == _compteResultatSynthetiqueCharge || strCode == _compteResultatGlobalProduit)
                    {
                        // cond9 is set just above and never changed, so the result is always added
                        // for these three codes.
                        bool cond9 = true;
                        if (strCode == _compteResultatSynthetiqueProduit || strCode == _compteResultatSynthetiqueCharge)
                        {
                            valeurexercicen_0 = 0.00M;
                            valeurexercicen_1 = 0.00M;
                        }
                        if (cond9)
                        {
                            valeurexercicen_0 += _resultexern0;
                            valeurexercicen_1 += _resultexern1;
                            // The profit side keeps only a positive result. With a result of -1500
                            // for N it shows 0; with 2400 it shows 2400. The inequality test skips
                            // both splits from 2016, where profit and loss share PP18000, so that
                            // code keeps the signed result and isresultat stays false.
                            if (strCode == _compteResultatSynthetiqueProduit &&
                                (_compteResultatSynthetiqueProduit != _compteResultatSynthetiqueCharge))
                            {
                                isresultat = true;
                                if (valeurexercicen_0 < 0.00M)
                                {
                                    valeurexercicen_0 = 0.00M;
                                }
                                if (valeurexercicen_1 < 0.00M)
                                {
                                    valeurexercicen_1 = 0.00M;
                                }
                            }
                            // The loss side shows a loss as a positive amount and a profit as
                            // zero: -1500 becomes 1500 and 2400 becomes 0. N and N-1 are clamped
                            // separately, so one year can show a loss while the other shows zero.
                            if (strCode == _compteResultatSynthetiqueCharge &&
                                (_compteResultatSynthetiqueProduit != _compteResultatSynthetiqueCharge))
                            {
                                isresultat = true;
                                if (valeurexercicen_0 > 0.00M)
                                {
                                    valeurexercicen_0 = 0.00M;
                                }
                                else
                                {
                                    valeurexercicen_0 = Math.Abs(valeurexercicen_0);
                                }
                                if (valeurexercicen_1 > 0.00M)
                                {
                                    valeurexercicen_1 = 0.00M;
                                }
                                else
                                {
                                    valeurexercicen_1 = Math.Abs(valeurexercicen_1);
                                }
                            }
                        }
                    }

                    // Any rubric with a non-zero amount in either year and a non-empty parent
                    // rolls up into its ancestors. Both branches below pass the same amounts, so
                    // neither ValeurPositive nor the result codes change what is added.
                    if (valeurexercicen_0 != 0.00M || valeurexercicen_1 != 0.00M)
                    {
                        if (strCodeParent != "")
                        {
                            if (strCode == _compteResultatSynthetiqueProduit
                                || strCode == _compteResultatSynthetiqueCharge
                                || strCode == _compteResultatGlobalProduit
                                || !boolValeurPositive)
                            {
                                UpdateValeurParent(ref _rubriclist, strCodeParent, valeurexercicen_0, valeurexercicen_1);
                            }
                            else if (valeurexercicen_0 != 0.00M || valeurexercicen_1 != 0.00M)
                            {
                                UpdateValeurParent(ref _rubriclist, strCodeParent, valeurexercicen_0, valeurexercicen_1);
                            }
                        }
                    }

                    // The list is created at the first rubric. It is shared by ref with
                    // GetComplexParams and the caller, so every step appends to the same object.
                    if (_rubriclist == null)
                    {
                        _rubriclist = new List<Data.CRubriqueBP>();
                    }
                    // The rubric is added after its own roll-up, so it never adds into itself.
                    // Children read later add into this object through UpdateValeurParent.
                    // isresultat marks the clamped profit or loss rubric.
                    _rubriclist.Add(new eCDFObjects.Data.CRubriqueBP(strCode, strLibelle1, strCodeParent, strCodeReference,
                        strCodeTrExerciceN_0, strCodeTrExerciceN_1, valeurexercicen_0, valeurexercicen_1, typesenscalc,
                        isresultat, boolValeurPositive));
                    // A cancel stops after the current line has been added.
                    _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                    if (_bilanpp.GetCDFFile().IsCancelled) { MyReader.Close(); MyConnection.Close(); return; }
                    // The gauge advances once per rubric row, and only when the run was not
                    // cancelled.
                    _bilanpp.GetCDFFile().UpdateJauge(4); // Jauge
                }

                MyReader.Close();
                MyConnection.Close();
            }

            /// <summary>
            /// GetSimpleParams pour ABREGE
            /// </summary>
            /// <param name="_bilanpp"></param>
            /// <param name="_typedecl"></param>
            /// <param name="_rubriclist"></param>
            private void GetSimpleParamsABR(Data.CBilanPP _bilanpp, string _typedecl, 
                ref List<Data.CRubriqueBP> _rubriclist, decimal _resultexern0, decimal _resultexern1)
            {
                // Pour abrégé, codes des rubriques pour CR
                string _compteResultatGlobalProduit = "";
                string _compteResultatSynthetiqueProduit = "";
                string _compteResultatSynthetiqueCharge = "";
                // Pour abrégé, codes des rubriques pour ANN
                string _codereportlignebila = "";
                string _codereportlignebilp = "";

                // Uses the same year table as the COM variant, plus the two report-line codes,
                // PP10100 and PP20100, for 2011 to 2015. From 2016 the report codes are empty, and
                // before 2011 every code is empty.
                if (this.annee >= 2011)
                {
                    switch (this.annee)
                    {
                        case 2011:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11200";
                            _compteResultatSynthetiqueCharge = "PP21000";
                            _codereportlignebila = "PP10100";
                            _codereportlignebilp = "PP20100";
                            break;
                        case 2012:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11200";
                            _compteResultatSynthetiqueCharge = "PP21000";
                            _codereportlignebila = "PP10100";
                            _codereportlignebilp = "PP20100";
                            break;
                        case 2013:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11200";
                            _compteResultatSynthetiqueCharge = "PP21000";
                            _codereportlignebila = "PP10100";
                            _codereportlignebilp = "PP20100";
                            break;
                        case 2014:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11300";
                            _compteResultatSynthetiqueCharge = "PP21100";
                            _codereportlignebila = "PP10100";
                            _codereportlignebilp = "PP20100";
                            break;
                        case 2015:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP11300";
                            _compteResultatSynthetiqueCharge = "PP21100";
                            _codereportlignebila = "PP10100";
                            _codereportlignebilp = "PP20100";
                            break;
                        default:
                            _compteResultatGlobalProduit = "P106000";
                            _compteResultatSynthetiqueProduit = "PP18000";
                            _compteResultatSynthetiqueCharge = "PP18000";
                            _codereportlignebila = "";
                            _codereportlignebilp = "";
                            break;
                    }
                }

                // Same mapping load as the COM variant: both lists are read once per call and stay
                // null when GetMappingTable skips the year or document type.
                List<Data.CLabelCodeBP> standardmaptablelist = null;
                List<Data.CFieldAccount> fieldaccountlist = null;
                GetMappingTable(_bilanpp, ref standardmaptablelist, ref fieldaccountlist);

                System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                MyConnection.Open();

                    // Same rubric query as the COM variant; rubrics arrive in Code order, which is
                    // what lets a parent that is already in the list receive roll-ups.
                    System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                        String.Format("SELECT Code, CodeParent, Libelle1, CodeReference, CodeTraiterExerciceN, CodeTraiterExerciceN_1, ValeurPositive, IDSensCalcul FROM RUBRIQUE_BILAN WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ",
                            this.idtypedocument, this.annee), MyConnection);
                    System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();

                while (MyReader.Read())
                {
                    string strCode = "";
                    if (!(MyReader.IsDBNull(0)))
                    {
                        strCode = MyReader.GetString(0);
                    }
                    string strCodeParent = "";
                    if (!(MyReader.IsDBNull(1)))
                    {
                        strCodeParent = MyReader.GetString(1);
                    }
                    string strLibelle1 = "";
                    if (!(MyReader.IsDBNull(2)))
                    {
                        strLibelle1 = MyReader.GetString(2);
                    }
                    string strCodeReference = "";
                    if (!(MyReader.IsDBNull(3)))
                    {
                        strCodeReference = MyReader.GetString(3);
                    }
                    string strCodeTrExerciceN_0 = "";
                    if (!(MyReader.IsDBNull(4)))
                    {
                        strCodeTrExerciceN_0 = MyReader.GetString(4);
                    }
                    string strCodeTrExerciceN_1 = "";
                    if (!(MyReader.IsDBNull(5)))
                    {
                        strCodeTrExerciceN_1 = MyReader.GetString(5);
                    }
                    bool boolValeurPositive = false;
                    if (!(MyReader.IsDBNull(6)))
                    {
                        boolValeurPositive = MyReader.GetBoolean(6);
                    }
                    eCDFObjects.Data.TypeSensCalcul typesenscalc =
                        eCDFObjects.Data.TypeSensCalcul.tscNone;
                    if (!(MyReader.IsDBNull(7)))
                    {
                        Int16 nIDSensCalcul = (Int16)MyReader.GetInt16(7);
                        typesenscalc =
                            _bilanpp.GetTypeSensCalc(nIDSensCalcul);
                    }

                    // The standard list is built only from 2020, exactly as in the COM variant.
                    List<string> paramstandardlist = null;
                    if (annee >= 2020)
                    {
                        if (standardmaptablelist != null)
                        {
                            foreach (var value in standardmaptablelist)
                            {
                                if (value.CodeBIL_PCN == strCode)
                                {
                                    if (paramstandardlist == null)
                                    {
                                        paramstandardlist = new List<string>();
                                    }
                                    paramstandardlist.Add(value.CodeRUB_PCN);
                                }
                            }
                        }
                    }

                    bool isresultat = false;
                    decimal valeurexercicen_0 = 0.00M;
                    decimal valeurexercicen_1 = 0.00M;
                    InfosFieldMapping infosfieldmapping = new InfosFieldMapping();
                    // Same call as in the COM variant. The returned amounts are then changed by
                    // the result handling and, for option 2, by the report-line netting below.
                    MyAccessRubriqueValeur.GetSoldeRubrique(
                        this.idconfigpcn, this.idoptiondocument, strCode, strCodeTrExerciceN_0, annee,
                        ref valeurexercicen_0, annee - 1, ref valeurexercicen_1, typesenscalc,
                        paramstandardlist, ref infosfieldmapping, fieldaccountlist);
                    // Mapping info is registered with the amounts read before any netting; the
                    // extra lookups made for the netting never register theirs.
                    _bilanpp.GetCDFFile().AddMappingInfos(_typedecl, infosfieldmapping);

                    // Result handling is identical to the COM variant and uses the codes chosen
                    // for the year above.
                    if (strCode == _compteResultatSynthetiqueProduit || strCode == _compteResultatSynthetiqueCharge || strCode == _compteResultatGlobalProduit)
                    {
                        bool cond9 = true;
                        if (strCode == _compteResultatSynthetiqueProduit || strCode == _compteResultatSynthetiqueCharge)
                        {
                            valeurexercicen_0 = 0.00M;
                            valeurexercicen_1 = 0.00M;
                        }
                        if (cond9)
                        {
                            valeurexercicen_0 += _resultexern0;
                            valeurexercicen_1 += _resultexern1;
                            if (strCode == _compteResultatSynthetiqueProduit &&
                                (_compteResultatSynthetiqueProduit != _compteResultatSynthetiqueCharge))
                            {
                                isresultat = true;
                                if (valeurexercicen_0 < 0.00M)
                                {
                                    valeurexercicen_0 = 0.00M;
                                }
                                if (valeurexercicen_1 < 0.00M)
                                {
                                    valeurexercicen_1 = 0.00M;
                                }
                            }
                            if (strCode == _compteResultatSynthetiqueCharge &&
                                (_compteResultatSynthetiqueProduit != _compteResultatSynthetiqueCharge))
                            {
                                isresultat = true;
                                if (valeurexercicen_0 > 0.00M)
                                {
                                    valeurexercicen_0 = 0.00M;
                                }
                                else
                                {
                                    valeurexercicen_0 = Math.Abs(valeurexercicen_0);
                                }
                                if (valeurexercicen_1 > 0.00M)
                                {
                                    valeurexercicen_1 = 0.00M;
                                }
                                else
                                {
                                    valeurexercicen_1 = Math.Abs(valeurexercicen_1);
                                }
                            }
                        }
                    }

                    // With document option 2 the two report lines are netted against each other.
                    // Each report row compares its own amount with the other line's balance, and
                    // only the larger side keeps the absolute difference. The smaller side, and
                    // both sides on a tie, show zero.
                    if (this.idoptiondocument == 2)
                    {
                        if (strCode == _codereportlignebila ||
                            strCode == _codereportlignebilp)
                        {
                            // The ..._id20100 variables carry the amounts of the
                            // _codereportlignebila line and the ..._id20120 variables those of the
                            // _codereportlignebilp line. The actuel variables hold year N and the
                            // derniere variables year N-1.
                            decimal valeurexerN0_actuel_id20100 = 0.00M;
                            decimal valeurexerN0_derniere_id20100 = 0.00M;
                            decimal valeurexerN0_actuel_id20120 = 0.00M;
                            decimal valeurexerN0_derniere_id20120 = 0.00M;

                            string strCodeRequete = _codereportlignebila;
                            bool bool_id20100 = false;
                            bool bool_id20120 = false;
                            // The current row's own amounts, already through the result handling,
                            // fill its side; the other side is fetched below.
                            if (strCode == strCodeRequete)
                            {
                                bool_id20100 = true;
                                valeurexerN0_actuel_id20100 = valeurexercicen_0;
                                valeurexerN0_derniere_id20100 = valeurexercicen_1;
                            }
                            else
                            {
                                bool_id20120 = true;
                                valeurexerN0_actuel_id20120 = valeurexercicen_0;
                                valeurexerN0_derniere_id20120 = valeurexercicen_1;
                            }
                            // The row's amounts are cleared so that a row that does not win keeps
                            // zero.
                            valeurexercicen_0 = 0.00M;
                            valeurexercicen_1 = 0.00M;

                            // When the current row is the bilp line, the bila line's balance is
                            // computed fresh with the fixed direction tscD_C, debit minus credit.
                            // No field id, standard list or field-account list is passed, so no
                            // account mapping is built. GetSoldeRubrique overwrites both
                            // ..._id20100 variables.
                            if (bool_id20120)
                            {
                                infosfieldmapping = new InfosFieldMapping();
                                MyAccessRubriqueValeur.GetSoldeRubrique(
                                    this.idconfigpcn, this.idoptiondocument, strCodeRequete, "", annee,
                                    ref valeurexerN0_actuel_id20100, annee - 1, ref valeurexerN0_derniere_id20100,
                                    eCDFObjects.Data.TypeSensCalcul.tscD_C, null, ref infosfieldmapping, null);
                            }

                            string strCodeRequeteBilP = _codereportlignebilp;
                            // Mirror case: when the current row is the bila line, the bilp line's
                            // balance is fetched with tscC_D, credit minus debit, into both
                            // ..._id20120 variables.
                            if (bool_id20100)
                            {
                                infosfieldmapping = new InfosFieldMapping();
                                MyAccessRubriqueValeur.GetSoldeRubrique(
                                    this.idconfigpcn, this.idoptiondocument, strCodeRequeteBilP, "", annee,
                                    ref valeurexerN0_actuel_id20120, annee - 1, ref valeurexerN0_derniere_id20120,
                                    eCDFObjects.Data.TypeSensCalcul.tscC_D, null, ref infosfieldmapping, null);
                            }

                            string strResultatActuel = "";
                            // Year N: the larger side wins, and the current row takes the absolute
                            // difference only if it is the winner. Example: bila side 5000 and
                            // bilp side 3000 give the bila row 2000; if the bilp row later sees
                            // the same two balances, it gets 0. Equal sides leave
                            // strResultatActuel empty, so the report row stays at zero.
                            if (valeurexerN0_actuel_id20120 > valeurexerN0_actuel_id20100)
                            {
                                strResultatActuel = strCodeRequeteBilP;
                            }
                            else if (valeurexerN0_actuel_id20100 > valeurexerN0_actuel_id20120)
                            {
                                strResultatActuel = strCodeRequete;

                            }
                            if (strResultatActuel == strCode)
                            {
                                valeurexercicen_0 = Math.Abs(valeurexerN0_actuel_id20120 - valeurexerN0_actuel_id20100);
                            }

                            // Year N-1 is decided independently with the same rule, so the winning
                            // side can differ between the two years.
                            string strResultatDernier = "";
                            if (valeurexerN0_derniere_id20120 > valeurexerN0_derniere_id20100)
                            {
                                strResultatDernier = strCodeRequeteBilP;
                            }
                            else if (valeurexerN0_derniere_id20100 > valeurexerN0_derniere_id20120)
                            {
                                strResultatDernier = strCodeRequete;
                            }
                            if (strResultatDernier == strCode)
                            {
                                valeurexercicen_1 = Math.Abs(valeurexerN0_derniere_id20120 - valeurexerN0_derniere_id20100);
                            }
                        }
                    }

                    // Roll-up works exactly as in the COM variant, but uses the netted amounts of
                    // the report rows.
                    if (valeurexercicen_0 != 0.00M || valeurexercicen_1 != 0.00M)
                    {
                        if (strCodeParent != "")
                        {
                            if (
                                strCode == _compteResultatSynthetiqueProduit
                                || strCode == _compteResultatSynthetiqueCharge
                                || strCode == _compteResultatGlobalProduit
                                || !boolValeurPositive
                            )
                            {
                                UpdateValeurParent(ref _rubriclist, strCodeParent, valeurexercicen_0, valeurexercicen_1);
                            }
                            else if (valeurexercicen_0 != 0.00M || valeurexercicen_1 != 0.00M)
                            {
                                UpdateValeurParent(ref _rubriclist, strCodeParent, valeurexercicen_0, valeurexercicen_1);
                            }
                        }
                    }

                    // Appended after roll-up, in Code order, into the same list shared with the
                    // other steps.
                    if (_rubriclist == null)
                    {
                        _rubriclist = new List<Data.CRubriqueBP>();
                    }
                    _rubriclist.Add(new eCDFObjects.Data.CRubriqueBP(strCode, strLibelle1, strCodeParent, strCodeReference,
                        strCodeTrExerciceN_0, strCodeTrExerciceN_1, valeurexercicen_0, valeurexercicen_1, typesenscalc,
                        isresultat, boolValeurPositive));
                    // Cancel is checked after the row has been added; on cancel the reader and
                    // connection are closed before returning.
                    _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                    if (_bilanpp.GetCDFFile().IsCancelled) { MyReader.Close(); MyConnection.Close(); return; }
                    // The gauge advances once per rubric row.
                    _bilanpp.GetCDFFile().UpdateJauge(4); // Jauge
                }

                MyReader.Close();
                MyConnection.Close();
            }

            /// <summary>
            /// GetSimpleParams pour IMMOBILISATIONS -> SPF
            /// </summary>
            /// <param name="_bilanpp"></param>
            /// <param name="_typedecl"></param>
            /// <param name="_rubriclist"></param>
            private void GetSimpleParamsSPF(Data.CBilanPP _bilanpp, string _typedecl, 
                ref List<Data.CRubriqueBP> _rubriclist, decimal _resultexern0, decimal _resultexern1)
            {
                // SPF variant: no standard mapping or field-account list is loaded, and no mapping
                // info is registered. Rubrics are read with the same query as the other variants,
                // and four fixed codes, the same for every year, receive the overall result.
                System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                MyConnection.Open();

                    System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                        String.Format("SELECT Code, CodeParent, Libelle1, CodeReference, CodeTraiterExerciceN, CodeTraiterExerciceN_1, ValeurPositive, IDSensCalcul FROM RUBRIQUE_BILAN WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ",
                            this.idtypedocument, this.annee), MyConnection);
                    System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();

                while (MyReader.Read())
                {
                    string strCode = "";
                    if (!(MyReader.IsDBNull(0)))
                    {
                        strCode = MyReader.GetString(0);
                    }
                    string strCodeParent = "";
                    if (!(MyReader.IsDBNull(1)))
                    {
                        strCodeParent = MyReader.GetString(1);
                    }
                    string strLibelle1 = "";
                    if (!(MyReader.IsDBNull(2)))
                    {
                        strLibelle1 = MyReader.GetString(2);
                    }
                    string strCodeReference = "";
                    if (!(MyReader.IsDBNull(3)))
                    {
                        strCodeReference = MyReader.GetString(3);
                    }
                    string strCodeTrExerciceN_0 = "";
                    if (!(MyReader.IsDBNull(4)))
                    {
                        strCodeTrExerciceN_0 = MyReader.GetString(4);
                    }
                    string strCodeTrExerciceN_1 = "";
                    if (!(MyReader.IsDBNull(5)))
                    {
                        strCodeTrExerciceN_1 = MyReader.GetString(5);
                    }
                    bool boolValeurPositive = false;
                    if (!(MyReader.IsDBNull(6)))
                    {
                        boolValeurPositive = MyReader.GetBoolean(6);
                    }
                    eCDFObjects.Data.TypeSensCalcul typesenscalc =
                        eCDFObjects.Data.TypeSensCalcul.tscNone;
                    if (!(MyReader.IsDBNull(7)))
                    {
                        Int16 nIDSensCalcul = (Int16)MyReader.GetInt16(7);
                        typesenscalc =
                            _bilanpp.GetTypeSensCalc(nIDSensCalcul);
                    }

                    bool isresultat = false;
                    decimal valeurexercicen_0 = 0.00M;
                    decimal valeurexercicen_1 = 0.00M;
                    InfosFieldMapping infosfieldmapping = new InfosFieldMapping();
                    // Passes null for the standard list and for the field-account list, so
                    // GetSoldeRubrique never builds account mappings here. The infosfieldmapping
                    // it fills is not used afterwards.
                    MyAccessRubriqueValeur.GetSoldeRubrique(
                        this.idconfigpcn, this.idoptiondocument, strCode, strCodeTrExerciceN_0, annee,
                        ref valeurexercicen_0, annee - 1, ref valeurexercicen_1, typesenscalc,
                       null, ref infosfieldmapping, null);

                    // A600000, P600000, PP10400 and PP20400 drop their account balance and take
                    // the overall result for N and N-1.
                    if (strCode == "A600000" || strCode == "P600000" || strCode == "PP10400" || strCode == "PP20400")
                    {
                        valeurexercicen_0 = 0.00M;
                        valeurexercicen_1 = 0.00M;
                        valeurexercicen_0 += _resultexern0;
                        valeurexercicen_1 += _resultexern1;
                        // P600000 and PP10400 keep only a positive result; a negative result
                        // becomes 0.
                        if (strCode == "P600000" || strCode == "PP10400")
                        {
                            isresultat = true;
                            if (valeurexercicen_0 < 0.00M)
                            {
                                valeurexercicen_0 = 0.00M;
                            }
                            if (valeurexercicen_1 < 0.00M)
                            {
                                valeurexercicen_1 = 0.00M;
                            }
                        }
                        // A600000 and PP20400 show a negative result as its absolute value and a
                        // positive one as 0. A result of -800 gives 800; a result of 1200 gives 0.
                        if (strCode == "A600000" || strCode == "PP20400")
                        {
                            isresultat = true;
                            if (valeurexercicen_0 > 0.00M)
                            {
                                valeurexercicen_0 = 0.00M;
                            }
                            else
                            {
                                valeurexercicen_0 = Math.Abs(valeurexercicen_0);
                            }
                            if (valeurexercicen_1 > 0.00M)
                            {
                                valeurexercicen_1 = 0.00M;
                            }
                            else
                            {
                                valeurexercicen_1 = Math.Abs(valeurexercicen_1);
                            }
                        }
                    }

                    // Non-zero rubrics with a parent roll up into their ancestors. As in the other
                    // variants, both branches add the same amounts.
                    if (valeurexercicen_0 != 0.00M || valeurexercicen_1 != 0.00M)
                    {
                        if (strCodeParent != "")
                        {
                            if (
                                strCode == "A600000" || strCode == "P600000" || strCode == "PP10400" || strCode == "PP20400"
                                || !boolValeurPositive
                            )
                            {
                                UpdateValeurParent(ref _rubriclist, strCodeParent, valeurexercicen_0, valeurexercicen_1);
                            }
                            else if (valeurexercicen_0 != 0.00M || valeurexercicen_1 != 0.00M)
                            {
                                UpdateValeurParent(ref _rubriclist, strCodeParent, valeurexercicen_0, valeurexercicen_1);
                            }
                        }
                    }

                    // Appended after roll-up, in Code order.
                    if (_rubriclist == null)
                    {
                        _rubriclist = new List<Data.CRubriqueBP>();
                    }
                    _rubriclist.Add(new eCDFObjects.Data.CRubriqueBP(strCode, strLibelle1, strCodeParent, strCodeReference,
                        strCodeTrExerciceN_0, strCodeTrExerciceN_1, valeurexercicen_0, valeurexercicen_1, typesenscalc,
                        isresultat, boolValeurPositive));
                    // On cancel the reader and connection are closed and the method returns; the
                    // rows added so far stay in the list.
                    _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                    if (_bilanpp.GetCDFFile().IsCancelled) { MyReader.Close(); MyConnection.Close(); return; }
                    _bilanpp.GetCDFFile().UpdateJauge(4); // Jauge
                }

                MyReader.Close();
                MyConnection.Close();
            }

            /// <summary>
            /// GetSimpleParams
            /// </summary>
            /// <param name="_bilanpp"></param>
            /// <param name="_typedecl"></param>
            /// <param name="_rubriclist"></param>
            private void GetSimpleParams(Data.CBilanPP _bilanpp, string _typedecl, ref List<Data.CRubriqueBP> _rubriclist)
            {
                // The overall result for N and N-1 is computed once here, before any variant runs,
                // and passed in. GetSoldeResultat adds into its ref arguments, so both must start
                // at zero.
                decimal _resultatn0 = 0.00M;  
                decimal _resultatn1 = 0.00M;
                // Calcul des évolutions du compte de résultat global
                MyAccessRubriqueValeur.GetSoldeResultat(annee, ref _resultatn0, annee - 1, ref _resultatn1);

                // The document type picks the variant: 1 and 4 run COM, 2 and 5 run ABR, and 3 and
                // 6 run SPF. GetMappingTable's type test, 1, 2, 4 and 5, covers exactly the COM
                // and ABR cases.
                switch (idtypedocument)
                {
                    case 1:
                    case 4:
                        GetSimpleParamsCOM(_bilanpp, _typedecl, ref _rubriclist, _resultatn0, _resultatn1);
                        break;
                    case 2:
                    case 5:
                        GetSimpleParamsABR(_bilanpp, _typedecl, ref _rubriclist, _resultatn0, _resultatn1);
                        break;
                    case 3:
                    case 6:
                        GetSimpleParamsSPF(_bilanpp, _typedecl, ref _rubriclist, _resultatn0, _resultatn1);
                        break;
                    // Any other document type reads no simple rubric and leaves the list as it was
                    // passed in.
                    default:
                        Console.WriteLine("Non défini");
                        break;
                }
            }

            /// <summary>
            /// Evaluates the sum rubrics of RUBRIQUE_SUM once the simple rubrics are in the list.
            /// Each sum row names up to two target codes, one formula for year N and one for year
            /// N-1. Each formula lists rubric codes in RUBRIQUE_SUM_ITEM, and each code may carry a
            /// minus. Results are written back into the list, so a sum row read later in Code order
            /// can refer to an earlier sum.
            /// </summary>
            private void GetComplexParams(Data.CBilanPP _bilanpp, string _typedecl, ref List<Data.CRubriqueBP> _rubriclist)
            {
                System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                MyConnection.Open();

                    // Sum rows of this document type that are valid in year N, in Code order; the
                    // ID is the key into RUBRIQUE_SUM_ITEM.
                    System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                        String.Format("SELECT ID, Code, CodeTraiterValeur1, CodeTraiterValeur2, IDSensCalcul, DoitEtreAfficher, ValeurPositive FROM RUBRIQUE_SUM WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ",
                            idtypedocument, annee), MyConnection);
                    System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();

                while (MyReader.Read())
                {
                    Int16 nIDRubriqueSum = 0;
                    if (!(MyReader.IsDBNull(0)))
                    {
                        nIDRubriqueSum = (Int16)MyReader.GetInt16(0);
                    }
                    string strCode = "";
                    if (!(MyReader.IsDBNull(1)))
                    {
                        strCode = MyReader.GetString(1);
                    }
                    string strCodeTraiterValeur1 = "";
                    if (!(MyReader.IsDBNull(2)))
                    {
                        strCodeTraiterValeur1 = MyReader.GetString(2);
                    }
                    string strCodeTraiterValeur2 = "";
                    if (!(MyReader.IsDBNull(3)))
                    {
                        strCodeTraiterValeur2 = MyReader.GetString(3);
                    }
                    eCDFObjects.Data.TypeSensCalcul typesenscalc =
                        eCDFObjects.Data.TypeSensCalcul.tscNone;
                    if (!(MyReader.IsDBNull(4)))
                    {
                        Int16 nIDSensCalcul = (Int16)MyReader.GetInt16(4);
                        typesenscalc =
                            _bilanpp.GetTypeSensCalc(nIDSensCalcul);
                    }
                    // DoitEtreAfficher is read into boolImprimerAChaqueLigne. It is only used when
                    // a new rubric is created, in the argument position where simple rubrics pass
                    // isresultat.
                    bool boolImprimerAChaqueLigne = false;
                    if (!(MyReader.IsDBNull(5)))
                    {
                        boolImprimerAChaqueLigne = MyReader.GetBoolean(5);
                    }
                    bool boolValeurPositive = false;
                    if (!(MyReader.IsDBNull(6)))
                    {
                        boolValeurPositive = MyReader.GetBoolean(6);
                    }

                    // Rows without a positive ID, or with neither target code, are skipped and
                    // leave the list untouched.
                    if (nIDRubriqueSum > 0)
                    {
                        if (strCodeTraiterValeur1 != "" || strCodeTraiterValeur2 != "")
                        {
                            // Premier calcul de la somme
                            decimal montantexercicen_0 = 0.00M;
                            // The first formula gives the N amount for target CodeTraiterValeur1
                            // and sums only MontantValeurN_0 of the rubrics it refers to.
                            if (strCodeTraiterValeur1 != "")
                            {

                                // The ID is formatted into the SQL while the code is bound as a
                                // parameter. With OleDb's positional ? placeholders, only the
                                // order in which parameters are added counts, not their names.
                                System.Data.OleDb.OleDbCommand MyCommandItem = new System.Data.OleDb.OleDbCommand(
                                    String.Format("SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ",
                                     nIDRubriqueSum), MyConnection);
                                MyCommandItem.Parameters.AddWithValue("@CodeTraiterValeur", strCodeTraiterValeur1);
                                System.Data.OleDb.OleDbDataReader MyReaderItem = MyCommandItem.ExecuteReader();

                                // Several item rows for the same sum and code all add into one
                                // total; an item row with a null list is skipped.
                                while (MyReaderItem.Read())
                                {
                                    string _listrubricode = "";
                                    if (MyReaderItem.IsDBNull(0))
                                    {
                                        continue;
                                    }
                                    _listrubricode = MyReaderItem.GetString(0);

                                    // Splits the list at each comma: "A, -B, C" is processed as
                                    // +A, -B, +C. Each piece is trimmed. A minus anywhere in the
                                    // piece marks subtraction, and the trimmed text after the
                                    // first minus is the code, so " - B" becomes code B with "-".
                                    while (_listrubricode != "")
                                    {
                                        string _rubricode = "";
                                        if (_listrubricode.IndexOf(',') >= 0)
                                        {
                                            _rubricode = _listrubricode.Substring(0, _listrubricode.IndexOf(','));
                                            _listrubricode = _listrubricode.Substring(_listrubricode.IndexOf(',') + 1);
                                        }
                                        else
                                        {
                                            _rubricode = _listrubricode;
                                            _listrubricode = "";
                                        }
                                        _rubricode =_rubricode.Trim();

                                        string _operande = "+";
                                        if (_rubricode.IndexOf('-') >= 0)
                                        {
                                            _operande = "-";
                                            _rubricode = _rubricode.Substring(_rubricode.IndexOf('-') + 1);
                                            _rubricode = _rubricode.Trim();
                                        }

                                        // The first rubric whose CodeExerciceN_0 equals the piece
                                        // exactly, with case and spaces counting, contributes to
                                        // the sum; an unknown code adds nothing. Example: A = 100,
                                        // B = 30 and C = 5 give 100 - 30 + 5 = 75.
                                        var objrubic = _rubriclist.Find(delegate(Data.CRubriqueBP rbp) { return rbp.CodeExerciceN_0 == _rubricode; });
                                        if (objrubic != null)
                                        {
                                            if (_operande == "-")
                                            {
                                                montantexercicen_0 -= objrubic.MontantValeurN_0;
                                            }
                                            else
                                            {
                                                montantexercicen_0 += objrubic.MontantValeurN_0;
                                            }
                                        }

                                        // Cancel is checked for each formula piece; on cancel the
                                        // item reader, the sum reader and the connection are all
                                        // closed before returning.
                                        _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                                        if (_bilanpp.GetCDFFile().IsCancelled) { MyReaderItem.Close(); MyReader.Close(); MyConnection.Close(); return; }
                                    }
                                }
                                MyReaderItem.Close();
                            }
                            
                            // Deuxième calcul de la somme
                            decimal montantexercicen_1 = 0.00M;
                            // The second formula gives the N-1 amount in the same way, but it
                            // matches CodeExerciceN_1 and sums MontantValeurN_1.
                            if (strCodeTraiterValeur2 != "")
                            {

                                System.Data.OleDb.OleDbCommand MyCommandItem = new System.Data.OleDb.OleDbCommand(
                                    String.Format("SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ",
                                     nIDRubriqueSum), MyConnection);
                                MyCommandItem.Parameters.AddWithValue("@CodeTraiterValeur", strCodeTraiterValeur2);
                                System.Data.OleDb.OleDbDataReader MyReaderItem = MyCommandItem.ExecuteReader();

                                while (MyReaderItem.Read())
                                {
                                    string _listrubricode = "";
                                    if (MyReaderItem.IsDBNull(0))
                                    {
                                        continue;
                                    }
                                    _listrubricode = MyReaderItem.GetString(0);

                                    while (_listrubricode != "")
                                    {
                                        string _rubricode = "";
                                        if (_listrubricode.IndexOf(',') >= 0)
                                        {
                                            _rubricode = _listrubricode.Substring(0, _listrubricode.IndexOf(','));
                                            _listrubricode = _listrubricode.Substring(_listrubricode.IndexOf(',') + 1);
                                        }
                                        else
                                        {
                                            _rubricode = _listrubricode;
                                            _listrubricode = "";
                                        }
                                        _rubricode =_rubricode.Trim();

                                        string _operande = "+";
                                        if (_rubricode.IndexOf('-') >= 0)
                                        {
                                            _operande = "-";
                                            _rubricode = _rubricode.Substring(_rubricode.IndexOf('-') + 1);
                                            _rubricode = _rubricode.Trim();
                                        }

                                        // The N-1 formula looks rubrics up by their N-1 code, so a
                                        // rubric can be reached under different codes in the two
                                        // years.
                                        var objrubic = _rubriclist.Find(delegate(Data.CRubriqueBP rbp) { return rbp.CodeExerciceN_1 == _rubricode; });
                                        if (objrubic != null)
                                        {
                                            if (_operande == "-")
                                            {
                                                montantexercicen_1 -= objrubic.MontantValeurN_1;
                                            }
                                            else
                                            {
                                                montantexercicen_1 += objrubic.MontantValeurN_1;
                                            }
                                        }

                                        _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                                        if (_bilanpp.GetCDFFile().IsCancelled) { MyReaderItem.Close(); MyReader.Close(); MyConnection.Close(); return; }
                                    }
                                }
                                MyReaderItem.Close();
                            }

                            if (_rubriclist == null)
                            {
                                _rubriclist = new List<Data.CRubriqueBP>();
                            }

                            // The target is the first rubric whose CodeExerciceN_0 equals
                            // CodeTraiterValeur1, compared trimmed and case-insensitive, unlike
                            // the exact match used inside the formulas. If one is found, both of
                            // its amounts are replaced by the sums; its own balance is lost and
                            // nothing rolls up to its parents.
                            int nIndex = _rubriclist.FindIndex(
                                delegate(eCDFObjects.Data.CRubriqueBP rl)
                                {
                                    return rl.CodeExerciceN_0.Trim().ToLower() == strCodeTraiterValeur1.Trim().ToLower();
                                });
                            if (nIndex >= 0)
                            {
                                _rubriclist[nIndex].MontantValeurN_0 = montantexercicen_0;
                                _rubriclist[nIndex].MontantValeurN_1 = montantexercicen_1;
                            }
                            else
                            {
                                // Otherwise a new rubric is appended with no label, parent or
                                // reference, carrying both target codes so that later sum rows can
                                // refer to it.
                                _rubriclist.Add(new eCDFObjects.Data.CRubriqueBP(strCode, "", "", "",
                                    strCodeTraiterValeur1, strCodeTraiterValeur2, montantexercicen_0, montantexercicen_1, typesenscalc,
                                    boolImprimerAChaqueLigne, boolValeurPositive));
                            }

                            // Cancel is checked once per evaluated sum row, and the gauge advances
                            // only for those rows.
                            _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                            if (_bilanpp.GetCDFFile().IsCancelled) { MyReader.Close(); MyConnection.Close(); return; }
                            _bilanpp.GetCDFFile().UpdateJauge(4); // Jauge
                        }
                    }
                }

                MyReader.Close();

                // Cancel is checked once more, after all sum rows have been read.
                _bilanpp.GetCDFFile().CancelWorkAction(); // Annulation de l'action en cours
                if (_bilanpp.GetCDFFile().IsCancelled) { MyConnection.Close(); return; }

                MyConnection.Close();
            }

            /// <summary>
            /// Order matters: the simple rubrics must be in the list before GetComplexParams runs,
            /// because its formulas only see rubrics already present. No cancel return is checked
            /// here, so after a cancel GetComplexParams still starts and returns at its first
            /// cancel check if IsCancelled is still set.
            /// </summary>
            internal List<Data.CRubriqueBP> GetRubricList(Data.CBilanPP _bilanpp, string _typedecl)
            {
                // Starts as null; the called methods create the list at the first row, so the
                // result stays null when nothing is read.
                List<Data.CRubriqueBP> _rubriclist = null;

                // Simple paramètres
                GetSimpleParams(_bilanpp, _typedecl, ref _rubriclist);

                // Complexe paramètres
                GetComplexParams(_bilanpp, _typedecl, ref _rubriclist);

                return _rubriclist;
            }
        }

        /// <summary>
        /// Computes rubric amounts from the data database, through the connections of its
        /// CAccessDataDBXSQL base. On first use it caches every balance of years N and N-1 in
        /// valmontlist. For each rubric it gets the user's PCN codes from CAccessListeRubrique and
        /// sums their balances in the rubric's direction. The overall result comes from a separate
        /// query on each call.
        /// </summary>
        private class CAccessRubriqueValeur : CAccessDataDBXSQL
        {
            /// <summary>
            /// Set after the first full load. Every later load attempt returns at once, even when
            /// called with other years.
            /// </summary>
            bool retrieved;
            /// <summary>
            /// When true, balances from SLDCPT_CSD are added to those of SOLDE in every query.
            /// </summary>
            bool isconsolidate;
            /// <summary>
            /// One entry per PCN code and year, built by the first load; it stays null when no
            /// balance row exists.
            /// </summary>
            List<Data.CValMontantBP> valmontlist;
            /// <summary>
            /// Reads the mapping detail over the second connection (_icicomminfos), separately from
            /// the balances.
            /// </summary>
            CAccessListeRubrique MyAccessListeRubriques;

            /// <summary>
            /// _icidatainfos feeds the base class used for balance queries; _icicomminfos only goes
            /// to the mapping reader.
            /// </summary>
            internal CAccessRubriqueValeur(DataBaseIGE _dbitype, InfosConnectIGE _icidatainfos, InfosConnectIGE _icicomminfos, bool _isconsolidate) : base(_dbitype, _icidatainfos)
            {
                retrieved = false;
                this.isconsolidate = _isconsolidate;
                MyAccessListeRubriques = new CAccessListeRubrique(_dbitype, _icicomminfos);
            }

             /// <summary>
            /// GetAllTheSolde
            /// </summary>
            /// <param name="_anneen0"></param>
            /// <param name="_anneen1"></param>
            private void GetAllTheSolde(int _anneen0, int _anneen1)
            {
                // Only the first call loads anything; the years of that call are kept for the
                // lifetime of the instance.
                if (retrieved)
                {
                    return;
                }

                // Only N = 2020 takes the path that re-codes N-1 accounts through the
                // correspondence tables. Every other year, 2021 and later included, reads both
                // years directly.
                if (_anneen0 == 2020)
                {
                    GetAllTheSolde2020(_anneen0, _anneen1);
                }
                else
                {
                    GetAllTheSoldeSTRD(_anneen0, _anneen1);
                }

                retrieved = true;
            }

            /// <summary>
            /// GetAllTheSoldeSTRD
            /// </summary>
            /// <param name="_anneen0"></param>
            /// <param name="_anneen1"></param>
            private void GetAllTheSoldeSTRD(int _anneen0, int _anneen1)
            {
                if (retrieved)
                {
                    return;
                }

                string strCommand = "";
                // The non-consolidated query reads SOLDE alone, joined on CodePC. The consolidated
                // query stacks SOLDE and SLDCPT_CSD with UNION ALL, joined on IdftPC, so the same
                // account's amounts from both tables add up before grouping. Both keep period
                // codes 0, 255 and 256, exclude PCN codes 95, 96 and 97, and group by year and
                // code.
                if (!isconsolidate)
                {
                    strCommand = "SELECT SO.Annee, PC.CodePCN, SUM(SO.MontantD) AS MontantValeurD, SUM(SO.MontantC) AS MontantValeurC " +
                        "FROM SOLDE SO " +
                        "INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) " +
                        "WHERE (SO.Annee IN (" + _anneen0 + ", " + _anneen1 + ")) AND " +
                        "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                        "GROUP BY SO.Annee, PC.CodePCN ";
                }
                else
                {
                    strCommand = @"SELECT AA.Annee, AA.CodePCN, SUM(AA.MontantD) AS MontantValeurD, SUM(AA.MontantC) AS MontantValeurC " +
                      "FROM ( " +
                        "SELECT SO.Annee, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                        "FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "WHERE (SO.Annee IN (" + _anneen0 + ", " + _anneen1 + ")) AND " +
                        "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                        "UNION ALL " +
                        "SELECT SO.Annee, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                        "FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "WHERE (SO.Annee IN (" + _anneen0 + ", " + _anneen1 + ")) AND " +
                        "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                      ") AS AA " +
                      "GROUP BY AA.Annee, AA.CodePCN ";
                }

                if (strCommand != "")
                {
                    // A connection is opened for this one query and closed once every row has been
                    // read.
                    System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                    MyConnection.Open();

                        System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                            strCommand, MyConnection);
                        System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();

                        while (MyReader.Read())
                        {
                            try
                            {
                                int nExercice = 0;
                                string sCodeRUB = "";
                                decimal dValeurDebit = 0.00M;
                                decimal dValeurCredit = 0.00M;

                                if (!(MyReader.IsDBNull(0)))
                                {
                                    nExercice = MyReader.GetInt32(0);
                                }
                                if (!(MyReader.IsDBNull(1)))
                                {
                                    sCodeRUB = MyReader.GetString(1);
                                }
                                // Sums come back as double and are cast to decimal; a null sum
                                // counts as 0.
                                if (!(MyReader.IsDBNull(2)))
                                {
                                    dValeurDebit = (decimal)(MyReader.GetDouble(2));
                                }
                                if (!(MyReader.IsDBNull(3)))
                                {
                                    dValeurCredit = (decimal)(MyReader.GetDouble(3));
                                }

                                if (valmontlist == null)
                                {
                                    valmontlist = new List<Data.CValMontantBP>();
                                }
                                // The GROUP BY gives one entry per exact code and year, so the
                                // first match taken by CalcSoldeRubrique is the only one.
                                valmontlist.Add(new Data.CValMontantBP(sCodeRUB, nExercice, dValeurDebit, dValeurCredit));
                            }
                            catch (System.Exception ex)
                            {
                                throw (ex);
                            }
                        }

                        MyReader.Close();

                    MyConnection.Close();
                }
                retrieved = true;
            }

            /// <summary>
            /// Loads the balances when N is 2020. Year N is read as in the standard path. Each N-1
            /// account is first re-coded through the correspondence mapping and then merged with
            /// any entry that ends up with the same code and year. All three queries share one
            /// connection, one reader at a time, and the connection is closed at the end.
            /// </summary>
            private void GetAllTheSolde2020(int _anneen0, int _anneen1)
            {
                if (retrieved)
                {
                    return;
                }

                // Maps input account Idft to output PCN code. It stays null when no pair is read,
                // and then N-1 codes are kept as read.
                List<MapPcn2009Pcn2020> _pcn2009mapping_2020 = null;
                
                // CHARGEMENT DU MAPPING
                // ---------------------
                string strCommandMappingList = @"SELECT AA.IdftPC_Entree, PC.CodePCN AS CodePCN_Sortie FROM ( " +
                        "SELECT IdftPC_Entree, IdftPC_Sortie FROM WTBLCORRDLOC WHERE (IdTbleCorrEnt = 1) " +
                        "UNION " +
                        "SELECT IdftPC_Entree, IdftPC_Sortie FROM WTBLCORRDDEV WHERE (IdTbleCorrEnt = 1) " +
                    ") AA INNER JOIN PLAN_COMPTABLE PC ON (AA.IdftPC_Sortie = PC.Idft) " +
                    "ORDER BY AA.IdftPC_Entree ";
                // Correspondence rows with IdTbleCorrEnt = 1 from both tables are combined with
                // UNION, which drops duplicate pairs. The output Idft is turned into its PCN code
                // through PLAN_COMPTABLE.
                System.Data.OleDb.OleDbConnection MyConnectionMappingList = TheNewConnection();
                MyConnectionMappingList.Open();
                System.Data.OleDb.OleDbCommand MyCommandPcn2009CodeRubric_2020 = new System.Data.OleDb.OleDbCommand(
                    strCommandMappingList, MyConnectionMappingList);
                System.Data.OleDb.OleDbDataReader MyReaderP09CR20 = MyCommandPcn2009CodeRubric_2020.ExecuteReader();
                while (MyReaderP09CR20.Read())
                {
                    try
                    {
                        string sIdftPCX_Entree = "";
                        string sCodePCN_Sortie = "";

                        if (!(MyReaderP09CR20.IsDBNull(0)))
                        {
                            sIdftPCX_Entree = MyReaderP09CR20.GetString(0);
                        }
                        if (!(MyReaderP09CR20.IsDBNull(1)))
                        {
                            sCodePCN_Sortie = MyReaderP09CR20.GetString(1);
                        }

                        // Pairs with an empty side are ignored. The Idft is read as a string and
                        // later compared trimmed and case-insensitive.
                        if (sIdftPCX_Entree != "" && sCodePCN_Sortie != "")
                        {
                            MapPcn2009Pcn2020 objmappcn;
                            objmappcn.IdftPCX_Entree = sIdftPCX_Entree;
                            objmappcn.CodePCN_Sortie = sCodePCN_Sortie;
                            if (_pcn2009mapping_2020 == null)
                            {
                                _pcn2009mapping_2020 = new List<MapPcn2009Pcn2020>();
                            }
                            _pcn2009mapping_2020.Add(objmappcn);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        throw (ex);
                    }
                }
                // The mapping reader is closed before the same connection runs the balance
                // queries.
                MyReaderP09CR20.Close();
                // ---------------------

                // Calcul N
                // --------
                if (_anneen0 > 0)
                {
                    // Year N uses the standard queries restricted to N and is stored without
                    // re-coding or merging.
                    string strCommand = "";
                    if (!isconsolidate)
                    {
                        strCommand = "SELECT SO.Annee, PC.CodePCN, SUM(SO.MontantD) AS MontantValeurD, SUM(SO.MontantC) AS MontantValeurC " +
                            "FROM SOLDE SO " +
                            "INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) " +
                            "WHERE (SO.Annee IN (" + _anneen0 + ")) AND " +
                            "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                            "GROUP BY SO.Annee, PC.CodePCN ";
                    }
                    else
                    {
                        strCommand = @"SELECT AA.Annee, AA.CodePCN, SUM(AA.MontantD) AS MontantValeurD, SUM(AA.MontantC) AS MontantValeurC " +
                            "FROM ( " +
                        "SELECT SO.Annee, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                        "FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "WHERE (SO.Annee IN (" + _anneen0 + ")) AND " +
                        "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                        "UNION ALL " +
                        "SELECT SO.Annee, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                        "FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "WHERE (SO.Annee IN (" + _anneen0 + ")) AND " +
                        "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                      ") AS AA " +
                      "GROUP BY AA.Annee, AA.CodePCN ";
                    }

                    if (strCommand != "")
                    {
                        // Reuses the mapping connection, whose first reader has already been
                        // closed.
                        System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                                strCommand, MyConnectionMappingList);
                            System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();

                        while (MyReader.Read())
                        {
                            try
                            {
                                int nExercice = 0;
                                string sCodeRUB = "";
                                decimal dValeurDebit = 0.00M;
                                decimal dValeurCredit = 0.00M;

                                if (!(MyReader.IsDBNull(0)))
                                {
                                    nExercice = MyReader.GetInt32(0);
                                }
                                if (!(MyReader.IsDBNull(1)))
                                {
                                    sCodeRUB = MyReader.GetString(1);
                                }
                                if (!(MyReader.IsDBNull(2)))
                                {
                                    dValeurDebit = (decimal)(MyReader.GetDouble(2));
                                }
                                if (!(MyReader.IsDBNull(3)))
                                {
                                    dValeurCredit = (decimal)(MyReader.GetDouble(3));
                                }

                                if (valmontlist == null)
                                {
                                    valmontlist = new List<Data.CValMontantBP>();
                                }
                                valmontlist.Add(new Data.CValMontantBP(sCodeRUB, nExercice, dValeurDebit, dValeurCredit));
                            }
                            catch (System.Exception ex)
                            {
                                throw (ex);
                            }
                        }

                        MyReader.Close();
                    }
                }
                // --------

                // Calcul N-1 + mappings
                // ---------------------
                if (_anneen1 > 0)
                {
                    // Year N-1 is also grouped by account Idft, so each account can be re-coded on
                    // its own before the merge.
                    string strCommand = "";
                    // Requete des soldes
                    if (!isconsolidate)
                    {
                        strCommand = "SELECT SO.Annee, PC.Idft, PC.CodePCN, SUM(SO.MontantD) AS MontantValeurD, SUM(SO.MontantC) AS MontantValeurC " +
                            "FROM SOLDE SO " +
                            "INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) " +
                            "WHERE (SO.Annee IN (" + _anneen1 + ")) AND " +
                            "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                            "GROUP BY SO.Annee, PC.Idft, PC.CodePCN ";
                    }
                    else
                    {
                        strCommand = @"SELECT AA.Annee, AA.Idft, AA.CodePCN, SUM(AA.MontantD) AS MontantValeurD, SUM(AA.MontantC) AS MontantValeurC " +
                          "FROM ( " +
                            "SELECT SO.Annee, PC.Idft, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                            "FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                            "WHERE (SO.Annee IN (" + _anneen1 + ")) AND " +
                            "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                            "UNION ALL " +
                            "SELECT SO.Annee, PC.Idft, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                            "FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                            "WHERE (SO.Annee IN (" + _anneen1 + ")) AND " +
                            "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                          ") AS AA " +
                          "GROUP BY AA.Annee, AA.Idft, AA.CodePCN ";
                    }

                    if (strCommand != "")
                    {
                        System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                                strCommand, MyConnectionMappingList);
                            System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();

                        while (MyReader.Read())
                        {
                            try
                            {
                                int nExercice = 0;
                                string sCodeRUB = "";
                                string sIdftPCX = "";
                                decimal dValeurDebit = 0.00M;
                                decimal dValeurCredit = 0.00M;

                                if (!(MyReader.IsDBNull(0)))
                                {
                                    nExercice = MyReader.GetInt32(0);
                                }
                                if (!(MyReader.IsDBNull(1)))
                                {
                                    sIdftPCX = MyReader.GetString(1);
                                }
                                if (!(MyReader.IsDBNull(2)))
                                {
                                    sCodeRUB = MyReader.GetString(2);
                                }
                                if (!(MyReader.IsDBNull(3)))
                                {
                                    dValeurDebit = (decimal)(MyReader.GetDouble(3));
                                }
                                if (!(MyReader.IsDBNull(4)))
                                {
                                    dValeurCredit = (decimal)(MyReader.GetDouble(4));
                                }

                                // When a mapping exists, the first pair whose input Idft matches,
                                // trimmed and case-insensitive, supplies the new code. Accounts
                                // without a pair keep their own code.
                                if (sIdftPCX != "" && _pcn2009mapping_2020 != null && _pcn2009mapping_2020.Count > 0)
                                {
                                    // Mapping de l'écriture de PCN2009 en PCN2020
                                    int nIndexPcn2009Pcn2020 = _pcn2009mapping_2020.FindIndex(
                                    delegate(MapPcn2009Pcn2020 c)
                                    {
                                        return c.IdftPCX_Entree.Trim().ToLower() == sIdftPCX.Trim().ToLower();
                                    });
                                    if (nIndexPcn2009Pcn2020 >= 0)
                                    {
                                        sCodeRUB = _pcn2009mapping_2020[nIndexPcn2009Pcn2020].CodePCN_Sortie;
                                    }
                                }
                                if (valmontlist == null)
                                {
                                    valmontlist = new List<Data.CValMontantBP>();
                                }
                                // Entries are merged by year and by code, trimmed and
                                // case-insensitive. For example, two 2019 accounts mapped to the
                                // same code with debits 100 and 50 end as one entry with debit
                                // 150. Year-N entries carry another year, so they are never merged
                                // with these.
                                int nIndex = valmontlist.FindIndex(
                                        delegate(Data.CValMontantBP v) {
                                            return v.Exercice == nExercice && v.Code.Trim().ToLower() == sCodeRUB.Trim().ToLower(); });
                                if (nIndex < 0)
                                {
                                    valmontlist.Add(new Data.CValMontantBP(sCodeRUB, nExercice, dValeurDebit, dValeurCredit));
                                }
                                else
                                {
                                    valmontlist[nIndex].MontantValeurD += dValeurDebit;
                                    valmontlist[nIndex].MontantValeurC += dValeurCredit;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                throw (ex);
                            }
                        }

                        MyReader.Close();
                    }
                }
                // ---------------------

                retrieved = true;

                MyConnectionMappingList.Close();
            }

            /// <summary>
            /// Sums the debit and credit of the cached balances for each PCN code of the rubric in
            /// one year, then applies the direction. tscD_C gives debit minus credit, tscC_D gives
            /// credit minus debit, and any other value gives 0. Example: codes 20 and 21 with
            /// debits 1000 and 200 and a credit of 300 give 900 with tscD_C and -900 with tscC_D.
            /// Each code uses its first matching entry, and a code listed twice is counted twice.
            /// </summary>
            private decimal CalcSoldeRubrique(List<string> _paramslist, int _annee, Data.TypeSensCalcul _typesenscalc)
            {
                // With no mapped code or no loaded balance the amount is zero, not an error.
                if (_paramslist == null || valmontlist == null)
                {
                    return 0.00M;
                }

                decimal valsolddebit = 0.00M;
                decimal valsoldcredit = 0.00M;

                foreach (string strCodeRub in _paramslist)
                {
                    Data.CValMontantBP objvmbp = valmontlist.Find(
                        delegate(eCDFObjects.Data.CValMontantBP vmbp) { return vmbp.Code == strCodeRub && vmbp.Exercice == _annee; });
                    if (objvmbp != null)
                    {
                        valsolddebit += objvmbp.MontantValeurD;
                        valsoldcredit += objvmbp.MontantValeurC;
                    }
                }

                decimal dValResult = 0.00M;
                if (_typesenscalc == Data.TypeSensCalcul.tscD_C)
                {
                    dValResult = valsolddebit - valsoldcredit;
                }
                else if (_typesenscalc == Data.TypeSensCalcul.tscC_D)
                {
                    dValResult = valsoldcredit - valsolddebit;
                }

                return dValResult;
            }

            /// <summary>
            /// GetSoldeRubrique
            /// </summary>
            /// <param name="_idconfigpcn"></param>
            /// <param name="_coderub"></param>
            /// <param name="_idfield"></param>
            /// <param name="_anneen0"></param>
            /// <param name="_valeurexern0"></param>
            /// <param name="_anneen1"></param>
            /// <param name="_valeurexern1"></param>
            /// <param name="_typesenscalc"></param>
            /// <param name="_fieldaccountlist"></param>
            internal void GetSoldeRubrique(int _idconfigpcn, int _idoptiondocument, 
                string _coderub, string _idfield,
                int _anneen0, ref decimal _valeurexern0, int _anneen1, ref decimal _valeurexern1,
                 Data.TypeSensCalcul _typesenscalc, List<string> _prmstdlist, ref InfosFieldMapping _ifmretour, List<eCDFObjects.Data.CFieldAccount> _fieldaccountlist)
            {
                // Charge les valeurs à l'appel de la premiere rubrique pour optimisation des temps de calcul
                if (!retrieved)
                {
                    // The first rubric's years fix the cache. Every caller passes annee and annee
                    // - 1, so later rubrics ask for the same years.
                    GetAllTheSolde(_anneen0, _anneen1);
                }

                // Récupere la liste des rubriques liées à la valeur
                List<string> _paramslist = MyAccessListeRubriques.GetListeRubriques(_coderub, _anneen0, _idconfigpcn, _idoptiondocument);

                // Both amounts are reset before computing, so any value the caller passed in is
                // discarded; with no user mapping, both stay 0.
                _valeurexern0 = 0.00M;
                _valeurexern1 = 0.00M;
                
                if (_paramslist != null)
                {
                    // Both years use the same PCN list, which was looked up with year N only.
                    _valeurexern0 = CalcSoldeRubrique(_paramslist, _anneen0, _typesenscalc);
                    _valeurexern1 = CalcSoldeRubrique(_paramslist, _anneen1, _typesenscalc);
                }

                bool mapstd = false;

                // The mapping result is cleared on every call and only filled when mapstd ends up
                // true.
                _ifmretour.FieldId = "";
                _ifmretour.AccountMapList = null;
                // The comparison with the standard mapping runs only from 2020, for document
                // options 1 and 2, and only when a field-account list was loaded; otherwise mapstd
                // stays false.
                if (_anneen0 >= 2020)
                {
                    // Le mapping standard ne fonctionne que sur le compte de bilan et est insuffisant pour traiter le 142...
                    if (_idoptiondocument == 1 || _idoptiondocument == 2) // pas spf
                    {
                        if (_fieldaccountlist != null)
                        {
                            // Si l'ensemble des comptes mappés standards pour cette rubrique ne sont pas égaux à ceux de l'utilisateur, 
                            //  on bascule la rubrique en mode manuel (Date juillet 2020)
                            if (_paramslist == null) // je n'ai pas de compte mappés perso
                            {
                                // No user list while a standard list exists counts as a
                                // difference.
                                if (_prmstdlist != null && _prmstdlist.Count > 0) // je suis en standard
                                {
                                    mapstd = true;
                                }
                            }
                            else if (_prmstdlist == null) // je n'ai pas de compte mappés standard
                            {
                                // A user list with no standard list counts as a difference; both
                                // lists null count as equal.
                                if (_paramslist.Count > 0) // je suis en perso
                                {
                                    mapstd = true;
                                }
                            }
                            else if (_paramslist.Count != _prmstdlist.Count) // je n'ai pas le même nb de compte que le standard
                            {
                                // Lists of different lengths count as different.
                                mapstd = true;
                            }
                            else
                            {
                                // With equal counts, the lists differ as soon as one user code is
                                // missing from the standard list, whatever the order. The outer
                                // loop repeats the same test, so it does not change the outcome.
                                for (int q = 0; q < _paramslist.Count; q++)
                                {
                                    foreach (var strprm in _paramslist)
                                    {
                                        if (!_prmstdlist.Contains(strprm))
                                        {
                                            mapstd = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    } 
                }                

                // When the mappings differ, the rubric's field id is recorded. For each user PCN
                // code it also records the debit and credit codes of the matching PLAN_COMPTABLE
                // entry. mapstd can only be true when _fieldaccountlist is non-null, so the lookup
                // below always has a list.
                if (mapstd)
                {
                    _ifmretour.FieldId = _idfield;
                    if (_paramslist != null)
                    {
                        foreach (var sCodeRUB_PCN in _paramslist)
                        {
                            if (_ifmretour.AccountMapList == null)
                            {
                                _ifmretour.AccountMapList = new List<InfosAccountMapping>();
                            }
                            InfosAccountMapping infosaccountmap;
                            infosaccountmap.DebitId = "";
                            infosaccountmap.CreditId = "";
                            var objfldaccount = _fieldaccountlist.Find(
                                delegate(Data.CFieldAccount fap)
                                {
                                    return fap.CodeRUB == sCodeRUB_PCN;
                                });
                            if (objfldaccount != null)
                            {
                                infosaccountmap.DebitId = objfldaccount.DebitId;
                                infosaccountmap.CreditId = objfldaccount.CreditId;
                            }
                            // Codes without a field-account entry, or with either code empty, are
                            // left out, so AccountMapList can stay null even though FieldId is
                            // set.
                            if (infosaccountmap.DebitId != "" && infosaccountmap.CreditId != "")
                            {
                                _ifmretour.AccountMapList.Add(infosaccountmap);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// GetSoldeResultat
            /// </summary>
            /// <param name="_anneen0"></param>
            /// <param name="_valeurexern0"></param>
            /// <param name="_anneen1"></param>
            /// <param name="_valeurexern1"></param>
            internal void GetSoldeResultat(int _anneen0, ref decimal _valeurexern0, int _anneen1, ref decimal _valeurexern1)
            {
                // Computes the overall result per year as credit minus debit over all class 6 and
                // 7 accounts, read fresh on each call and not from the balance cache. It adds into
                // the ref arguments, so callers start them at zero. Example: year N with debits of
                // 80000 and credits of 95000 gives 15000, a profit; a negative value is a loss.
                int exer;
                string strCommand = "";
                System.Data.OleDb.OleDbDataReader MyReader;
                decimal dsoldedebit;
                decimal dsoldecredit;

                System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                MyConnection.Open();

                // Same choice between SOLDE and SOLDE plus SLDCPT_CSD, and the same period filter,
                // as the balance load. Rows are filtered by account class instead of excluding PCN
                // codes, and grouped by year only.
                if (!isconsolidate)
                {
                    strCommand = "SELECT SO.Annee, SUM(SO.MontantD) AS MontantValeurD, SUM(SO.MontantC) AS MontantValeurC " +
                        "FROM SOLDE SO " +
                        "INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) " +
                        "WHERE (PC.NumClasse IN (6, 7)) AND " +
                        "      (SO.CodePeriode IN (0, 255, 256)) AND " +
                        "      (SO.Annee = " + _anneen0 + " OR SO.Annee = " + _anneen1 + ") " +
                        "GROUP BY SO.Annee ORDER BY SO.Annee ";
                }
                else
                {
                    strCommand = @"SELECT AA.Annee, SUM(AA.MontantD) AS MontantValeurD, SUM(AA.MontantC) AS MontantValeurC " +
                      "FROM ( " +
                      "     SELECT SO.Annee, SO.MontantD, SO.MontantC " +
                      "     FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                      "     WHERE (PC.NumClasse IN (6, 7)) AND " +
                      "           (SO.CodePeriode IN (0, 255, 256)) AND " +
                      "           (SO.Annee = " + _anneen0 + " OR SO.Annee = " + _anneen1 + ") " +
                      "     UNION ALL " +
                      "     SELECT SO.Annee, SO.MontantD, SO.MontantC " +
                      "     FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                      "     WHERE (PC.NumClasse IN (6, 7)) AND " +
                      "           (SO.CodePeriode IN (0, 255, 256)) AND " +
                      "           (SO.Annee = " + _anneen0 + " OR SO.Annee = " + _anneen1 + ") " +
                      "  ) AS AA " +
                      "GROUP BY AA.Annee ORDER BY AA.Annee ";
                }

                System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(
                   strCommand, MyConnection);
                MyReader = MyCommand.ExecuteReader();

                while (MyReader.Read())
                {
                    try
                    {
                        exer = 0;
                        dsoldedebit = 0.00M;
                        dsoldecredit = 0.00M;

                        if (!(MyReader.IsDBNull(0)))
                        {
                            exer = MyReader.GetInt32(0);
                        }
                        if (!(MyReader.IsDBNull(1)))
                        {
                            dsoldedebit = (decimal)(MyReader.GetDouble(1));
                        }
                        if (!(MyReader.IsDBNull(2)))
                        {
                            dsoldecredit = (decimal)(MyReader.GetDouble(2));
                        }

                        // Each row adds to the matching year only; a year with no row leaves its
                        // value unchanged.
                        if (exer == _anneen0)
                        {
                            _valeurexern0 += dsoldecredit - dsoldedebit;
                        }
                        if (exer == _anneen1)
                        {
                            _valeurexern1 += dsoldecredit - dsoldedebit;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        throw (ex);
                    }
                }
                MyReader.Close();

                MyConnection.Close();
            }

            /// <summary>
            /// Simule la table des codes bilan / pcn du standard
            /// </summary>
            private class CAccessListeRubrique : CAccessDataDBXSQL
            {
                /// <summary>
                /// Set after the first load; later calls with other parameters reuse the first set
                /// of rows.
                /// </summary>
                bool retrieved;
                /// <summary>
                /// Pairs of bilan code and PCN code for one configuration and document option; null
                /// when the query returns no row.
                /// </summary>
                List<Data.CLabelCodeBP> lblcodelist;

                internal CAccessListeRubrique(DataBaseIGE _dbitype, InfosConnectIGE _icicomminfos) : base(_dbitype, _icicomminfos)
                {
                    retrieved = false;
                }

                /// <summary>
                /// GetAllCodes
                /// </summary>
                /// <param name="_annee"></param>
                /// <param name="_idconfigpcn"></param>
                private void GetAllCodes(int _annee, int _idconfigpcn, int _idoptiondocument)
                {
                    // Loads only once per instance, with the parameters of the first call.
                    if (retrieved)
                    {
                        return;
                    }

                    string strCommand = "";
                    // Up to 2019 every mapped code is read; from 2020 code 142 is left out. In
                    // both queries A.IDTypeDocument is filtered with the document option, not with
                    // the document type.
                    if (_annee <= 2019)
                    {
                        strCommand = "SELECT A.CodeBIL_PCN, B.Code AS CodeRUB_PCN " +
                                                "FROM RUBRIQUE_BILAN_PCN_DETAIL A " +
                                                "INNER JOIN RUBRIQUES_PCN B ON (A.IdftRUB_PCN = B.Idft) " +
                                                "WHERE (A.IDConfigPCN = " + _idconfigpcn + ") AND " +
                                                "(A.IDTypeDocument = " + _idoptiondocument + ") ";
                    }
                    else
                    {
                        strCommand = "SELECT A.CodeBIL_PCN, B.Code AS CodeRUB_PCN " +
                                                "FROM RUBRIQUE_BILAN_PCN_DETAIL A " +
                                                "INNER JOIN RUBRIQUES_PCN B ON (A.IdftRUB_PCN = B.Idft) " +
                                                "WHERE (A.IDConfigPCN = " + _idconfigpcn + ") AND " +
                                                "(A.IDTypeDocument = " + _idoptiondocument + ") " +
                                                "AND (B.Code <> '142') "; // Le 142 est dans le 130... sinon correlation non définie...
                    }

                    System.Data.OleDb.OleDbConnection MyConnection = TheNewConnection();
                    MyConnection.Open();

                    System.Data.OleDb.OleDbCommand MyCommand = new System.Data.OleDb.OleDbCommand(strCommand, MyConnection);
                    System.Data.OleDb.OleDbDataReader MyReader = MyCommand.ExecuteReader();
                    while (MyReader.Read())
                    {
                        try
                        {
                            string sCodeBIL_PCN = "";
                            string sCodeRUB_PCN = "";

                            if (!(MyReader.IsDBNull(0)))
                            {
                                sCodeBIL_PCN = MyReader.GetString(0);
                            }
                            if (!(MyReader.IsDBNull(1)))
                            {
                                sCodeRUB_PCN = MyReader.GetString(1);
                            }

                            if (lblcodelist == null)
                            {
                                lblcodelist = new List<Data.CLabelCodeBP>();
                            }
                            // Null columns are kept as empty strings in the pair.
                            lblcodelist.Add(new Data.CLabelCodeBP(sCodeBIL_PCN, sCodeRUB_PCN));
                        }
                        catch (System.Exception ex)
                        {
                            throw (ex);
                        }
                    }
                    MyReader.Close();

                    MyConnection.Close();

                    retrieved = true;
                }

                /// <summary>
                /// GetListeRubriques
                /// </summary>
                /// <param name="_codebil"></param>
                /// <param name="_annee"></param>
                /// <param name="_idconfigpcn"></param>
                internal List<string> GetListeRubriques(string _codebil, int _annee, int _idconfigpcn, int _idoptiondocument)
                {
                    // The first lookup triggers the load; its year, configuration and option then
                    // hold for every later lookup.
                    if (!retrieved)
                    {
                        GetAllCodes(_annee, _idconfigpcn, _idoptiondocument);
                    }

                    // Retour de la liste des PCN CodeRubrique pour la rubrique donnée
                    List<string> _paramslist = null;
                    // Returns every PCN code mapped to the bilan code, in read order and with
                    // duplicates kept. When there is none it returns null, never an empty list;
                    // the null tests in GetSoldeRubrique's comparison rely on that.
                    if (lblcodelist != null)
                    {
                        foreach (var value in lblcodelist)
                        {
                            if (value.CodeBIL_PCN == _codebil)
                            {
                                if (_paramslist == null)
                                {
                                    _paramslist = new List<string>();
                                }
                                _paramslist.Add(value.CodeRUB_PCN);
                            }
                        }
                    }

                    return _paramslist;
                }
            }

            /// <summary>
            /// One correspondence pair: the input account Idft and the PCN code it maps to; being a
            /// struct, each list entry holds its own copy of both strings.
            /// </summary>
            private struct MapPcn2009Pcn2020
            {
                public string IdftPCX_Entree;
                public string CodePCN_Sortie;
            }
        }
    }
}
