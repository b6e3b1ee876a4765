/*
 * Gathers in one object the parameters used to build documents. Agent identifiers come from a
 * CAccessParamsAgent on one connection, and company and fiscal-year data from a
 * CAccessParamsDossier on another. Each reader queries its database on first use and keeps the
 * result, so the first property that touches a reader opens its connection. The document type,
 * category and language lists are built in memory, with labels in the language chosen by idlangue.
 * Codes 1, 2 and 3 give French, German and English labels; any other code makes those three list
 * properties throw.
 */
namespace eCDFObjects.SqlData {
    using System;
    
    
    public class CAccessParams {
        
        /// <summary>
        /// Read only by the three list properties; the database readers do not use it.
        /// </summary>
        private int idlangue;
        
        private CAccessParamsAgent MyParamsAgent;
        
        private CAccessParamsDossier MyParamsDossier;
        
        /// <summary>
        /// The three lists start null and are filled on the first read of their property.
        /// </summary>
        private CTypeDocumentItem[] typedocumentlist;
        
        private CLangueDocumentItem[] languedocumentlist;
        
        private CCategorieDocumentItem[] categoriedocslist;
        
        /// <summary>
        /// _commdb feeds the agent reader and _datadb the company reader; both use the same
        /// database kind. Nothing is queried here.
        /// </summary>
        public CAccessParams(int _idlangue, DataBaseIGE _dbitype, InfosConnectIGE _commdb, InfosConnectIGE _datadb) {
            idlangue = _idlangue;
            MyParamsAgent = new CAccessParamsAgent(_dbitype, _commdb);
            MyParamsDossier = new CAccessParamsDossier(_dbitype, _datadb);
        }
        
        /// <summary>
        /// Matricule and NumeroTVA are passed through untrimmed, unlike most text properties here.
        /// </summary>
        public string Matricule {
            get {
                return MyParamsDossier.Matricule;
            }
        }
        
        public string NumeroTVA {
            get {
                return MyParamsDossier.NumeroTVA;
            }
        }
        
        /// <summary>
        /// The dossier reader already trims this value, so trimming again leaves it unchanged.
        /// </summary>
        public string NomSociete {
            get {
                return MyParamsDossier.NomSociete.Trim();
            }
        }

        public int NbreEmployes {
            get {
                return MyParamsDossier.NbreEmployes;
            }
        }

        /// <summary>
        /// The dossier reader stores CodeDevise, RegistreCom and both address lines untrimmed, so
        /// the trim happens here.
        /// </summary>
        public string CodeDevise {
            get {
                return MyParamsDossier.CodeDevise.Trim();
            }
        }
        
        public string RegistreCom {
            get {
                return MyParamsDossier.RegistreCom.Trim();
            }
        }

        public string Adr1Societe {
            get {
                return MyParamsDossier.Adr1Societe.Trim();
            }
        }
        
        public string Adr2Societe {
            get {
                return MyParamsDossier.Adr2Societe.Trim();
            }
        }
        
        /// <summary>
        /// The agent reader presets its values to empty strings, so with no row in PARAMS_INTRASTAT
        /// these return empty strings.
        /// </summary>
        public string AgentNumMat {
            get {
                return MyParamsAgent.AgentNumMat.Trim();
            }
        }
        
        public string AgentNumRCS {
            get {
                return MyParamsAgent.AgentNumRCS.Trim();
            }
        }
        
        public string AgentNumTVA {
            get {
                return MyParamsAgent.AgentNumTVA.Trim();
            }
        }
        
        public string AgentPrefix {
            get {
                return MyParamsAgent.AgentPrefix.Trim();
            }
        }
        
        /// <summary>
        /// Yields FR, DE or EN, as mapped by the dossier reader from the company's numeric language
        /// code.
        /// </summary>
        public string CodeLangueDefaut {
            get {
                return MyParamsDossier.CodeLangue.Trim();
            }
        }
        
