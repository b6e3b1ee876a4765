/*
 * Drives the CMakeFileCDF_CAN background worker the way a caller would and reads back what it
 * writes. Params builds the worker's arguments from the public settings fields and from the
 * database's mode, connections, folder and parameter file. Run then starts the worker and blocks
 * until the completion handler signals or two minutes pass. Progress percentages are gathered
 * under a lock, and the completion arguments are kept in Completed. Xml and Fields read the file
 * at Dest, so they need a finished run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using eCDFObjects.SqlData;

namespace eCDFObjects.Tests
{
    /// <summary>
    /// Runs CMakeFileCDF_CAN as a caller does, with the settings of a Databases, and reads the
    /// file it writes.
    /// </summary>
    public class Generation
    {
        public static readonly XNamespace Ns = "http://www.ctie.etat.lu/2011/ecdf";

        /// <summary>
        /// Read only when Params builds the arguments, so a test changes these before Run; Annee
        /// also sets both period dates, e.g. 2024 gives 1/1/2024 to 31/12/2024.
        /// </summary>
        public int Annee = 2024;
        public int TypeBL = 1, TypePP = 1;
        public bool Bilan = true, ProfitPerte = true, GrandLivre = true;
        public bool Reference, Consolide;
        public ECategorisationEntreprise Categorie = ECategorisationEntreprise.eceGrandeEntreprise;

        /// <summary>
        /// Assigned by the completion handler; stays null until a run has finished.
        /// </summary>
        public RunWorkerCompletedEventArgs Completed;
        /// <summary>
        /// Added to from the ProgressChanged handler, so every reader locks it as the handler does.
        /// </summary>
        public readonly List<int> Progress = new List<int>();
        public readonly string Dest, Temp;
        private readonly Databases db;

        public Generation(Databases _db)
        {
            db = _db;
            Dest = Path.Combine(_db.Folder, "ecdf.xml");
            Temp = Path.Combine(_db.Folder, "ecdf.tmp");
        }

        public CParamsCDF_CAN Params()
        {
            InfosContribuable agent;
            agent.NumeroMAT = "20001234567";
            agent.NumeroRCS = "B12345";
            agent.NumeroTVA = "LU12345678";
            InfosContribuable declarant;
            declarant.NumeroMAT = "19991234567";
            declarant.NumeroRCS = "B99999";
            declarant.NumeroTVA = "LU87654321";
            // The fixed reference, agent, declarant, text and count passed here are what
            // MakeFileTests finds in the file; for example, the text's CRLF comes out as a space
            // in field 2385 and the 12 appears in field 2939.
            return new CParamsCDF_CAN(new CAccessPeriodeItem(Annee, 1, new DateTime(Annee, 1, 1)),
                new CAccessPeriodeItem(Annee, 1, new DateTime(Annee, 12, 31)), db.Mode, db.Commun, db.Dossier,
                Annee, 1, 1, TypeBL, TypePP, Bilan, ProfitPerte, GrandLivre, db.ParamFile, Dest, Temp,
                "AGT20250101", agent, declarant, "FR", "EUR", "Ligne 1\r\nligne 2", 12, Reference, Categorie, Consolide);
        }

        /// <summary>
        /// Starts the worker; _started runs right after RunWorkerAsync, _progress on each report.
        /// </summary>
        public CMakeFileCDF_CAN Run(Action<CMakeFileCDF_CAN> _started = null, Action<CMakeFileCDF_CAN> _progress = null)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            CMakeFileCDF_CAN worker = new CMakeFileCDF_CAN();
            // Both handlers are attached before RunWorkerAsync so that no report or completion can
            // be raised unobserved.
            worker.ProgressChanged += (s, e) =>
            {
                lock (Progress) { Progress.Add(e.ProgressPercentage); }
                if (_progress != null) { _progress(worker); }
            };
            // Completed is assigned before Set, so it is filled once WaitOne returns.
            worker.RunWorkerCompleted += (s, e) => { Completed = e; done.Set(); };
            worker.RunWorkerAsync(Params());
            // Runs after the worker has started; CancelLeavesNoFile uses it to call CancelAsync.
            if (_started != null) { _started(worker); }
            // The two-minute cap turns a worker that never completes into a TimeoutException
            // instead of a test that never ends.
            if (!done.WaitOne(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("La génération ne s'est pas terminée.");
            }
            return worker;
        }

        /// <summary>
        /// Runs the job, checks that it succeeded, and returns the errors of its result.
        /// </summary>
        public string[] Errors()
        {
            Run();
            if (Completed.Error != null)
            {
                throw new Exception("Échec : " + Completed.Error.Message);
            }
            // A null result becomes an empty array, so a clean run yields no errors.
            return (string[])Completed.Result ?? new string[0];
        }

        public XDocument Xml()
        {
            return XDocument.Load(Dest);
        }

        /// <summary>
        /// The fields of the Declaration of a type, by id.
        /// </summary>
        public Dictionary<string, string> Fields(string _type)
        {
            // Single throws unless exactly one Declaration has that type, and ToDictionary throws
            // on a repeated field id.
            XElement declaration = Xml().Descendants(Ns + "Declaration").Single(d => (string)d.Attribute("type") == _type);
            return declaration.Element(Ns + "FormData").Elements().ToDictionary(f => (string)f.Attribute("id"), f => f.Value);
        }
    }
}
