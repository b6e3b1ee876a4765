/*
 * Loads the company's details and its fiscal years on the first property read and keeps them for
 * the life of the instance. GetParamsList runs three queries on one connection. The first row of
 * SOCIETE supplies identity, name, address, employee count and language. Then EXERCICE_ENTETE is
 * read twice with the same filter and ORDER BY Annee: once for plain years, and once for start and
 * end dates. The three arrays therefore line up by index.
 */
namespace eCDFObjects.SqlData {
    using System;
    
    
    internal class CAccessParamsDossier : CAccessDataDBXSQL {
        
        /// <summary>
        /// Set once loading finishes; a throwing query leaves it false, so the next read reloads.
        /// </summary>
        private bool traitement;
        
        private string matricule;
        
        private string numerotva;
        
        private int nbreemployes;

        private string codelangue;

        private string nomsociete;

        private string codedevise;
        
        private string registrecom;
        
        private string adr1societe;
        
        private string adr2societe;
        
        /// <summary>
        /// Null until a qualifying fiscal year is read, and stays null when none is.
        /// </summary>
        private int[] exercicelist;
        
        private CAccessPeriodeItem[] datedebutlist;
        
        private CAccessPeriodeItem[] datefinallist;
        
        internal CAccessParamsDossier(DataBaseIGE _dbitype, InfosConnectIGE _datadb) : 
                base(_dbitype, _datadb) {
            traitement = false;
            exercicelist = null;
        }
        
        internal string Matricule {
            get {
                GetParamsList();
                return matricule;
            }
        }
        
        internal string NumeroTVA {
            get {
                GetParamsList();
                return numerotva;
            }
        }

        internal string CodeLangue {
            get {
                GetParamsList();
                return codelangue.Trim();
            }
        }

        internal string NomSociete {
            get {
                GetParamsList();
                return nomsociete.Trim();
            }
        }
        
        internal string CodeDevise {
            get {
                GetParamsList();
                return codedevise;
            }
        }

        internal int NbreEmployes {
            get {
                GetParamsList();
                return nbreemployes;
            }
        }
        
        internal string RegistreCom {
            get {
                GetParamsList();
                return registrecom;
            }
        }
        
        internal string Adr1Societe {
            get {
                GetParamsList();
                return adr1societe;
            }
        }
        
        internal string Adr2Societe {
            get {
                GetParamsList();
                return adr2societe;
            }
        }
        
        internal int[] ExerciceList {
            get {
                GetParamsList();
                return exercicelist;
            }
        }
        
        public CAccessPeriodeItem[] DateDebutList {
            get {
                GetParamsList();
                return datedebutlist;
            }
        }
        
        public CAccessPeriodeItem[] DateFinalList {
            get {
                GetParamsList();
                return datefinallist;
            }
        }
        
        private void GetParamsList() {
            if ((traitement == false)) {
                System.Data.OleDb.OleDbDataReader reader;
                System.Data.OleDb.OleDbConnection olecomm = TheNewConnection();
                olecomm.Open();
                try {
                    System.Data.OleDb.OleDbCommand commdb = new System.Data.OleDb.OleDbCommand("SELECT Matricule, NumeroTVA, Nom1, Nom2, CodeDevise, RegistreCom, Rue, " +
                            "CodePays, CodePostal, Localite, NbEmploye, CodeLangue FROM SOCIETE", olecomm);
                    reader = commdb.ExecuteReader();
                    // Only the first SOCIETE row is read. With no row, the text fields stay null
                    // and nbreemployes stays 0.
                    if (reader.Read()) {
                        matricule = reader.GetString(0);
                        numerotva = reader.GetString(1);
                        // The two name parts are joined with a space; when the second part is
                        // empty, the NomSociete getter's Trim removes the trailing space.
                        nomsociete = (reader.GetString(2) + (" " + reader.GetString(3)));
                        codedevise = reader.GetString(4);
                        registrecom = reader.GetString(5);
                        adr1societe = reader.GetString(6);
                        // Forms "CodePays-CodePostal  Localite", with a hyphen and then two spaces
                        // before the locality.
                        adr2societe = (reader.GetString(7) + ("-" + (reader.GetString(8) + ("  " + reader.GetString(9)))));
                        nbreemployes = reader.GetInt32(10);
                        // Codes 1, 2 and 3 map to FR, DE and EN; any other value falls back to FR.
                        switch (reader.GetInt32(11)) {
                            case 1:
                                codelangue = "FR";
                                break;
                            case 2:
                                codelangue = "DE";
                                break;
                            case 3:
                                codelangue = "EN";
                                break;
                            default:
                                codelangue = "FR";
                                break;
                        }
                    }
                    reader.Close();
                    // Today is passed as a date, which the query compares with Date_Debut.
                    DateTime sdate = DateTime.Today;
                    // Keeps years from 2011 onward whose start date is not after today, so a
                    // fiscal year that has not begun yet is left out.
                    commdb = new System.Data.OleDb.OleDbCommand("SELECT Annee FROM EXERCICE_ENTETE WHERE (Annee >= 2011) AND (Date_Debut <= ?) ORDER BY Annee", olecomm);
                    commdb.Parameters.AddWithValue("@Date_Debut", sdate);
                    reader = commdb.ExecuteReader();
                    int itemp = 0;
                    // The array grows by one slot per row and is created on the first row.
                    while (reader.Read()) {
                        itemp = (itemp + 1);
                        int iannee = reader.GetInt32(0);
                        if ((exercicelist == null)) {
                            exercicelist = new int[(itemp)];
                        }
                        else {
                            Array.Resize(ref exercicelist, itemp);
                        }
                        exercicelist[(itemp - 1)] = iannee;
                    }
                    reader.Close();
                    // The constant 1 fills the period column, so every item gets CodePeriode 1.
                    commdb = new System.Data.OleDb.OleDbCommand("SELECT Annee, 1 AS CodePeriode, Date_Debut, Date_Fin FROM EXERCICE_ENTETE " +
                                    "WHERE (Annee >= 2011) AND (Date_Debut <= ?) ORDER BY Annee", olecomm);
                    commdb.Parameters.AddWithValue("@Date_Debut", sdate);
                    reader = commdb.ExecuteReader();
                    itemp = 0;
                    while (reader.Read()) {
                        itemp = (itemp + 1);
                        int _annee = reader.GetInt32(0);
                        int _codeper = reader.GetInt32(1);
                        DateTime _datedbt = reader.GetDateTime(2);
                        DateTime _datefin = reader.GetDateTime(3);
                        // End dates later than now are clamped to the current moment. A year
                        // ending in December and read in March therefore ends at today's date and
                        // time of day.
                        if ((_datefin > DateTime.Now)) {
                            _datefin = DateTime.Now;
                        }
                        // Both period arrays grow by one slot per row, in step with each other.
                        if ((datedebutlist == null)) {
                            datedebutlist = new CAccessPeriodeItem[(itemp)];
                        }
                        else {
                            Array.Resize(ref datedebutlist, itemp);
                        }
                        datedebutlist[(itemp - 1)] = new CAccessPeriodeItem(_annee, _codeper, _datedbt);
                        if ((datefinallist == null)) {
                            datefinallist = new CAccessPeriodeItem[(itemp)];
                        }
                        else {
                            Array.Resize(ref datefinallist, itemp);
                        }
                        datefinallist[(itemp - 1)] = new CAccessPeriodeItem(_annee, _codeper, _datefin);
                    }
                    reader.Close();
                }
                finally {
                    olecomm.Close();
                }
            }
            traitement = true;
        }
    }
}