        /// <summary>
        /// Returns the reader's stored array itself, so changes made by a caller show up in later
        /// reads. It is null when no fiscal year qualifies.
        /// </summary>
        public int[] ExerciceList {
            get {
                return MyParamsDossier.ExerciceList;
            }
        }
        
        /// <summary>
        /// Start dates and end dates come as parallel arrays with one item per fiscal year, in the
        /// same year order as ExerciceList.
        /// </summary>
        public CAccessPeriodeItem[] DateDebutList {
            get {
                return MyParamsDossier.DateDebutList;
            }
        }
        
        public CAccessPeriodeItem[] DateFinalList {
            get {
                return MyParamsDossier.DateFinalList;
            }
        }
        
        /// <summary>
        /// Built once per instance on the first read; later reads return the same array.
        /// </summary>
        public CTypeDocumentItem[] TypeDocumentList {
            get {
                if ((typedocumentlist == null)) {
                    typedocumentlist = new CTypeDocumentItem[10];
                    // An unsupported language throws and leaves nothing stored, so later reads
                    // throw too.
                    switch (idlangue) {
                        // Slot order is the same in every language, so an index picks the same
                        // type whatever the labels.
                        case 1:
                            // Each item is (id, category id, label). Ids 1 and 2 appear in both
                            // categories, so only the pair identifies a type. Category 1 holds the
                            // annual account forms and category 2 the VAT forms, matching the
                            // CategorieDocsList ids.
                            typedocumentlist[0] = new CTypeDocumentItem(1, 1, "Complet");
                            typedocumentlist[1] = new CTypeDocumentItem(2, 1, "Abrégé");
                            typedocumentlist[2] = new CTypeDocumentItem(1, 2, "Déclaration mensuelle");
                            typedocumentlist[3] = new CTypeDocumentItem(2, 2, "Déclaration trimestrielle");
                            typedocumentlist[4] = new CTypeDocumentItem(3, 2, "Déclaration annuelle");
                            typedocumentlist[5] = new CTypeDocumentItem(4, 2, "Déclaration annuelle simplifiée");
                            typedocumentlist[6] = new CTypeDocumentItem(5, 2, "Etat récapitulatif (livraisons) mensuel");
                            typedocumentlist[7] = new CTypeDocumentItem(6, 2, "Etat récapitulatif (livraisons) trimestriel");
                            typedocumentlist[8] = new CTypeDocumentItem(7, 2, "Etat récapitulatif (prestations) mensuel");
                            typedocumentlist[9] = new CTypeDocumentItem(8, 2, "Etat récapitulatif (prestations) trimestriel");
                            break;
                        case 2:
                            typedocumentlist[0] = new CTypeDocumentItem(1, 1, "Vollständige");
                            typedocumentlist[1] = new CTypeDocumentItem(2, 1, "Verkürzte");
                            typedocumentlist[2] = new CTypeDocumentItem(1, 2, "Monatliche Erklärung");
                            typedocumentlist[3] = new CTypeDocumentItem(2, 2, "Vierteljährliche Erklärung");
                            typedocumentlist[4] = new CTypeDocumentItem(3, 2, "Jährliche Erklärung");
                            typedocumentlist[5] = new CTypeDocumentItem(4, 2, "Jährliche vereinfachte Erklärung");
                            typedocumentlist[6] = new CTypeDocumentItem(5, 2, "Monatliche Zusammenfassende Aufstellung (Lieferungen)");
                            typedocumentlist[7] = new CTypeDocumentItem(6, 2, "Vierteljärliche Zusammenfassende Aufstellung (Lieferungen)");
                            typedocumentlist[8] = new CTypeDocumentItem(7, 2, "Monatliche Zusammenfassende Aufstellung (Dienstleistungen)");
                            typedocumentlist[9] = new CTypeDocumentItem(8, 2, "Vierteljärliche Zusammenfassende Aufstellung (Dienstleistungen)");
                            break;
                        case 3:
                            typedocumentlist[0] = new CTypeDocumentItem(1, 1, "Complete");
                            typedocumentlist[1] = new CTypeDocumentItem(2, 1, "Abridged");
                            typedocumentlist[2] = new CTypeDocumentItem(1, 2, "Monthly declaration");
                            typedocumentlist[3] = new CTypeDocumentItem(2, 2, "Quaterly declaration");
                            typedocumentlist[4] = new CTypeDocumentItem(3, 2, "Annual declaration");
                            typedocumentlist[5] = new CTypeDocumentItem(4, 2, "Simplified annual declaration");
                            typedocumentlist[6] = new CTypeDocumentItem(5, 2, "Monthly recapitulative statement of intracommunity of goods");
                            typedocumentlist[7] = new CTypeDocumentItem(6, 2, "Quaterly recapitulative statement of intracommunity of goods");
                            typedocumentlist[8] = new CTypeDocumentItem(7, 2, "Monthly recapitulative statement of intracommunity of services");
                            typedocumentlist[9] = new CTypeDocumentItem(8, 2, "Quaterly recapitulative statement of intracommunity of services");
                            break;
                        default:
                            typedocumentlist = null;
                            throw new System.Exception("La langue des documents comptables n\'a pas été défini!");
                    }
                }
                return typedocumentlist;
            }
        }
        
