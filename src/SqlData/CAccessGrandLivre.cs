/*
 * Builds the list of ledger rubrics, with their debit and credit amounts, for one year and
 * document type. The chart rows come from an Access database, and account balances come from a
 * second database. CAccessGrandLivre only forwards to CAccessCompteElement. That class first reads
 * the plain chart entries (PLAN_COMPTABLE) and fills each one from CAccessCompteValeur.
 * CAccessCompteValeur loads every balance for the year in a single pass on first use and then
 * serves lookups by code. Next, the summed rubrics (RUBRIQUE_SUM) are computed from the entries
 * already in the list, with one algorithm up to 2019 and another from 2020. All steps share one
 * list passed by reference and check a cancellation flag on the CGrandLivre's CDF file.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

using System.Windows.Forms;

using eCDFObjects.Data;

namespace eCDFObjects.SqlData
{
    /// <summary>
    /// Entry point for callers. It builds one CAccessCompteElement from the constructor arguments
    /// and hands each GetAccountList call to it, so the year, database settings and consolidation
    /// flag are fixed for the object's lifetime.
    /// </summary>
    internal class CAccessGrandLivre
    {
        /// <summary>
        /// Reads the rubric definitions from the Access file named in the constructor and turns
        /// them into CRubriqueGL entries. Balances come from the CAccessCompteValeur it owns, and
        /// summed rubrics are resolved from entries already added to the list.
        /// </summary>
        private class CAccessCompteElement : CAccessDataACCESS
        {
            /// <summary>
            /// Year of the report. It filters chart rows by DebutValidite/FinValidite, selects the
            /// algorithm for summed rubrics, and decides whether equal debit/credit balances are
            /// zeroed.
            /// </summary>
            private int annee;
            /// <summary>
            /// Built once per element, so its cached balances are loaded at most once across all
            /// rubric lookups.
            /// </summary>
            private CAccessCompteValeur MyAccessCompteValeur;
            // ...........      Fonctions Principales
            #region Fonctions Principales

            internal CAccessCompteElement(string _nombddaccess, int _annee, bool _isconsolidate, DataBaseIGE _dbitype, InfosConnectIGE _datadb)
                : base(_nombddaccess)
            {
                annee = _annee;
                // The value reader gets the same year and consolidation flag, so balances and
                // chart validity always refer to the same year.
                MyAccessCompteValeur = new CAccessCompteValeur(_dbitype, _datadb, _annee, _isconsolidate);
            }



            /// <summary>
            /// Adds a child's debit and credit amounts to the rubric whose Code equals _codeparent,
            /// then walks up through each ancestor in turn. Only rubrics already in the list
            /// receive the amounts; a parent code that is missing from the list stops the walk
            /// silently.
            /// </summary>
            private void UpdateValeurParent(ref List<CRubriqueGL> _accountlist, string _codeparent
                , decimal _valeursolded, decimal _valeursoldec)
            {
                if (_accountlist != null)
                {
                    // Find returns the first rubric with the matching code, so if a code appears
                    // twice only the earlier entry is updated.
                    CRubriqueGL rubriquelevel = _accountlist.Find((CRubriqueGL rgl)
                        => (rgl.Code == _codeparent));
                    if (rubriquelevel != null)
                    {
                        // Amounts add up across calls. A parent with two children holding 100 and
                        // 50 in debit ends with 150 plus its own balance.
                        rubriquelevel.MontantValeurD += _valeursolded;
                        rubriquelevel.MontantValeurC += _valeursoldec;
                        // Verifions une fois si on doit afficher la rubrique Parent ou non
                        if (_valeursolded != (decimal)0.00 || _valeursoldec != (decimal)0.00)
                        {
                            // A parent is switched to displayed only by a non-zero child amount,
                            // and it is never switched back off.
                            if (!rubriquelevel.DoitEtreAffiche)
                            {
                                rubriquelevel.DoitEtreAffiche = true;
                            }
                        }
                        // Recursion stops at a rubric whose CodeParent is empty. For a chain
                        // X→Y→Z, the amounts of X are added to both Y and Z.
                        if (rubriquelevel.CodeParent != "")
                        {
                            UpdateValeurParent(ref _accountlist, rubriquelevel.CodeParent, _valeursolded, _valeursoldec);
                        }
                    }
                }
            }

            /// <summary>
            /// Loads every plain chart entry valid for the year, looks up its balance, pushes
            /// non-zero balances to its ancestors, and appends the entry. The list is created on
            /// first use and may stay null when the query returns nothing.
            /// </summary>
            private void GetSimpleParams(CGrandLivre _grandlivre, ref List<CRubriqueGL> _accountlist, int _idtypedocument)
            {
                //// Accession
                OleDbConnection MyConnectionSVL = TheNewConnection();
                MyConnectionSVL.Open();
                // Because rows come in ascending Code order, a parent only receives a child's
                // amounts when the parent's code sorts before the child's and it was therefore
                // appended earlier.
                string request = String.Format("SELECT Code, CodeParent, CodeTraiterSoldeNetD, CodeTraiterSoldeNetC, DoitEtreAfficher " +
                                                "FROM PLAN_COMPTABLE " +
                                                "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) " +
                                                "ORDER BY Code ",
                                _idtypedocument, annee);
                OleDbCommand myCommand = new OleDbCommand(request, MyConnectionSVL);
                OleDbDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    string sCode = "";
                    // Null columns become an empty string or false. An empty CodeParent is what
                    // ends the parent walk in UpdateValeurParent.
                    if (!myReader.IsDBNull(0))
                    {
                        sCode = myReader.GetString(0);
                    }
                    string sCodeParent = "";
                    if (!myReader.IsDBNull(1))
                    {
                        sCodeParent = myReader.GetString(1);
                    }
                    string sCodeTraiterSolD = "";
                    if (!myReader.IsDBNull(2))
                    {
                        sCodeTraiterSolD = myReader.GetString(2);
                    }
                    string sCodeTraiterSolC = "";
                    if (!myReader.IsDBNull(3))
                    {
                        sCodeTraiterSolC = myReader.GetString(3);
                    }
                    bool bDoitEtreAfficher = false;
                    if (!myReader.IsDBNull(4))
                    {
                        bDoitEtreAfficher = myReader.GetBoolean(4);
                    }
                    decimal valeurSolD = (decimal)0.00;
                    decimal valeurSolC = (decimal)0.00;
                    // The first call here triggers the one-time load of all balances. A code with
                    // no balance row returns 0 for both debit and credit.
                    MyAccessCompteValeur.GetSoldeRubrique(sCode, ref valeurSolD, ref valeurSolC);

                    // From 2020, a balance whose debit equals its credit counts as zero, so it is
                    // not propagated and is stored as 0/0. For example, D=500 and C=500 becomes
                    // D=0 and C=0, while D=500 and C=300 is kept.
                    if ((annee >= 2020) && (valeurSolD == valeurSolC))
                    {
                        valeurSolD = (decimal)0.00;
                        valeurSolC = (decimal)0.00;
                    }

                    // Zero balances are not pushed to parents, so they never set a parent's
                    // display flag.
                    if (valeurSolD != (decimal)0.00 || valeurSolC != (decimal)0.00)
                    {
                        if (sCodeParent != "")
                        {
                            UpdateValeurParent(ref _accountlist, sCodeParent, valeurSolD, valeurSolC);
                        }
                    }

                    if (_accountlist == null)
                    {
                        _accountlist = new List<CRubriqueGL>();
                    }

                    // The entry stores its own balance. Amounts later added by children accumulate
                    // on top of it in UpdateValeurParent.
                    _accountlist.Add(new CRubriqueGL(sCode, sCodeParent, sCodeTraiterSolD, sCodeTraiterSolC, valeurSolD, valeurSolC,
                        bDoitEtreAfficher, true));

                    // Returning here leaves the list partly filled.
                    _grandlivre.GetCDFFile().CancelWorkAction();
                    if (_grandlivre.GetCDFFile().IsCancelled)
                    {
                        myReader.Close();
                        MyConnectionSVL.Close();
                        return;
                    }
                    // The progress gauge advances by 2 for each rubric appended. Cancelled rows
                    // return before reaching this call.
                    _grandlivre.GetCDFFile().UpdateJauge(2);
                }

                myReader.Close();
                MyConnectionSVL.Close();
            }

            /// <summary>
            /// Years up to 2019 use GetComplexParam1; every later year uses GetComplexParam2. Both
            /// read the entries already placed in the list by GetSimpleParams.
            /// </summary>
            private void GetComplexParams(CGrandLivre _grandlivre, ref List<CRubriqueGL> _accountlist, int _idtypedocument)
            {
                if (annee <= 2019)
                {
                    GetComplexParam1(_grandlivre, ref _accountlist, _idtypedocument);
                }
                else
                {
                    GetComplexParam2(_grandlivre, ref _accountlist, _idtypedocument);
                }
            }

            /// <summary>
            /// le param1 correspond aux années jusqu'en 2019
            /// </summary>
            private void GetComplexParam1(CGrandLivre _grandlivre, ref List<CRubriqueGL> _accountlist, int _idtypedocument)
            {
                //// Accession
                OleDbDataReader myReader;
                // For each summed rubric, the debit item list (CodeTraiterValeur1) gives a signed
                // list of rubric codes. Both the debit and credit totals of those rubrics are
                // added or subtracted into the new entry.
                OleDbConnection MyConnectionSVL = TheNewConnection();
                MyConnectionSVL.Open();
                // Rows come in Code order, and lookups search the whole list. A summed rubric can
                // therefore use another summed rubric only if that one was appended earlier.
                string request = String.Format("SELECT ID, Code, CodeTraiterValeur1, CodeTraiterValeur2, DoitEtreAfficher " +
                                                "FROM RUBRIQUE_SUM " +
                                                "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) " +
                                                "ORDER BY Code ",
                                _idtypedocument, annee);
                OleDbCommand myCommand = new OleDbCommand(request, MyConnectionSVL);
                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int iID = 0;
                    if (!myReader.IsDBNull(0))
                    {
                        // GetInt16 requires ID to be a 16-bit integer column; any other stored
                        // type throws when read.
                        iID = myReader.GetInt16(0);
                    }
                    string sCode = "";
                    if (!myReader.IsDBNull(1))
                    {
                        sCode = myReader.GetString(1);
                    }
                    string sCodeTraiterSolD = "";
                    if (!myReader.IsDBNull(2))
                    {
                        sCodeTraiterSolD = myReader.GetString(2);
                    }
                    string sCodeTraiterSolC = "";
                    if (!myReader.IsDBNull(3))
                    {
                        sCodeTraiterSolC = myReader.GetString(3);
                    }
                    bool bDoitEtreAfficher = false;
                    if (!myReader.IsDBNull(4))
                    {
                        bDoitEtreAfficher = myReader.GetBoolean(4);
                    }

                    // Rows with ID 0 or an empty debit code are skipped and produce no entry. The
                    // credit code is stored on the entry but is never used to fetch items here.
                    if (iID > 0 && !String.IsNullOrEmpty(sCodeTraiterSolD))
                    {
                        // Obtention de la liste de sous rubrique
                        decimal valeurSolD = (decimal)0.00;
                        decimal valeurSolC = (decimal)0.00;
                        // The rubric ID is formatted into the text, while the treatment code is
                        // passed as a positional OLE DB parameter bound to the ?.
                        request = String.Format("SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM " +
                            "WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ",
                            iID);

                        myCommand = new OleDbCommand(request, MyConnectionSVL);
                        myCommand.Parameters.AddWithValue("@CodeTraiterValeur", sCodeTraiterSolD);
                        OleDbDataReader myCmdReader = myCommand.ExecuteReader();
                        // When several item rows match, all their codes feed the same running
                        // totals.
                        while (myCmdReader.Read())
                        {
                            string sListeRubriques = "";
                            if (!myCmdReader.IsDBNull(0))
                            {
                                sListeRubriques = myCmdReader.GetString(0);
                            }

                            // Parsing sur la Chaine 
                            while (sListeRubriques != "")
                            {
                                // Splits the list at each comma and trims each piece. For example,
                                // "A, -B ,C" yields "A", "-B" and "C" in that order, and an empty
                                // piece between two commas matches no code.
                                string sCodeRubrique = "";
                                if (sListeRubriques.IndexOf(',') >= 0)
                                {
                                    sCodeRubrique = sListeRubriques.Substring(0, sListeRubriques.IndexOf(','));
                                    sListeRubriques = sListeRubriques.Substring(sListeRubriques.IndexOf(',') + 1);
                                }
                                else
                                {
                                    sCodeRubrique = sListeRubriques;
                                    sListeRubriques = "";
                                }
                                sCodeRubrique = sCodeRubrique.Trim();

                                string sSgn = "+";
                                // A '-' anywhere in the token marks a subtraction, and only the
                                // text after the first '-' is kept as the code, so "X-B" is read
                                // as minus "B".
                                if (sCodeRubrique.IndexOf('-') >= 0)
                                {
                                    sSgn = "-";
                                    sCodeRubrique = sCodeRubrique.Substring(sCodeRubrique.IndexOf('-') + 1);
                                    sCodeRubrique = sCodeRubrique.Trim();
                                }

                                // Matches on Code, and Find takes the first match. Codes absent
                                // from the list add nothing.
                                CRubriqueGL rubriquesum = (_accountlist == null) ? null : _accountlist.Find((CRubriqueGL rgl) =>
                                    (rgl.Code == sCodeRubrique));
                                if (rubriquesum != null)
                                {
                                    // Here the sign applies to both columns. With A at D=100/C=20
                                    // and "-B" at D=30/C=5, the totals become D=70 and C=15.
                                    if (sSgn == "-")
                                    {
                                        valeurSolD -= rubriquesum.MontantValeurD;
                                        valeurSolC -= rubriquesum.MontantValeurC;
                                    }
                                    else
                                    {
                                        valeurSolD += rubriquesum.MontantValeurD;
                                        valeurSolC += rubriquesum.MontantValeurC;
                                    }
                                }

                                // Cancellation is checked after every token. Both readers and the
                                // connection are closed before returning, and the current rubric
                                // is not appended.
                                _grandlivre.GetCDFFile().CancelWorkAction();
                                if (_grandlivre.GetCDFFile().IsCancelled)
                                {
                                    myCmdReader.Close();
                                    myReader.Close();
                                    MyConnectionSVL.Close();
                                    return;
                                }
                            }
                        }
                        myCmdReader.Close();

                        if (_accountlist == null)
                        {
                            _accountlist = new List<CRubriqueGL>();
                        }

                        // Summed rubrics get an empty parent, so their amounts are never
                        // propagated upward, and the last flag is always true in this path.
                        _accountlist.Add(new CRubriqueGL(sCode, "", sCodeTraiterSolD, sCodeTraiterSolC, valeurSolD, valeurSolC,
                            bDoitEtreAfficher, true));

                        _grandlivre.GetCDFFile().CancelWorkAction();
                        if (_grandlivre.GetCDFFile().IsCancelled)
                        {
                            myReader.Close();
                            MyConnectionSVL.Close();
                            return;
                        }
                        _grandlivre.GetCDFFile().UpdateJauge(2);

                    }
                }

                // The final check only affects when the connection is closed, since the method
                // returns either way.
                myReader.Close();
                _grandlivre.GetCDFFile().CancelWorkAction();
                if (_grandlivre.GetCDFFile().IsCancelled)
                {
                    MyConnectionSVL.Close();
                    return;
                }
                MyConnectionSVL.Close();
            }

            /// <summary>
            /// Le param2 correspond aux années à partir de 2020. La résolution prend en compte la valeur positive du commandée à ajouter pour le calcul
            /// </summary>
            private void GetComplexParam2(CGrandLivre _grandlivre, ref List<CRubriqueGL> _accountlist, int _idtypedocument)
            {
                //// Accession
                OleDbDataReader myReader;
                // From 2020, the debit and credit item lists are resolved separately. Each matched
                // rubric adds only its positive net amount on its own side. The result is appended
                // as one or two entries depending on the treatment codes and the display flag.
                OleDbConnection MyConnectionSVL = TheNewConnection();
                MyConnectionSVL.Open();
                // ValeurPositive is read in addition to the earlier columns and passed to each
                // entry created below.
                string request = String.Format("SELECT ID, Code, CodeTraiterValeur1, CodeTraiterValeur2, DoitEtreAfficher, ValeurPositive " +
                                               "FROM RUBRIQUE_SUM " +
                                               "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) " +
                                               "ORDER BY Code ",
                                _idtypedocument, annee);
                OleDbCommand myCommand = new OleDbCommand(request, MyConnectionSVL);
                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int iID = 0;
                    if (!myReader.IsDBNull(0))
                    {
                        iID = myReader.GetInt16(0);
                    }
                    string sCode = "";
                    if (!myReader.IsDBNull(1))
                    {
                        sCode = myReader.GetString(1);
                    }
                    string sCodeTraiterSolD = "";
                    if (!myReader.IsDBNull(2))
                    {
                        sCodeTraiterSolD = myReader.GetString(2);
                    }
                    string sCodeTraiterSolC = "";
                    if (!myReader.IsDBNull(3))
                    {
                        sCodeTraiterSolC = myReader.GetString(3);
                    }
                    // Set when this rubric is not displayed but at least one matched item is. It
                    // forces the combined entry to be displayed.
                    bool bAutreChamp = false;
                    bool bDoitEtreAfficher = false;
                    if (!myReader.IsDBNull(4))
                    {
                        bDoitEtreAfficher = myReader.GetBoolean(4);
                    }
                    // A null ValeurPositive counts as true.
                    bool bValeurPositive = true;
                    if (!myReader.IsDBNull(5))
                    {
                        bValeurPositive = myReader.GetBoolean(5);
                    }

                    if (iID > 0)
                    {
                        // At least one treatment code is needed. A row with both codes empty
                        // produces no entry and no progress step.
                        if (sCodeTraiterSolD != "" || sCodeTraiterSolC != "")
                        {
                            // Obtention de la liste de sous rubrique
                            OleDbDataReader myCmdReader;
                            decimal valeurSolD = (decimal)0.00;
                            // The debit total stays 0 when there is no debit code; the credit
                            // block below handles its side the same way.
                            if (sCodeTraiterSolD != "")
                            {
                                request = String.Format("SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM " +
                                    "WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ",
                                    iID);

                                myCommand = new OleDbCommand(request, MyConnectionSVL);
                                myCommand.Parameters.AddWithValue("@CodeTraiterValeur", sCodeTraiterSolD);
                                myCmdReader = myCommand.ExecuteReader();
                                while (myCmdReader.Read())
                                {
                                    string sListeRubriques = "";
                                    if (!myCmdReader.IsDBNull(0))
                                    {
                                        sListeRubriques = myCmdReader.GetString(0);
                                    }

                                    // Parsing sur la Chaine 
                                    while (sListeRubriques != "")
                                    {
                                        string sCodeRubriqueD = "";
                                        if (sListeRubriques.IndexOf(',') >= 0)
                                        {
                                            sCodeRubriqueD = sListeRubriques.Substring(0, sListeRubriques.IndexOf(','));
                                            sListeRubriques = sListeRubriques.Substring(sListeRubriques.IndexOf(',') + 1);
                                        }
                                        else
                                        {
                                            sCodeRubriqueD = sListeRubriques;
                                            sListeRubriques = "";
                                        }
                                        sCodeRubriqueD = sCodeRubriqueD.Trim();

                                        string sSgn = "+";
                                        if (sCodeRubriqueD.IndexOf('-') >= 0)
                                        {
                                            sSgn = "-";
                                            sCodeRubriqueD = sCodeRubriqueD.Substring(sCodeRubriqueD.IndexOf('-') + 1);
                                            sCodeRubriqueD = sCodeRubriqueD.Trim();
                                        }

                                        // Debit items are matched on CodeSoldeD rather than Code,
                                        // so the list codes refer to treatment codes of existing
                                        // entries.
                                        CRubriqueGL rubriquesum = (_accountlist == null) ? null : _accountlist.Find((CRubriqueGL rgl) =>
                                            (rgl.CodeSoldeD == sCodeRubriqueD));

                                        if (rubriquesum != null)
                                        {
                                            // Once the rubric is displayed, or one displayed item
                                            // has been found, the flag is not evaluated again.
                                            if (!bAutreChamp && !bDoitEtreAfficher)
                                            {
                                                bAutreChamp = bAutreChamp || rubriquesum.DoitEtreAffiche;
                                            }
                                            // Mofication pour ajouter que les positifs
                                            decimal valeurSD = rubriquesum.MontantValeurD - rubriquesum.MontantValeurC;
                                            // Only a debit-side surplus counts. An item at
                                            // D=100/C=30 gives +70 (or -70 when signed '-'), while
                                            // an item at D=20/C=50 contributes nothing.
                                            if (valeurSD > 0)
                                            {
                                                if (sSgn == "-")
                                                {
                                                    valeurSolD -= valeurSD;
                                                }
                                                else
                                                {
                                                    valeurSolD += valeurSD;
                                                }
                                            }
                                        }

                                        _grandlivre.GetCDFFile().CancelWorkAction();
                                        if (_grandlivre.GetCDFFile().IsCancelled)
                                        {
                                            myCmdReader.Close();
                                            myReader.Close();
                                            MyConnectionSVL.Close();
                                            return;
                                        }
                                    }
                                }
                                myCmdReader.Close();
                            }

                            decimal valeurSolC = (decimal)0.00;
                            // Mirrors the debit block for the credit code: items matched on
                            // CodeSoldeC contribute their credit-side surplus.
                            if (sCodeTraiterSolC != "")
                            {
                                request = String.Format("SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM " +
                                    "WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ",
                                    iID);

                                myCommand = new OleDbCommand(request, MyConnectionSVL);
                                myCommand.Parameters.AddWithValue("@CodeTraiterValeur", sCodeTraiterSolC);
                                myCmdReader = myCommand.ExecuteReader();
                                while (myCmdReader.Read())
                                {
                                    string sListeRubriques = "";
                                    if (!myCmdReader.IsDBNull(0))
                                    {
                                        sListeRubriques = myCmdReader.GetString(0);
                                    }

                                    // Parsing sur la Chaine 
                                    while (sListeRubriques != "")
                                    {
                                        string sCodeRubriqueC = "";
                                        if (sListeRubriques.IndexOf(',') >= 0)
                                        {
                                            sCodeRubriqueC = sListeRubriques.Substring(0, sListeRubriques.IndexOf(','));
                                            sListeRubriques = sListeRubriques.Substring(sListeRubriques.IndexOf(',') + 1);
                                        }
                                        else
                                        {
                                            sCodeRubriqueC = sListeRubriques;
                                            sListeRubriques = "";
                                        }
                                        sCodeRubriqueC = sCodeRubriqueC.Trim();

                                        string sSgn = "+";
                                        if (sCodeRubriqueC.IndexOf('-') >= 0)
                                        {
                                            sSgn = "-";
                                            sCodeRubriqueC = sCodeRubriqueC.Substring(sCodeRubriqueC.IndexOf('-') + 1);
                                            sCodeRubriqueC = sCodeRubriqueC.Trim();
                                        }

                                        CRubriqueGL rubriquesum = (_accountlist == null) ? null : _accountlist.Find((CRubriqueGL rgl) =>
                                            (rgl.CodeSoldeC == sCodeRubriqueC));

                                        if (rubriquesum != null)
                                        {
                                            if (!bAutreChamp && !bDoitEtreAfficher)
                                            {
                                                bAutreChamp = bAutreChamp || rubriquesum.DoitEtreAffiche;
                                            }
                                            // Mofication pour ajouter que les positifs
                                            decimal valeurSC = rubriquesum.MontantValeurC - rubriquesum.MontantValeurD;
                                            // An item at C=80/D=20 adds 60 to the credit total,
                                            // and an item at C=10/D=40 is ignored.
                                            if (valeurSC > 0)
                                            {
                                                if (sSgn == "-")
                                                {
                                                    valeurSolC -= valeurSC;
                                                }
                                                else
                                                {
                                                    valeurSolC += valeurSC;
                                                }
                                            }
                                        }

                                        _grandlivre.GetCDFFile().CancelWorkAction();
                                        if (_grandlivre.GetCDFFile().IsCancelled)
                                        {
                                            myCmdReader.Close();
                                            myReader.Close();
                                            MyConnectionSVL.Close();
                                            return;
                                        }
                                    }
                                }
                                myCmdReader.Close();
                            }

                            // Both totals are final here, and the list is created if nothing was
                            // appended before.
                            if (_accountlist == null)
                            {
                                _accountlist = new List<CRubriqueGL>();
                            }

                            // When both codes are equal after trimming and ignoring case, the
                            // credit total is netted into the debit. For example, D=70 and C=40
                            // gives one entry with D=30 and C=0.
                            if (sCodeTraiterSolD.Trim().ToLower() == sCodeTraiterSolC.Trim().ToLower())
                            {
                                valeurSolD -= valeurSolC;
                                _accountlist.Add(new CRubriqueGL(sCode, "", sCodeTraiterSolD, sCodeTraiterSolC, valeurSolD, (decimal)0.00,
                                bDoitEtreAfficher, bValeurPositive));
                            }
                            else
                            {
                                // A displayed rubric with two different codes becomes two entries,
                                // Code+"_1" carrying only the debit and Code+"_2" carrying only
                                // the credit, each with its own code in both code slots.
                                if (bDoitEtreAfficher)
                                {
                                    string sCodeSolD = sCode + "_1";
                                    string sCodeSolC = sCode + "_2";
                                    _accountlist.Add(new CRubriqueGL(sCodeSolD, "", sCodeTraiterSolD, sCodeTraiterSolD, valeurSolD, (decimal)0.00,
                                    bDoitEtreAfficher, bValeurPositive));
                                    _accountlist.Add(new CRubriqueGL(sCodeSolC, "", sCodeTraiterSolC, sCodeTraiterSolC, (decimal)0.00, valeurSolC,
                                    bDoitEtreAfficher, bValeurPositive));
                                }
                                else
                                {
                                    // A hidden rubric with different codes is kept as one entry
                                    // with both totals. It is displayed only if one of its items
                                    // was displayed.
                                    if (bAutreChamp)
                                    {
                                        _accountlist.Add(new CRubriqueGL(sCode, "", sCodeTraiterSolD, sCodeTraiterSolC, valeurSolD, valeurSolC,
                                        true, bValeurPositive));
                                    }
                                    else
                                    {
                                        _accountlist.Add(new CRubriqueGL(sCode, "", sCodeTraiterSolD, sCodeTraiterSolC, valeurSolD, valeurSolC,
                                        bDoitEtreAfficher, bValeurPositive));
                                    }
                                }
                            }

                            // One progress step is taken per summed rubric, whether it produced
                            // one entry or two.
                            _grandlivre.GetCDFFile().CancelWorkAction();
                            if (_grandlivre.GetCDFFile().IsCancelled)
                            {
                                myReader.Close();
                                MyConnectionSVL.Close();
                                return;
                            }
                            _grandlivre.GetCDFFile().UpdateJauge(2);
                        }
                    }
                }

                // The outer reader is closed before the final cancellation check, and the
                // connection is closed on both paths.
                myReader.Close();
                _grandlivre.GetCDFFile().CancelWorkAction();
                if (_grandlivre.GetCDFFile().IsCancelled)
                {
                    MyConnectionSVL.Close();
                    return;
                }
                MyConnectionSVL.Close();
            }

            // Fonction principale d'affichage et de chargement
            internal List<CRubriqueGL> GetAccountList(CGrandLivre _grandlivre)
            {
                // Document type passed to both chart queries.
                const int _idtypedocument = 7;
                // Starts null; each loader creates the list on first append, so the result is null
                // when neither query yields an entry.
                List<CRubriqueGL> MyAccountList = null;

                // Must run before the summed rubrics, which resolve their items only against
                // entries already in the list. The cancellation flag is not checked between the
                // two calls.
                GetSimpleParams(_grandlivre, ref MyAccountList, _idtypedocument);
                GetComplexParams(_grandlivre, ref MyAccountList, _idtypedocument);

                return MyAccountList;
            }

            #endregion
            // ...........      Fonctions Principales
        }

        /// <summary>
        /// Balance source for GetSimpleParams. On first lookup it runs grouped queries for the year
        /// and caches debit and credit per account code in valmontlist.
        /// </summary>
        private class CAccessCompteValeur : CAccessDataDBXSQL
        {
            private int annee;
            /// <summary>
            /// Set only after a full load, so a load that throws leaves it false and the next
            /// lookup tries again.
            /// </summary>
            bool retrieved;
            bool isconsolidate;
            /// <summary>
            /// One entry per account code returned by the grouped query, plus an added "142" entry
            /// in some years. It stays null when the query returns no rows outside those years.
            /// </summary>
            List<CValMontantGL> valmontlist;

            internal CAccessCompteValeur(DataBaseIGE _dbitype, InfosConnectIGE _datadb, int _annee, bool _isconsolidate)
            : base(_dbitype, _datadb)
            {
                annee = _annee;
                retrieved = false;
                valmontlist = null;
                isconsolidate = _isconsolidate;
            }

            /// <summary>
            /// Fills the two ref arguments with the cached balance of _coderub, or with 0 and 0
            /// when the code is unknown or nothing was loaded.
            /// </summary>
            internal void GetSoldeRubrique(string _coderub, ref decimal _valeursolded, ref decimal _valeursoldec)
            {
                if (!retrieved)
                {
                    GetAllTheSolde();
                }
                // Find returns the first entry with this code.
                CValMontantGL valmont = (valmontlist == null) ? null : valmontlist.Find((CValMontantGL rvml)
                        => (rvml.Code == _coderub));

                decimal valeurSolD = (decimal)0.00;
                decimal valeurSolC = (decimal)0.00;

                if (valmont != null)
                {
                    valeurSolD = valmont.MontantValeurD;
                    valeurSolC = valmont.MontantValeurC;
                }

                _valeursolded = valeurSolD;
                _valeursoldec = valeurSolC;
            }

            /// <summary>
            /// Loads all account balances for the year. Between 2013 and 2019 it first sums the
            /// class 6 and 7 balances and then substitutes these sums for account 142.
            /// </summary>
            private void GetAllTheSolde()
            {
                if (retrieved)
                {
                    return;
                }

                // Accession
                string request = "";
                OleDbDataReader myReader;
                OleDbConnection MyConnectionSVL = TheNewConnection();
                MyConnectionSVL.Open();

                // Both sums stay 0 outside 2013–2019, or when the SUM columns come back null.
                decimal valResS6 = (decimal)0.00;
                decimal valResC7 = (decimal)0.00;
                // The result totals are computed only for 2013 to 2019, the years in which they
                // stand in for account 142; from 2020 on, 142 keeps its own balance.
                if (annee >= 2013 & annee <= 2019)
                {
                    if (!isconsolidate)
                    {
                        // Non-consolidated mode sums SOLDE only, joined on SO.CodePC.
                        request = "SELECT SUM(SO.MontantD) AS SumResultatD, SUM(SO.MontantC) AS SumResultatC "
                        + "FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) WHERE (SO.Annee = " + annee + ") AND       (PC.NumClasse IN (6, 7)) AND       (SO.CodePeriode IN (0, 255, 256)) ";
                    }
                    else
                    {
                        // Consolidated mode stacks SOLDE and SLDCPT_CSD rows with UNION ALL before
                        // summing, so the totals include both tables; this variant joins on
                        // SO.IdftPC.
                        request = "SELECT SUM(AA.MontantD) AS SumResultatD, SUM(AA.MontantC) AS SumResultatC " +
                                  "FROM (" +
                                  "        SELECT SO.MontantD, SO.MontantC" +
                                  "        FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                                  "        WHERE (SO.Annee = " + annee + ") AND " +
                                  "                 (PC.NumClasse IN (6, 7)) AND " +
                                  "                   (SO.CodePeriode IN (0, 255, 256))" +
                                  "        UNION ALL " +
                                  "        SELECT SO.MontantD, SO.MontantC" +
                                  "        FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                                  "        WHERE (SO.Annee = " + annee + ") AND " +
                                  "              (PC.NumClasse IN (6, 7)) AND " +
                                  "              (SO.CodePeriode IN (0, 255, 256))" +
                                  "      ) AS AA  ";
                    }
                    OleDbCommand myCommand = new OleDbCommand(request, MyConnectionSVL);
                    myReader = myCommand.ExecuteReader();
                    // The aggregate returns a single row. When no rows match, its columns are null
                    // and the sums keep 0.
                    if (myReader.Read())
                    {
                        try
                        {
                            if (!myReader.IsDBNull(0))
                            {
                                // Sums are read as double and converted to decimal, so the cached
                                // amounts carry the precision of a double.
                                valResS6 = (decimal) myReader.GetDouble(0);
                            }
                            if (!myReader.IsDBNull(1))
                            {
                                valResC7 = (decimal)myReader.GetDouble(1);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }

                    myReader.Close();
                }

                bool bYaLesol = false;
                // Gets one row per CodePCN with summed debit and credit for the year. The codes
                // 95, 96 and 97 are excluded.
                if (!isconsolidate)
                {
                    request = "SELECT PC.CodePCN, SUM(SO.MontantD) AS SumValeurD, SUM(SO.MontantC) AS SumValeurC "
                    + " FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) "
                    + "WHERE (SO.Annee = " + annee + ") AND "
                    + "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) "
                    + "GROUP BY PC.CodePCN ";
                }
                else
                {
                    request = "SELECT AA.CodePCN, SUM(AA.MontantD) AS SumValeurD, SUM(AA.MontantC) AS SumValeurC " +
                              " FROM (" +
                              "         SELECT PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                              "         FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                              "        WHERE (SO.Annee = " + annee + ") AND " +
                              "              (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97'))" +
                              "        UNION ALL " +
                              "         SELECT PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                              "         FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                              "        WHERE (SO.Annee = " + annee + ") AND " +
                              "              (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97'))" +
                              "      ) AS AA  " +
                              "GROUP BY AA.CodePCN ";
                }

                OleDbCommand MyCommand = new OleDbCommand(request, MyConnectionSVL);
                myReader = MyCommand.ExecuteReader();
                // Each grouped row becomes one CValMontantGL entry, with nulls read as an empty
                // code or 0.
                while (myReader.Read())
                {
                    try
                    {
                        string sCodePCN = "";
                        decimal valeurSolD = (decimal)0.00;
                        decimal valeurSolC = (decimal)0.00;

                        if (!myReader.IsDBNull(0))
                        {
                            sCodePCN = myReader.GetString(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            valeurSolD = (decimal) myReader.GetDouble(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            valeurSolC = (decimal)myReader.GetDouble(2);
                        }

                        // From 2013 to 2019, account 142 takes the class 6 and class 7 totals in
                        // place of its own balances, so its debit is the sum of debits of classes 6
                        // and 7 and its credit the sum of their credits.
                        if (sCodePCN == "142" & annee >= 2013 & annee <= 2019)
                        {
                            bYaLesol = true;
                            valeurSolD = valResS6;
                            valeurSolC = valResC7;
                        }

                        if (valmontlist == null)
                        {
                            valmontlist = new List<CValMontantGL>();
                        }
                        // Duplicate codes are not merged, so a later lookup sees only the first.
                        valmontlist.Add(new CValMontantGL(sCodePCN, valeurSolD, valeurSolC));
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                myReader.Close();
                // If the grouped query had no row for 142 in 2013–2019, an entry is added with the
                // class 6 and 7 sums, so a lookup of 142 still gets them.
                if (annee >= 2013 && annee <= 2019 && !bYaLesol)
                {
                    bYaLesol = true;
                    if (valmontlist == null)
                    {
                        valmontlist = new List<CValMontantGL>();
                    }
                    valmontlist.Add(new CValMontantGL("142", valResS6, valResC7));
                }
                MyConnectionSVL.Close();

                // Marks the cache as loaded, so every later GetSoldeRubrique call only searches
                // the list.
                retrieved = true;
            }
        }

        /// <summary>
        /// The single worker that every GetAccountList call uses.
        /// </summary>
        CAccessCompteElement MyAccessCompteElement;

        /// <summary>
        /// The Access file holds the chart and rubric definitions, and the database type and
        /// connection info locate the balances. The year and consolidation flag apply to both.
        /// </summary>
        internal CAccessGrandLivre(string _fileaccessmdb, DataBaseIGE _dbitype, InfosConnectIGE _datadb, int _annee, bool _isconsolidate)
        {
            MyAccessCompteElement = new CAccessCompteElement(_fileaccessmdb, _annee, _isconsolidate, _dbitype, _datadb);
        }

        /// <summary>
        /// Each call reruns both loaders and builds a new list. Balances are reused from the first
        /// load.
        /// </summary>
        internal List<CRubriqueGL> GetAccountList(CGrandLivre _grandlivre)
        {
            return (MyAccessCompteElement.GetAccountList(_grandlivre));
        }
    }

}
