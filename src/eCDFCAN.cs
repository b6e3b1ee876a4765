/*
 * Builds an XML document on a background thread and reports progress as a percentage.
 * CMakeFileCDF_CAN receives a CParamsCDF_CAN as the DoWork argument and first sizes the progress
 * range from CAccessLengthData. It then has CFileCDF_CAN, which is handed this worker, build the
 * document and write it to a temporary file, and finally moves that file to the destination path.
 * Cancellation requests are copied into DoWorkEventArgs.Cancel by CancelWork, and each step checks
 * that flag before it runs. Error messages accumulate in the parameter object's string array,
 * which becomes the worker's Result.
 */
using System;
using System.IO;

using System.ComponentModel;

using eCDFObjects;
using eCDFObjects.Data;

using eCDFObjects.SqlData;

namespace eCDFObjects
{
	#region CMakeFileCDF_CAN OBJECT

    public class CMakeFileCDF_CAN : BackgroundWorker
    {
        #region Private fields

        /// <summary>
        /// Running count of processed items. It is reset to 0 at the start of every run and is
        /// never pushed past nbdonneesmax by AddValue.
        /// </summary>
        private int nbdonneespos;
        /// <summary>
        /// Total item count taken from CAccessLengthData.NombreDonnees. When it is zero, AddValue
        /// always reports 0 percent.
        /// </summary>
        private int nbdonneesmax;
        /// <summary>
        /// Parameters of the current run. The field is set from e.Argument and set back to null in
        /// the finally block, so AddErrorInList only records errors while a run is in progress.
        /// </summary>
        internal CParamsCDF_CAN eCDFParams_CAN;
        /// <summary>
        /// Keeps the current run's event args so that CancelWork and HasCancelled can reach Cancel
        /// from outside the handler. The field is not cleared afterwards, so HasCancelled keeps the
        /// last run's state.
        /// </summary>
        private DoWorkEventArgs myeventcancel;
        #endregion

        #region Internal properties

        /// <summary>
        /// Returns false until a run has stored its event args.
        /// </summary>
        internal bool HasCancelled
        {
            get
            {
                if (myeventcancel == null)
                {
                    return false;
                }
                else
                {
                    return myeventcancel.Cancel;
                }
            }
        }
        #endregion

        /// <summary>
        /// ReportProgress needs WorkerReportsProgress to be true, and CancelAsync needs
        /// WorkerSupportsCancellation. Callers start work with RunWorkerAsync and a CParamsCDF_CAN
        /// argument, which the handler casts.
        /// </summary>
        public CMakeFileCDF_CAN()
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += makecdfworker_DoWork;
        }

        #region Internal methods