        /// <summary>
        /// Two categories: id 1 is annual accounts and id 2 is VAT. They are labelled in the chosen
        /// language and kept after the first read.
        /// </summary>
        public CCategorieDocumentItem[] CategorieDocsList {
            get {
                if ((categoriedocslist == null)) {
                    categoriedocslist = new CCategorieDocumentItem[2];
                    switch (idlangue) {
                        case 1:
                            categoriedocslist[0] = new CCategorieDocumentItem(1, "Comptes annuels");
                            categoriedocslist[1] = new CCategorieDocumentItem(2, "Taxes sur la valeur ajoutée (TVA)");
                            break;
                        case 2:
                            categoriedocslist[0] = new CCategorieDocumentItem(1, "Jahresabschluss");
                            categoriedocslist[1] = new CCategorieDocumentItem(2, "Mehrwertsteuer (MwSt.)");
                            break;
                        case 3:
                            categoriedocslist[0] = new CCategorieDocumentItem(1, "Annual accounts");
                            categoriedocslist[1] = new CCategorieDocumentItem(2, "Value Added Tax (VAT)");
                            break;
                        default:
                            // Same reset as in TypeDocumentList; without it the empty two-slot
                            // array would be kept and returned on the next read.
                            categoriedocslist = null;
                            throw new System.Exception("La langue des catégories de documents n\'a pas été défini!");
                    }
                }
                return categoriedocslist;
            }
        }
        
        /// <summary>
        /// The codes are always FR, DE and EN in that order, the same codes CodeLangueDefaut can
        /// return; only the display names follow idlangue.
        /// </summary>
        public CLangueDocumentItem[] LangueDocumentList {
            get {
                if ((languedocumentlist == null)) {
                    languedocumentlist = new CLangueDocumentItem[3];
                    switch (idlangue) {
                        case 1:
                            languedocumentlist[0] = new CLangueDocumentItem("FR", "Français");
                            languedocumentlist[1] = new CLangueDocumentItem("DE", "Allemand");
                            languedocumentlist[2] = new CLangueDocumentItem("EN", "Anglais");
                            break;
                        case 2:
                            languedocumentlist[0] = new CLangueDocumentItem("FR", "Französisch");
                            languedocumentlist[1] = new CLangueDocumentItem("DE", "Deutsch");
                            languedocumentlist[2] = new CLangueDocumentItem("EN", "Englisch");
                            break;
                        case 3:
                            languedocumentlist[0] = new CLangueDocumentItem("FR", "French");
                            languedocumentlist[1] = new CLangueDocumentItem("DE", "German");
                            languedocumentlist[2] = new CLangueDocumentItem("EN", "English");
                            break;
                        default:
                            // Same reset again, so an unsupported language never leaves an empty
                            // three-slot array stored.
                            languedocumentlist = null;
                            throw new System.Exception("La langue des documents comptables n\'a pas été défini!");
                    }
                }
                return languedocumentlist;
            }
        }
    }
}
