/*
 * Reads --name value options, lists the company files from the common database, and points the
 * company's connection at the one GetDbDossier returns. It then prints that company's settings and
 * fiscal years, builds the annual-accounts file for the year asked on a background worker, and
 * waits for it. The common settings are filled once and copied into the company's, which changes
 * only the folder in file mode or the database name in server mode. Exit code 0 means the file was
 * written, possibly with error lines printed. Exit code 1 means the worker failed, and 2 that the
 * year is not a fiscal year of the company.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using eCDFObjects;
using eCDFObjects.SqlData;

namespace eCDFExample
{
    /// <summary>
    /// The caller's part: lists the company files, shows the settings of one company, then builds
    /// its annual-accounts file. Settings come from the command line, as --name value pairs:
    ///   --mode fichier --analyse Compta.wdd --commun FOLDER
    ///   --mode serveur --serveur HOST --port 3306 --login USER --passe PASSWORD --base DATABASE
    ///   --parametres FILE --societe CODE --annee YEAR --bilan 1..3 --pp 1..3 --sortie FILE
    ///   [--parties bpg] [--consolide] [--references] [--categorie 0..4] [--langue 1..3]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                // A name takes the next argument as its value, unless it is the last argument or
                // the next one also starts with "--"; in those cases it is a flag stored as "1".
                // For "--consolide --annee 2024", consolide becomes "1" and annee "2024". The
                // dashes are trimmed from the key, and a repeated name keeps its last value.
                bool drapeau = (i + 1 == args.Length) || args[i + 1].StartsWith("--");
                options[args[i].TrimStart('-')] = drapeau ? "1" : args[++i];
            }
            Func<string, string, string> option = (nom, defaut) => options.ContainsKey(nom) ? options[nom] : defaut;

            // The common database, then the company's, which GetDbDossier locates.
            DataBaseIGE mode = option("mode", "fichier") == "serveur" ? DataBaseIGE.dbiHfSqlCltSrvr : DataBaseIGE.dbiHfSqlClassic;
            InfosConnectIGE commun = new InfosConnectIGE();
            commun.LeFichAnaWDD = option("analyse", "Compta.wdd");
            commun.ChemnDossier = option("commun", "");
            commun.NomServeurBD = option("serveur", "localhost");
            commun.NumeroPortBD = option("port", "3306");
            commun.LoginSurLaBD = option("login", "");
            commun.PasseSurLaBD = option("passe", "");
            commun.NomBDDossier = option("base", "");

            CAccessDossier dossiers = new CAccessDossier(mode, commun);
            Console.WriteLine("Dossiers : " + string.Join(", ", dossiers.DossierList ?? new string[0]));
            string societe = option("societe", "");
            // InfosConnectIGE is a struct, so this is a copy: changing the company's folder or
            // database name below leaves commun pointing at the common database.
            InfosConnectIGE donnees = commun;
            // GetDbDossier's answer is used as the company's folder in file mode and as its
            // database name in server mode.
            if (mode == DataBaseIGE.dbiHfSqlClassic)
            {
                donnees.ChemnDossier = dossiers.GetDbDossier(societe);
            }
            else
            {
                donnees.NomBDDossier = dossiers.GetDbDossier(societe);
            }

            int langue = int.Parse(option("langue", "1"));
            CAccessParams prm = new CAccessParams(langue, mode, commun, donnees);
            Console.WriteLine("Société : {0} ({1}, {2}, {3}), {4}, {5}", prm.NomSociete, prm.Matricule, prm.RegistreCom, prm.NumeroTVA, prm.Adr1Societe, prm.Adr2Societe);
            Console.WriteLine("Mandataire : {0}, {1}, {2}, préfixe {3}", prm.AgentNumMat, prm.AgentNumRCS, prm.AgentNumTVA, prm.AgentPrefix);
            // A null list of years counts as none, and each year's start and end dates are read at
            // that year's position.
            int[] exercices = prm.ExerciceList ?? new int[0];
            for (int i = 0; i < exercices.Length; i++)
            {
                Console.WriteLine("Exercice {0} : du {1} au {2}", exercices[i], prm.DateDebutList[i], prm.DateFinalList[i]);
            }
            Console.WriteLine("Types : " + string.Join(", ", (object[])prm.TypeDocumentList));
            Console.WriteLine("Catégories : " + string.Join(", ", (object[])prm.CategorieDocsList));
            Console.WriteLine("Langues : " + string.Join(", ", (object[])prm.LangueDocumentList));

            int annee = int.Parse(option("annee", "0"));
            // With the default "0", or a year not in the list, the program stops with exit code 2.
            int index = Array.IndexOf(exercices, annee);
            if (index < 0)
            {
                Console.Error.WriteLine("Exercice {0} introuvable.", annee);
                return 2;
            }
            // Declared without new, so C# requires all three fields to be set before the struct is
            // passed on.
            InfosContribuable agent;
            agent.NumeroMAT = prm.AgentNumMat;
            agent.NumeroRCS = prm.AgentNumRCS;
            agent.NumeroTVA = prm.AgentNumTVA;
            InfosContribuable declarant;
            declarant.NumeroMAT = prm.Matricule;
            declarant.NumeroRCS = prm.RegistreCom;
            declarant.NumeroTVA = prm.NumeroTVA;
            string parties = option("parties", "bpg");
            string sortie = option("sortie", "ecdf.xml");
            // Each letter of --parties switches on one part, so "bp" leaves out the third. The
            // temporary file is the output name plus ".tmp", and the identifier is the agent
            // prefix plus the current time. References and consolidation are on whenever their
            // name was passed.
            CParamsCDF_CAN cdfparams = new CParamsCDF_CAN(prm.DateDebutList[index], prm.DateFinalList[index], mode, commun, donnees,
                annee, langue, 1, int.Parse(option("bilan", "1")), int.Parse(option("pp", "1")),
                parties.Contains("b"), parties.Contains("p"), parties.Contains("g"), option("parametres", ""), sortie, sortie + ".tmp",
                prm.AgentPrefix + DateTime.Now.ToString("yyyyMMddHHmmss"), agent, declarant, prm.CodeLangueDefaut, prm.CodeDevise, "",
                prm.NbreEmployes, options.ContainsKey("references"), (ECategorisationEntreprise)int.Parse(option("categorie", "0")),
                options.ContainsKey("consolide"));

            // RunWorkerAsync returns at once, so Main blocks on this event until the completed
            // handler has stored the result and set it.
            ManualResetEvent fini = new ManualResetEvent(false);
            RunWorkerCompletedEventArgs resultat = null;
            CMakeFileCDF_CAN worker = new CMakeFileCDF_CAN();
            worker.ProgressChanged += (s, e) => Console.Write("\r{0} %", e.ProgressPercentage);
            worker.RunWorkerCompleted += (s, e) => { resultat = e; fini.Set(); };
            worker.RunWorkerAsync(cdfparams);
            fini.WaitOne();
            Console.WriteLine();

            // Error is checked first because reading Result after the worker threw raises an
            // exception.
            if (resultat.Error != null)
            {
                Console.Error.WriteLine("Échec : " + resultat.Error.Message);
                return 1;
            }
            // A successful run may still return messages as a string array; null means there are
            // none.
            foreach (string erreur in (string[])resultat.Result ?? new string[0])
            {
                Console.WriteLine("Erreur : " + erreur);
            }
            Console.WriteLine("Fichier écrit : " + sortie);
            return 0;
        }
    }
}