        /// <summary>
        /// Each call first turns a pending cancellation into e.Cancel, then advances the position
        /// by _value, capped at the maximum. For example, with max 200 and position 0,
        /// AddValue(5,false) gives position 5 and reports 500/200 = 2 percent, because integer
        /// division truncates.
        /// </summary>
        internal void AddValue(int _value, bool _laststand)
        {
            CancelWork();
            if (nbdonneespos < nbdonneesmax)
            {
                nbdonneespos += _value;
                if (nbdonneespos > nbdonneesmax)
                {
                    nbdonneespos = nbdonneesmax;
                }
            }
            // The last step forces the position to the maximum so the final report is exactly 100,
            // even when the increments did not add up to the total.
            if ((_laststand) && (nbdonneespos != nbdonneesmax))
            {
                nbdonneespos = nbdonneesmax;
            }
            System.Threading.Thread.Sleep(10);
            int Value = 0;
            // Avoids division by zero when there are no items to count.
            if (nbdonneesmax != 0)
            {
                Value = (nbdonneespos * 100) / nbdonneesmax;
            }
            ReportProgress(Value);
        }
        /// <summary>
        /// Forwards to the parameter object. Errors are dropped when no run is in progress.
        /// </summary>
        internal void AddErrorInList(string _error)
        {
            if (eCDFParams_CAN != null)
            {
                eCDFParams_CAN.AddErrorInList(_error);
            }
        }
        /// <summary>
        /// Has no effect before the first run stores its event args. Once Cancel is set, the
        /// remaining steps in DoWork are skipped by their !e.Cancel checks.
        /// </summary>
        internal void CancelWork()
        {
            if (CancellationPending)
            {
                if (myeventcancel != null)
                {
                    myeventcancel.Cancel = true;
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// _withexception decides whether a failed delete is rethrown as a new Exception carrying
        /// only the message, or swallowed. Cleanup paths pass false so that a delete error cannot
        /// replace the error being handled.
        /// </summary>
        private void DeleteXMLBuildFilename(bool _withexception, String _filename)
        {
            try
            {
                if (File.Exists(_filename))
                {
                    File.Delete(_filename);
                }
            }
            catch (Exception e)
            {
                if (_withexception)
                {
                    throw new Exception(e.Message);
                }
            }
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Runs four steps: count items (+5), build (+6), write the temp file (+3), then move it to
        /// the destination (+6, forced to 100 percent). Each step is skipped once cancellation has
        /// been flagged.
        /// </summary>
        private void makecdfworker_DoWork(object sender, DoWorkEventArgs e)
        {
            nbdonneespos = 0;
            CFileCDF_CAN aCFileCDF_CAN = null;
            eCDFParams_CAN = (CParamsCDF_CAN)e.Argument;
            try
            {
                // Stored before any work starts, so CancelWork called during CFileCDF_CAN
                // construction or the later steps can already set Cancel.
                myeventcancel = e;
                aCFileCDF_CAN = new CFileCDF_CAN(this);

                if (!e.Cancel)
                {
                    // Reading TypeDocumentCdfCAN_BL and TypeDocumentCdfCAN_PP here throws for ids
                    // outside 1 to 3, and the catch block turns that into a failed run.
                    CAccessLengthData acld = new CAccessLengthData(eCDFParams_CAN.FileAccessMDB, eCDFParams_CAN.Exercice, eCDFParams_CAN.TypeDocumentCdfCAN_BL, eCDFParams_CAN.TypeDocumentCdfCAN_PP, eCDFParams_CAN.IsMakeRubriqueBL, eCDFParams_CAN.IsMakeRubriquePP, eCDFParams_CAN.IsMakeGrandLivre);
                    nbdonneesmax = acld.NombreDonnees; ;
                    AddValue(5,false);
                }
                if (!e.Cancel)
                {
                    aCFileCDF_CAN.CDFBuildDocument(eCDFParams_CAN.FileAccessMDB, eCDFParams_CAN.DbiTypeOfDb, eCDFParams_CAN.IciInfoOfComm, eCDFParams_CAN.IciInfoOfData);
                    AddValue(6,false);
                }
                if (!e.Cancel)
                {
                    aCFileCDF_CAN.CDFCreateDocument(eCDFParams_CAN.XMLFileNameTemp);
                    AddValue(3,false);
                }
                if (!e.Cancel)
                {
                    // Paths are compared after trimming and lowercasing, so "C:\Out\a.xml " and
                    // "c:\out\a.xml" count as the same file and no copy is done.
                    if (eCDFParams_CAN.XMLFileNameDest.Trim().ToLower() != eCDFParams_CAN.XMLFileNameTemp.Trim().ToLower())
                    {
                        // The destination is deleted first because File.Copy without the overwrite
                        // flag throws when the target exists. A failure here propagates to the
                        // catch block.
                        DeleteXMLBuildFilename(true,eCDFParams_CAN.XMLFileNameDest);
                        File.Copy(eCDFParams_CAN.XMLFileNameTemp,eCDFParams_CAN.XMLFileNameDest);
                        DeleteXMLBuildFilename(true,eCDFParams_CAN.XMLFileNameTemp);
                    }
                    AddValue(6, true);
                }
                // Result is null when no error was recorded. If the run was cancelled, reading
                // RunWorkerCompletedEventArgs.Result throws, so callers should check Cancelled
                // first.
                e.Result = eCDFParams_CAN.ErrorsList;
            }
            catch (Exception ex)
            {
                // On any failure both files are removed, with delete errors ignored. The run is
                // then marked cancelled, and the error is rethrown so BackgroundWorker passes it
                // to RunWorkerCompleted as Error.
                DeleteXMLBuildFilename(false, eCDFParams_CAN.XMLFileNameDest);
                DeleteXMLBuildFilename(false, eCDFParams_CAN.XMLFileNameTemp);
                e.Cancel = true;
                throw new Exception(ex.Message);
            }
            finally
            {
                // Removes the temp file whenever it differs from the destination, including after
                // cancellation. After a successful move it is already gone, and the File.Exists
                // check makes this a no-op.
                if (eCDFParams_CAN.XMLFileNameDest.Trim().ToLower() != eCDFParams_CAN.XMLFileNameTemp.Trim().ToLower())
                {
                        DeleteXMLBuildFilename(false,eCDFParams_CAN.XMLFileNameTemp);
                }
                aCFileCDF_CAN = null;
                // After this, AddErrorInList calls from CFileCDF_CAN no longer record anything
                // until the next run.
                eCDFParams_CAN = null;
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Holds the run's settings as passed to the constructor. Only the error list changes
    /// afterwards.
    /// </summary>
    public class CParamsCDF_CAN
    {
        #region Private fields

        private int exercice;
        private int idlangueaff;
        private int idconfigpcn;
        private int nbreemployes;
        private InfosContribuable lagent;
        private string codelangue;
        private string codedevise;
        private bool isconsolidate;
        /// <summary>
        /// Stays null until the first error is added, so readers must allow for null.
        /// </summary>
        private String[] errorslist;
        private string filereference;
        private string commentairegl;

        private string fileaccessmdb;
        private int idtypedocumentbl;
        private int idtypedocumentpp;
        private bool isajoutreference;

        private bool ismakerubriquebl;
        private bool ismakerubriquepp;
        private bool ismakegrandlivre;

        private string xmlfilenamedest;
        private string xmlfilenametemp;

        private DataBaseIGE dbitypeofdb;
        private eCDFObjects.SqlData.InfosContribuable ledeclarant;
        private eCDFObjects.SqlData.InfosConnectIGE iciinfosofcomm;
        private eCDFObjects.SqlData.InfosConnectIGE iciinfosofdata;

        private eCDFObjects.SqlData.CAccessPeriodeItem apidatedebut;
        private eCDFObjects.SqlData.CAccessPeriodeItem apidatefinal;
        private eCDFObjects.SqlData.ECategorisationEntreprise ececateg;
        #endregion

        #region Internal properties

        internal int Exercice
        {
            get
            {
                return exercice;
            }
        }
        internal string CodeDevise
        {
            get
            {
                return codedevise;
            }
        }
        internal int NbreEmployes
        {
            get
            {
                return nbreemployes;
            }
        }
        internal string CodeLangue
        {
            get
            {
                return codelangue;
            }
        }
        internal String[] ErrorsList
        {
            get
            {
                return errorslist;
            }
        }
        internal int IDLangueAff
        {
            get
            {
                return idlangueaff;
            }
        }
        internal int IDConfigPCN
        {
            get
            {
                return idconfigpcn;
            }
        }
        internal bool IsAjoutReference
        {
            get
            {
                return isajoutreference;
            }
        }
        internal int IDTypeDocumentBL
        {
            get
            {
                return idtypedocumentbl;
            }
        }
        internal int IDTypeDocumentPP
        {
            get
            {
                return idtypedocumentpp;
            }
        }
        /// <summary>
        /// Maps the stored id to the enum: 1 complet, 2 abrégé, 3 soparfi. Any other value, such as
        /// 0, throws on every read, not at construction.
        /// </summary>
        internal ETypeDocumentCDF_CAN TypeDocumentCdfCAN_BL
        {
            get
            {
                ETypeDocumentCDF_CAN ecanreturn;

                switch (idtypedocumentbl)
                {
                    case 1: // complet
                        ecanreturn = ETypeDocumentCDF_CAN.ecanDocumentComplet;
                        break;
                    case 2: // abrege
                        ecanreturn = ETypeDocumentCDF_CAN.ecanDocumentAbrege;
                        break;
                    case 3: // soparfi
                        ecanreturn = ETypeDocumentCDF_CAN.ecanDocumentSoParFi;
                        break;
                    default:
                        throw new Exception("Le type de document (complet, abrégé, ...) n'a pas été défini!!!");
                }
                return ecanreturn;
            }
        }
        /// <summary>
        /// Same mapping and exception rule as the BL property, applied to idtypedocumentpp.
        /// </summary>
        internal ETypeDocumentCDF_CAN TypeDocumentCdfCAN_PP
        {
            get
            {
                ETypeDocumentCDF_CAN ecanreturn;

                switch (idtypedocumentpp)
                {
                    case 1: // complet
                        ecanreturn = ETypeDocumentCDF_CAN.ecanDocumentComplet;
                        break;
                    case 2: // abrege
                        ecanreturn = ETypeDocumentCDF_CAN.ecanDocumentAbrege;
                        break;
                    case 3: // soparfi
                        ecanreturn = ETypeDocumentCDF_CAN.ecanDocumentSoParFi;
                        break;
                    default:
                        throw new Exception("Le type de document (complet, abrégé, ...) n'a pas été défini!!!");
                }
                return ecanreturn;
            }
        }
        /// <summary>
        /// The period getters dereference the stored period items directly, so a null item throws
        /// when the property is read.
        /// </summary>
        internal int CodePeriodeDebut
        {
            get
            {
                return apidatedebut.CodePeriode;
            }
        }
        internal DateTime DateDebut
        {
            get
            {
                return apidatedebut.DateValeur;
            }
        }
        internal int CodePeriodeFinal
        {
            get
            {
                return apidatefinal.CodePeriode;
            }
        }
        internal DateTime DateFinal
        {
            get
            {
                return apidatefinal.DateValeur;
            }
        }
        internal bool IsConsolidate
        {
            get
            {
                return isconsolidate;
            }
        }
        internal bool IsMakeRubriqueBL
        {
            get
            {
                return ismakerubriquebl;
            }
        }
        internal bool IsMakeRubriquePP
        {
            get
            {
                return ismakerubriquepp;
            }
        }
        internal bool IsMakeGrandLivre
        {
            get
            {
                return ismakegrandlivre;
            }
        }
        internal DataBaseIGE DbiTypeOfDb
        {
            get
            {
                return dbitypeofdb;
            }
        }
        internal InfosConnectIGE IciInfoOfComm
        {
            get
            {
                return iciinfosofcomm;
            }
        }
        internal InfosConnectIGE IciInfoOfData
        {
            get
            {
                return iciinfosofdata;
            }
        }
        internal string FileAccessMDB
        {
            get
            {
                return fileaccessmdb;
            }
        }
        internal string XMLFileNameDest
        {
            get
            {
                return xmlfilenamedest;
            }
        }
        internal string XMLFileNameTemp
        {
            get
            {
                return xmlfilenametemp;
            }
        }
        internal InfosContribuable L_Agent
        {
            get
            {
                return lagent;
            }
        }
        internal string FileReference
        {
            get
            {
                return filereference;
            }
        }
        internal string CommentaireGL
        {
            get
            {
                return commentairegl;
            }
        }
        internal InfosContribuable LeDeclarant
        {
            get
            {
                return ledeclarant;
            }
        }
        internal ECategorisationEntreprise eceCategorisation
        {
            get
            {
                return ececateg;
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Grows the array by one element per call. For example, null becomes length 1 with the
        /// message stored at index 0, and length 2 becomes length 3 with the message at index 2.
        /// Duplicate messages are kept, and each call copies the whole array.
        /// </summary>
        internal void AddErrorInList(string _error)
        {
            int arraylength = 0;
            if (errorslist == null)
            {
                arraylength++;
                errorslist = new String[arraylength];
            }
            else
            {
                arraylength = (errorslist.Length) + 1;
                Array.Resize(ref errorslist, arraylength);
            }
            errorslist[arraylength - 1] = _error;
        }
        #endregion

        #region Public constructor

        /// <summary>
        /// Stores every argument as given, without validation, and starts with no errors. Document
        /// type ids are only checked when their enum properties are read.
        /// </summary>
        public CParamsCDF_CAN(eCDFObjects.SqlData.CAccessPeriodeItem _apidatedebut, eCDFObjects.SqlData.CAccessPeriodeItem _apidatefinal, DataBaseIGE _dbitypeofdb, eCDFObjects.SqlData.InfosConnectIGE _iciinfoscomm, eCDFObjects.SqlData.InfosConnectIGE _iciinfosdata, int _exercice, int _idlangueaff, int _idconfigpcn, int _idtypedocumentbl, int _idtypedocumentpp, bool _ismakerubbl, bool _ismakerubpp, bool _ismakegrndl, string _fileaccessmdb, string _xmlfilenamedest, string _xmlfilenametemp, string _filereference, eCDFObjects.SqlData.InfosContribuable _lagent, eCDFObjects.SqlData.InfosContribuable _ledeclarant, string _codelangue, string _codedevise, string _commentairegl, int _nbreemployes, bool _isajoutreference, eCDFObjects.SqlData.ECategorisationEntreprise _ececategorisation, bool _isconsolidate)
        {
            lagent = _lagent;
            errorslist = null;
            exercice = _exercice;
            codelangue = _codelangue;
            codedevise = _codedevise;
            idlangueaff = _idlangueaff;
            dbitypeofdb = _dbitypeofdb;
            idconfigpcn = _idconfigpcn;
            ledeclarant = _ledeclarant;
            apidatedebut = _apidatedebut;
            apidatefinal = _apidatefinal;
            nbreemployes = _nbreemployes;
            ececateg = _ececategorisation;
            isconsolidate = _isconsolidate;
            iciinfosofcomm = _iciinfoscomm;
            iciinfosofdata = _iciinfosdata;
            fileaccessmdb = _fileaccessmdb;
            filereference = _filereference;
            commentairegl = _commentairegl;
            ismakerubriquebl = _ismakerubbl;
            ismakerubriquepp = _ismakerubpp;
            ismakegrandlivre = _ismakegrndl;
            xmlfilenamedest = _xmlfilenamedest;
            xmlfilenametemp = _xmlfilenametemp;
            idtypedocumentbl = _idtypedocumentbl;
            idtypedocumentpp = _idtypedocumentpp;
            isajoutreference = _isajoutreference;
        }
        #endregion
    }

    #endregion
}
