/*
 * Builds an eCDF declaration XML file for annual accounts and coordinates the helpers that supply
 * its parts. Settings come from makecdffiles.eCDFParams_CAN through read-only properties.
 * CDFBuildDocument has the balance-sheet (bilan), profit-and-loss (profitperte) and general-ledger
 * (grandlivre) helpers load their data. CDFCreateDocument opens the shared XmlTextWriter and
 * writes the header and declarer. It then has each selected helper emit its element and ends with
 * a mapping table built from the field mappings gathered through AddMappingInfos. The helpers
 * receive this instance, and every CDFXML* write does nothing while the writer field is null,
 * which is the case outside CDFCreateDocument.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using eCDFObjects.SqlData;

namespace eCDFObjects.Data
{
    class CFileCDF_CAN
    {
        #region Private Members

        /// <summary>
        /// Owner of the run: it holds the parameters, the progress gauge, the error list and the
        /// cancel flag, and every property below reads through it.
        /// </summary>
        private CMakeFileCDF_CAN makecdffiles;
        /// <summary>
        /// bilan and profitperte are both CBilanPP; they differ only in the document type string
        /// and codes each receives in CDFBuildDocument and CDFCreateDocument.
        /// </summary>
        private CBilanPP bilan;
        private CBilanPP profitperte;
        private CGrandLivre grandlivre;

        /// <summary>
        /// Set only inside CDFCreateDocument and reset to null in its finally block, so write calls
        /// made before or after that window are silently skipped.
        /// </summary>
        private XmlTextWriter eCDFXmlTextWriter;

        /// <summary>
        /// Both lists are created lazily by AddMappingInfos and stay null when no mapping was added
        /// for that side; CreateMappingTableXML counts a null list as zero entries.
        /// </summary>
        private List<InfosFieldMapping> FieldsMappingListBL;
        private List<InfosFieldMapping> FieldsMappingListPP;

        #endregion
        #region Public ReadOnly Properties
        internal bool IsCancelled
        {
            get
            {
                // Checked between the steps of CDFCreateDocument and CDFBuildDocument, so a cancel
                // takes effect only at those points and not in the middle of a helper's work.
                return makecdffiles.HasCancelled;
            }
        }

        private string FileReference
        {
            get { return makecdffiles.eCDFParams_CAN.FileReference; }
        }
        private string eCDFFileVersion
        {

            // Constant written into the header element eCDFFileVersion.
            get { return "2.0"; }
        }
        private string Interface
        {
            get { return "CIGL3"; }
        }
        private string AgentNumMat
        {
            get { return makecdffiles.eCDFParams_CAN.L_Agent.NumeroMAT; }
        }
        private string AgentNumRCS
        {
            get { return makecdffiles.eCDFParams_CAN.L_Agent.NumeroRCS; }
        }
        private string AgentNumTVA
        {
            get { return makecdffiles.eCDFParams_CAN.L_Agent.NumeroTVA; }
        }
        private string DeclarantNumMat
        {
            get { return makecdffiles.eCDFParams_CAN.LeDeclarant.NumeroMAT; }
        }
        private string DeclarantNumRCS
        {
            get { return makecdffiles.eCDFParams_CAN.LeDeclarant.NumeroRCS; }
        }
        private string DeclarantNumTVA
        {
            get { return makecdffiles.eCDFParams_CAN.LeDeclarant.NumeroTVA; }
        }
        private string CodeLangue
        {
            get { return makecdffiles.eCDFParams_CAN.CodeLangue; }
        }
        private int Exercice
        {
            get { return makecdffiles.eCDFParams_CAN.Exercice; }
        }
        private bool IsConsolidate
        {
            get { return makecdffiles.eCDFParams_CAN.IsConsolidate; }
        }
        private DateTime DateDebutExercice
        {
            get { return makecdffiles.eCDFParams_CAN.DateDebut; }
        }
        private DateTime DateFinalExercice
        {
            get { return makecdffiles.eCDFParams_CAN.DateFinal; }
        }
        private string CodeDevise
        {
            get { return makecdffiles.eCDFParams_CAN.CodeDevise; }
        }
        private int NbreEmployes
        {
            get { return makecdffiles.eCDFParams_CAN.NbreEmployes; }
        }
        private string CommentaireGL
        {
            get
            {
                string Lecommentaire;
                string Use;
                Lecommentaire = makecdffiles.eCDFParams_CAN.CommentaireGL.Trim();
                // Joins the lines into one. The text is trimmed, split on CRLF, LF or CR, joined
                // with single spaces and trimmed again. Example: "Line one\r\nLine two\n" trims to
                // "Line one\r\nLine two" and becomes "Line one Line two". Blank lines leave double
                // spaces: "a\n\nb" splits into "a", "" and "b" and gives "a  b".
                Use = String.Join(" ", (Regex.Split(Lecommentaire, @"(?:\r\n|\n|\r)"))).Trim();
                return Use;
            }
        }
        private ETypeDocumentCDF_CAN TypeDocumentBL
        {
            get { return makecdffiles.eCDFParams_CAN.TypeDocumentCdfCAN_BL; }
        }
        private ETypeDocumentCDF_CAN TypeDocumentPP
        {
            get { return makecdffiles.eCDFParams_CAN.TypeDocumentCdfCAN_PP; }
        }
        #endregion
        #region Private ReadOnly Properties
        private int IDConfigPCN
        {
            get { return makecdffiles.eCDFParams_CAN.IDConfigPCN; }
        }
        private int IDTypeDocumentBL
        {
            get { return makecdffiles.eCDFParams_CAN.IDTypeDocumentBL; }
        }
        private int IDTypeDocumentPP
        {
            get { return makecdffiles.eCDFParams_CAN.IDTypeDocumentPP; }
        }
        private ECategorisationEntreprise eceCategorisation
        {
            get { return makecdffiles.eCDFParams_CAN.eceCategorisation; }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Each helper receives this instance, which gives it the internal write, progress, error
        /// and mapping methods of this class.
        /// </summary>
        internal CFileCDF_CAN(CMakeFileCDF_CAN _makecdffiles)
        {
            bilan = new CBilanPP(this);
            makecdffiles = _makecdffiles;
            profitperte = new CBilanPP(this);
            grandlivre = new CGrandLivre(this);
        }
        #endregion
        #region Internal Methods
        internal void UpdateJauge(int _value)
        {
            // Forwards a progress amount to the owner's gauge; the false flag is passed through
            // unchanged.
            makecdffiles.AddValue(_value, false);
        }
        internal void AddErrorMessage(string _error)
        {
            makecdffiles.AddErrorInList(_error);
        }
        /// <summary>
        /// Collects one field mapping for the custom mapping table. Entries with an empty FieldId
        /// are ignored. CA_BILAN and CA_BILANABR go to the BL list and CA_COMPP and CA_COMPPABR to
        /// the PP list. Any other type string, the SOPARFI ones included, is dropped. Duplicates
        /// are appended as they come, and the order of arrival is the order written.
        /// </summary>
        internal void AddMappingInfos(string _typedecl, InfosFieldMapping _ifmparametre)
        {
            if (_ifmparametre.FieldId != "")
            {
                if (_typedecl == "CA_BILAN" | _typedecl == "CA_BILANABR" | _typedecl == "CA_COMPP" | _typedecl == "CA_COMPPABR")
                {
                    if (_typedecl == "CA_BILAN" | _typedecl == "CA_BILANABR")
                    {
                        if (FieldsMappingListBL == null)
                        {
                            FieldsMappingListBL = new List<InfosFieldMapping>();
                        }
                        FieldsMappingListBL.Add(_ifmparametre);
                    }
                    else
                    {
                        if (FieldsMappingListPP == null)
                        {
                            FieldsMappingListPP = new List<InfosFieldMapping>();
                        }

                        FieldsMappingListPP.Add(_ifmparametre);
                    }
                }
            }
        }
        internal void CancelWorkAction()
        {
            makecdffiles.CancelWork();
        }

        /// <summary>
        /// Opens an element that the caller must later close with CDFXMLWriteEndElement.
        /// </summary>
        internal void CDFXMLWriteStartElement(string _balisename)
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteStartElement(_balisename);
            }
        }
        /// <summary>
        /// Opens an element and writes its three attributes in the order given; the caller closes
        /// it.
        /// </summary>
        internal void CDFXMLWriteStartElement(string _balisename, string _attributname1, string _attributvalue1,
                                            string _attributname2, string _attributvalue2,
                                            string _attributname3, string _attributvalue3)
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteStartElement(_balisename);
                eCDFXmlTextWriter.WriteAttributeString(_attributname1, _attributvalue1);
                eCDFXmlTextWriter.WriteAttributeString(_attributname2, _attributvalue2);
                eCDFXmlTextWriter.WriteAttributeString(_attributname3, _attributvalue3);
            }
        }

        /// <summary>
        /// Core writer for one &lt;name id="..."&gt; element with text. When the value has any of
        /// the five special characters, the value is escaped by hand and written with WriteRaw.
        /// Otherwise WriteString is used and the writer does its own escaping. Example: "A&lt;B"
        /// becomes "A&amp;lt;B" written raw, while "AB" goes through WriteString.
        /// </summary>
        private void CDFXMLWriteElementID(string _balisename, string _attributvalue, string _strbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteStartElement(_balisename);
                eCDFXmlTextWriter.WriteAttributeString("id", _attributvalue);
                Boolean strBolisreplaced;
                string other;
                strBolisreplaced = false;
                other = _strbalisevalue;
                // & must be replaced first. If it came later, the & inside the entities produced
                // below would be escaped a second time, so "<" would end up as "&amp;lt;".
                if (other.IndexOf("&") != -1)
                {
                    // The flag records that at least one replacement happened, which selects the
                    // raw write at the end.
                    if (!(strBolisreplaced))
                    {
                        strBolisreplaced = true;
                    }
                    other = other.Replace("&", "&amp;");
                }

                if (other.IndexOf("<") != -1)
                {
                    if (!(strBolisreplaced))
                    {
                        strBolisreplaced = true;
                    }
                    other = other.Replace("<", "&lt;");
                }
                if (other.IndexOf(">") != -1)
                {
                    if (!(strBolisreplaced))
                    {
                        strBolisreplaced = true;
                    }
                    other = other.Replace(">", "&gt;");
                }

                if (other.IndexOf("'") != -1)
                {
                    if (!(strBolisreplaced))
                    {
                        strBolisreplaced = true;
                    }
                    other = other.Replace("'", "&apos;");
                }
                if (other.IndexOf('"') != -1)
                {
                    if (!(strBolisreplaced))
                    {
                        strBolisreplaced = true;
                    }
                    other = other.Replace(('"').ToString(), "&quot;");
                }

                // The raw branch writes the hand-escaped text as is, so it must already be valid
                // XML text; the other branch passes the untouched value to WriteString.
                if (strBolisreplaced)
                {
                    eCDFXmlTextWriter.WriteRaw(other);
                }
                else
                {
                    eCDFXmlTextWriter.WriteString(_strbalisevalue);
                }
                eCDFXmlTextWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a Choice element whose text is "1" for true and "0" for false.
        /// </summary>
        internal void CDFXMLWriteElementID(string _attributvalue, bool _boolbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                string strbalisevalue;
                if (_boolbalisevalue)
                {
                    strbalisevalue = "1";
                }
                else
                {
                    strbalisevalue = "0";
                }

                CDFXMLWriteElementID("Choice", _attributvalue, strbalisevalue);
            }
        }
        /// <summary>
        /// Writes a string as a TextField element with the given id.
        /// </summary>
        internal void CDFXMLWriteElementID(string _attributvalue, string _strbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                CDFXMLWriteElementID("TextField", _attributvalue, _strbalisevalue);
            }
        }
        internal void CDFXMLWriteElementID(string _attributvalue, DateTime _dtebalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                String _strbalisevalue;
                // DateTime.MinValue is treated as "no date" and written as an empty TextField.
                if (_dtebalisevalue == DateTime.MinValue)
                {
                    _strbalisevalue = "";
                }
                else
                {
                    // Dates use the day/month/year form with slashes whatever the culture, for
                    // example 31/12/2021.
                    _strbalisevalue = String.Format("{0:dd'/'MM'/'yyyy}", _dtebalisevalue);
                }
                CDFXMLWriteElementID("TextField", _attributvalue, _strbalisevalue);
            }
        }
        /// <summary>
        /// Writes a NumericField rounded to two decimals, with a comma as the decimal mark and no
        /// thousands grouping. Example: 1234.5 formats as "1234.50" under a culture that uses a
        /// dot, and then becomes "1234,50". Under a culture that already uses a comma, the Replace
        /// changes nothing.
        /// </summary>
        internal void CDFXMLWriteElementID(string _attributvalue, double _dblbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                string strbalisevalue;
                strbalisevalue = String.Format("{0:0.00}", _dblbalisevalue);
                strbalisevalue = strbalisevalue.Replace(".", ",");
                CDFXMLWriteElementID("NumericField", _attributvalue, strbalisevalue);
            }
        }
        /// <summary>
        /// Same two-decimal, comma-mark form as the double overload. There is no writer check here,
        /// but the private core writer skips the write when no document is open.
        /// </summary>
        internal void CDFXMLWriteElementID(string _attributvalue, decimal _decbalisevalue)
        {
            {
                string strbalisevalue;
                strbalisevalue = String.Format("{0:0.00}", _decbalisevalue);
                strbalisevalue = strbalisevalue.Replace(".", ",");
                CDFXMLWriteElementID("NumericField", _attributvalue, strbalisevalue);
            }
        }
        /// <summary>
        /// Writes an integer NumericField with no decimals and no grouping, for example 12345 as
        /// "12345".
        /// </summary>
        internal void CDFXMLWriteElementID(string _attributvalue, int _decbalisevalue)
        {
            {
                string strbalisevalue;
                strbalisevalue = String.Format("{0:0}", _decbalisevalue);
                CDFXMLWriteElementID("NumericField", _attributvalue, strbalisevalue);
            }
        }

        internal void CDFXMLWriteElement(string _balisename, string _strbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                // WriteElementString escapes the value itself, unlike the raw path of the private
                // writer.
                eCDFXmlTextWriter.WriteElementString(_balisename, _strbalisevalue);
            }
        }
        internal void CDFXMLWriteElement(string _balisename, int _intbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                string strbalisevalue;
                // Converts the number to text and reuses the string overload.
                strbalisevalue = System.Convert.ToString(_intbalisevalue);
                CDFXMLWriteElement(_balisename, strbalisevalue);
            }
        }

        /// <summary>
        /// Closes the innermost open element, so each call must pair with an earlier start.
        /// </summary>
        internal void CDFXMLWriteEndElement()
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteEndElement();
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Writes the file reference, the format version, the interface code and an Agent block
        /// holding the agent's three identification numbers. It is called just after the root
        /// element opens.
        /// </summary>
        private void CreateHeaderXMLElement()
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteElementString("FileReference", FileReference);
                eCDFXmlTextWriter.WriteElementString("eCDFFileVersion", eCDFFileVersion);
                eCDFXmlTextWriter.WriteElementString("Interface", Interface);
                eCDFXmlTextWriter.WriteStartElement("Agent");
                eCDFXmlTextWriter.WriteElementString("MatrNbr", AgentNumMat);
                eCDFXmlTextWriter.WriteElementString("RCSNbr", AgentNumRCS);
                eCDFXmlTextWriter.WriteElementString("VATNbr", AgentNumTVA);
                eCDFXmlTextWriter.WriteEndElement();
            }
        }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Writes the whole file. It opens the writer in UTF-8 with indentation, then writes the
        /// namespaced root, the header, and Declarations containing Declarer. Inside Declarer, each
        /// part selected by the IsMake* flags is written, followed by the mapping table. The
        /// elements are then closed in reverse order. A failure removes the partly written file,
        /// and the writer is always closed.
        /// </summary>
        internal void CDFCreateDocument(string _xmlfilename)
        {
            // Stays true unless an exception is caught; only a false value makes the finally block
            // delete the output file.
            Boolean blraz;
            blraz = true;
            try
            {
                eCDFXmlTextWriter = new XmlTextWriter(_xmlfilename, System.Text.Encoding.UTF8);
                eCDFXmlTextWriter.Formatting = Formatting.Indented;
                eCDFXmlTextWriter.WriteStartDocument();
                eCDFXmlTextWriter.WriteStartElement("eCDFDeclarations", "http://www.ctie.etat.lu/2011/ecdf");
                CreateHeaderXMLElement();
                eCDFXmlTextWriter.WriteStartElement("Declarations");
                eCDFXmlTextWriter.WriteStartElement("Declarer");
                eCDFXmlTextWriter.WriteElementString("MatrNbr", DeclarantNumMat);
                eCDFXmlTextWriter.WriteElementString("RCSNbr", DeclarantNumRCS);
                eCDFXmlTextWriter.WriteElementString("VATNbr", DeclarantNumTVA);

                // DeclarationGroup is opened only when Exercice is at least 2020 and the
                // categorisation is not eceDispenseBLPP. The closing step further down and
                // CreateMappingTableXML test the same condition, so all three must stay identical
                // or the elements will not nest correctly.
                if (Exercice >= 2020)
                {
                    if (eceCategorisation != ECategorisationEntreprise.eceDispenseBLPP)
                    {
                        eCDFXmlTextWriter.WriteStartElement("DeclarationGroup");
                    }
                }
                // A cancel returns at once. The finally block still flushes and closes the writer,
                // and because blraz stays true the unfinished file is kept.
                if (IsCancelled) return;
                string strbaliseTypeDocumentBL;
                strbaliseTypeDocumentBL = "";
                // The type string picks the balance-sheet variant. If TypeDocumentBL matches none
                // of the three cases, the empty string is passed on.
                if (makecdffiles.eCDFParams_CAN.IsMakeRubriqueBL)
                {
                    switch (TypeDocumentBL)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            strbaliseTypeDocumentBL = "CA_BILAN";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            strbaliseTypeDocumentBL = "CA_BILANABR";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            strbaliseTypeDocumentBL = "CA_BILANSOPARFI";
                            break;
                    }

                    bilan.CDFCreateXMLElement(strbaliseTypeDocumentBL, CodeLangue, Exercice, DateDebutExercice, DateFinalExercice, CodeDevise);
                }
                if (IsCancelled) return;
                string strbaliseTypeDocumentPP;

                strbaliseTypeDocumentPP = "";
                // Same selection for profit and loss. The chosen string is also needed later for
                // the mapping table's second TargetForm.
                if (makecdffiles.eCDFParams_CAN.IsMakeRubriquePP)
                {
                    switch (TypeDocumentPP)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            strbaliseTypeDocumentPP = "CA_COMPP";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            strbaliseTypeDocumentPP = "CA_COMPPABR";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            strbaliseTypeDocumentPP = "CA_COMPPSOPARFI";
                            break;
                    }
                    profitperte.CDFCreateXMLElement(strbaliseTypeDocumentPP, CodeLangue, Exercice, DateDebutExercice, DateFinalExercice, CodeDevise);
                }
                if (IsCancelled) return;

                if (makecdffiles.eCDFParams_CAN.IsMakeGrandLivre)
                {
                    // The ledger part receives the categorisation and both document types along
                    // with the exercise data and the flattened comment.
                    grandlivre.CDFCreateXMLElement(CodeLangue, Exercice, DateDebutExercice, DateFinalExercice, CodeDevise, CommentaireGL, NbreEmployes, eceCategorisation, TypeDocumentBL, TypeDocumentPP);
                }


                // The type strings keep their empty value when a part was not selected, and they
                // still become the TargetForm type attributes.
                CreateMappingTableXML(strbaliseTypeDocumentBL, strbaliseTypeDocumentPP);

                if (Exercice >= 2020)
                {
                    if (eceCategorisation != ECategorisationEntreprise.eceDispenseBLPP)
                    {
                        eCDFXmlTextWriter.WriteEndElement();
                    }
                }
                // Closes Declarer; the next call closes Declarations, and WriteEndDocument closes
                // the root and any element still open.
                eCDFXmlTextWriter.WriteEndElement();
                eCDFXmlTextWriter.WriteEndElement();
                eCDFXmlTextWriter.WriteEndDocument();
            }
            catch (Exception ex)
            {
                // Marks the run as failed so the finally block deletes the file, then rethrows
                // with only the original message.
                blraz = false;
                throw new Exception(ex.Message);
            }
            finally
            {
                // Flushes and closes the file, then clears the field so later CDFXML* calls write
                // nothing.
                if (eCDFXmlTextWriter != null)
                {
                    eCDFXmlTextWriter.Flush();
                    eCDFXmlTextWriter.Close();
                }
                eCDFXmlTextWriter = null;
                // An error while deleting the failed file is only printed to the console, so the
                // exception from the try block is still the one that propagates.
                if ((!blraz) && File.Exists(_xmlfilename))
                {
                    try
                    {
                        File.Delete(_xmlfilename);
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }

        }
        /// <summary>
        /// Writes the MappingTable element, only under the same year and categorisation condition
        /// that opened DeclarationGroup. With no collected mappings it writes an empty standard
        /// table. Otherwise it writes a custom table with two TargetForm elements, balance sheet
        /// then profit and loss. Each holds one Mapping per collected field and one PcnAccount per
        /// account pair.
        /// </summary>
        private void CreateMappingTableXML(string _typedeclarationbl, string _typedeclarationpp)
        {
            if (eCDFXmlTextWriter != null)
            {
                if (Exercice >= 2020)
                {
                    if (eceCategorisation != ECategorisationEntreprise.eceDispenseBLPP)
                    {
                        int nbrerubriquebl;
                        int nbrerubriquepp;
                        nbrerubriquebl = 0;
                        if (FieldsMappingListBL != null)
                        {
                            nbrerubriquebl = FieldsMappingListBL.Count;
                        }
                        nbrerubriquepp = 0;
                        if (FieldsMappingListPP != null)
                        {
                            nbrerubriquepp = FieldsMappingListPP.Count;
                        }

                        // Both counts are zero when the lists are null or empty, which gives
                        // <MappingTable mapping="standard"/> with no children.
                        if ((nbrerubriquebl == 0 & nbrerubriquepp == 0))
                        {
                            eCDFXmlTextWriter.WriteStartElement("MappingTable");
                            eCDFXmlTextWriter.WriteAttributeString("mapping", "standard");
                            eCDFXmlTextWriter.WriteEndElement();
                        }
                        else
                        {

                            string modelanneeprec;

                            // The model attribute is "2" only when Exercice is exactly 2020 and
                            // "1" for any later year, for example 2021.
                            if (Exercice == 2020)
                            {
                                modelanneeprec = "2";
                            }
                            else
                            {
                                modelanneeprec = "1";
                            }

                            eCDFXmlTextWriter.WriteStartElement("MappingTable");
                            eCDFXmlTextWriter.WriteAttributeString("mapping", "custom");
                            // The BL TargetForm is written even when its list is empty; only its
                            // Mapping children are skipped. Its type is empty when no balance
                            // sheet was selected.
                            CDFXMLWriteStartElement("TargetForm", "type", _typedeclarationbl, "year", Exercice.ToString(), "model", modelanneeprec);
                            if (nbrerubriquebl > 0)
                            {
                                {
                                    #region Création trame nodes
                                    foreach (InfosFieldMapping ifmparametre in FieldsMappingListBL)
                                    {
                                        eCDFXmlTextWriter.WriteStartElement("Mapping");
                                        eCDFXmlTextWriter.WriteAttributeString("fieldId", ifmparametre.FieldId);
                                        if (ifmparametre.AccountMapList != null)
                                        {
                                            if (ifmparametre.AccountMapList.Count > 0)
                                            {

                                                {
                                                    foreach (InfosAccountMapping iamparametre in ifmparametre.AccountMapList)
                                                    {
                                                        eCDFXmlTextWriter.WriteStartElement("PcnAccount");
                                                        eCDFXmlTextWriter.WriteAttributeString("debitId", iamparametre.DebitId);
                                                        eCDFXmlTextWriter.WriteAttributeString("creditId", iamparametre.CreditId);
                                                        eCDFXmlTextWriter.WriteEndElement();
                                                    }
                                                }
                                            }
                                        }
                                        // Closes the Mapping element; each PcnAccount inside it
                                        // carries one debitId and creditId pair.
                                        eCDFXmlTextWriter.WriteEndElement();
                                    }
                                    #endregion
                                }
                            }
                            // Closes the BL TargetForm before the PP one opens, so the two stay
                            // siblings.
                            eCDFXmlTextWriter.WriteEndElement();
                            CDFXMLWriteStartElement("TargetForm", "type", _typedeclarationpp, "year", Exercice.ToString(), "model", modelanneeprec);
                            if (nbrerubriquepp > 0)
                            {
                                {
                                    #region Création trame nodes
                                    foreach (InfosFieldMapping ifmparametre in FieldsMappingListPP)
                                    {
                                        eCDFXmlTextWriter.WriteStartElement("Mapping");
                                        eCDFXmlTextWriter.WriteAttributeString("fieldId", ifmparametre.FieldId);
                                        if (ifmparametre.AccountMapList != null)
                                        {
                                            if (ifmparametre.AccountMapList.Count > 0)
                                            {

                                                {
                                                    foreach (InfosAccountMapping iamparametre in ifmparametre.AccountMapList)
                                                    {
                                                        eCDFXmlTextWriter.WriteStartElement("PcnAccount");
                                                        eCDFXmlTextWriter.WriteAttributeString("debitId", iamparametre.DebitId);
                                                        eCDFXmlTextWriter.WriteAttributeString("creditId", iamparametre.CreditId);
                                                        eCDFXmlTextWriter.WriteEndElement();
                                                    }
                                                }
                                            }
                                        }
                                        eCDFXmlTextWriter.WriteEndElement();
                                    }
                                    #endregion
                                }
                            }
                            // Closes the PP TargetForm; the next call closes MappingTable.
                            eCDFXmlTextWriter.WriteEndElement();
                            eCDFXmlTextWriter.WriteEndElement();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads the data for each selected part by calling its helper's CDFBuildXMLElement.
        /// Balance-sheet variants get the codes 1 to 3 and profit-and-loss variants the codes 4 to
        /// 6, with the matching type string. An unmatched type leaves the code at 0 and the string
        /// empty. When the conditions hold, it then shows the reference form for the collected
        /// rubrics.
        /// </summary>
        internal void CDFBuildDocument(string _fileaccessmdb, DataBaseIGE _dbitype, InfosConnectIGE _icicomminfos, InfosConnectIGE _icidatainfos)
        {
            try
            {
                int typedocument;
                string strtypedocument;
                // Becomes true once a balance sheet or a profit-and-loss part has been built, and
                // gates the reference dialog at the end.
                bool blrubforminit = false;

                if (IsCancelled)
                    return;

                if (makecdffiles.eCDFParams_CAN.IsMakeRubriqueBL)
                {
                    typedocument = 0;
                    strtypedocument = "";

                    switch (TypeDocumentBL)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            typedocument = 1;
                            strtypedocument = "CA_BILAN";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            typedocument = 2;
                            strtypedocument = "CA_BILANABR";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            typedocument = 3;
                            strtypedocument = "CA_BILANSOPARFI";
                            break;
                    }

                    // Passes the PCN configuration id, the balance-sheet document type id and the
                    // consolidation flag together with the connection details.
                    bilan.CDFBuildXMLElement(_fileaccessmdb, _dbitype, _icidatainfos, _icicomminfos, strtypedocument, Exercice, typedocument, IDConfigPCN, IDTypeDocumentBL, IsConsolidate);

                    if (!blrubforminit)
                        blrubforminit = true;
                }

                if (IsCancelled) return;

                if (makecdffiles.eCDFParams_CAN.IsMakeRubriquePP)
                {
                    typedocument = 0;
                    strtypedocument = "";

                    switch (TypeDocumentPP)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            typedocument = 4;
                            strtypedocument = "CA_COMPP";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            typedocument = 5;
                            strtypedocument = "CA_COMPPABR";
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            typedocument = 6;
                            strtypedocument = "CA_COMPPSOPARFI";
                            break;
                    }

                    profitperte.CDFBuildXMLElement(_fileaccessmdb, _dbitype, _icidatainfos, _icicomminfos, strtypedocument, Exercice, typedocument, IDConfigPCN, IDTypeDocumentPP, IsConsolidate);

                    if (!blrubforminit)
                        blrubforminit = true;
                }

                if (IsCancelled) return;

                if (makecdffiles.eCDFParams_CAN.IsMakeGrandLivre)
                {
                    // The ledger needs neither a type code nor a configuration id, only the
                    // connections, the exercise and the consolidation flag.
                    grandlivre.CDFBuildXMLElement(_fileaccessmdb, _dbitype, _icidatainfos, Exercice, IsConsolidate);
                }

                // The dialog opens only when Exercice is above 2011, a BL or PP part was built,
                // and IsAjoutReference is set. It gets both helpers' rubric lists, including the
                // one from a helper that was not built in this run, and ShowDialog blocks until
                // the user closes it.
                if ((Exercice > 2011) & (blrubforminit == true) && (makecdffiles.eCDFParams_CAN.IsAjoutReference))
                {
                    AddReferForm CANformadd = new AddReferForm(bilan.RubricList, profitperte.RubricList);

                    CANformadd.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                // Rethrows with only the message of the caught exception, for both the helpers'
                // failures and the dialog's.
                throw new System.Exception(ex.Message);
            }
            return;
        }
        #endregion
    }
}
