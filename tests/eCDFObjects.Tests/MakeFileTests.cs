/*
 * Each test builds its own Databases, fills it through Comptabilite and the Param, Comm and Doss
 * helpers, and runs the generation through Generation. It then checks the XML written at Dest. The
 * checks cover element structure, declaration types and models, and field values with a comma
 * decimal separator and dd/MM/yyyy dates. They also cover the mapping table, rule error messages
 * in order, and the removal of both files on cancel and failure. Varied years, document types,
 * company categories, consolidation and culture show how each setting changes the output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using eCDFObjects.SqlData;
using Xunit;

namespace eCDFObjects.Tests
{
    public class MakeFileTests
    {
        private static readonly XNamespace ns = Generation.Ns;

        /// <summary>
        /// Takes alternating id and expected-value pairs; ("101", "800,00") checks that field 101
        /// exists and holds exactly that string, and an odd count fails with an index error on the
        /// last id.
        /// </summary>
        private static void AssertFields(Dictionary<string, string> _fields, params string[] _idvaleurs)
        {
            for (int i = 0; i < _idvaleurs.Length; i += 2)
            {
                Assert.True(_fields.ContainsKey(_idvaleurs[i]), "champ " + _idvaleurs[i]);
                Assert.Equal(_idvaleurs[i + 1], _fields[_idvaleurs[i]]);
            }
        }

        [Fact]
        public void WholeFileInFileMode()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                Generation gen = new Generation(db);
                gen.Run();

                Assert.Null(gen.Completed.Error);
                Assert.Null(gen.Completed.Result);
                // After a successful run, the temporary file is gone and only Dest remains.
                Assert.False(File.Exists(gen.Temp));
                // Waits up to five seconds for a report of 100 instead of checking at once,
                // because a progress handler may still be pending when the completion signal
                // releases Run.
                Assert.True(SpinWait.SpinUntil(() => { lock (gen.Progress) { return gen.Progress.Contains(100); } }, 5000));
                Assert.True(gen.Progress.Max() <= 100);

                XElement racine = gen.Xml().Root;
                Assert.Equal("AGT20250101", racine.Element(ns + "FileReference").Value);
                Assert.Equal("20001234567", racine.Element(ns + "Agent").Element(ns + "MatrNbr").Value);
                XElement declarer = racine.Element(ns + "Declarations").Element(ns + "Declarer");
                // The first three children of Declarer are the declarant's MAT, RCS and TVA
                // numbers from Params, in that order.
                Assert.Equal(new[] { "19991234567", "B99999", "LU87654321" },
                    declarer.Elements().Take(3).Select(e => e.Value));
                XElement groupe = declarer.Element(ns + "DeclarationGroup");
                // For 2024 with the large-company category, the three declarations sit inside a
                // DeclarationGroup in this order, each with model 1, and the mapping is standard.
                Assert.Equal(new[] { "CA_BILAN", "CA_COMPP", "CA_PLANCOMPTA" },
                    groupe.Elements(ns + "Declaration").Select(d => (string)d.Attribute("type")));
                Assert.All(groupe.Elements(ns + "Declaration"), d => Assert.Equal("1", (string)d.Attribute("model")));
                Assert.Equal("standard", (string)groupe.Element(ns + "MappingTable").Attribute("mapping"));

                Dictionary<string, string> bilan = gen.Fields("CA_BILAN");
                // Amounts are written with two decimals and a comma, and the period dates as
                // dd/MM/yyyy.
                AssertFields(bilan, "01", "01/01/2024", "02", "31/12/2024", "03", "EUR",
                    "101", "800,00", "102", "400,00", "151", "550,00", "152", "280,00", "201", "1350,00", "202", "680,00",
                    "301", "850,00", "302", "680,00", "303", "500,00", "321", "350,00", "322", "180,00",
                    "405", "1350,00", "406", "680,00", "435", "500,00");
                // Field 436 is left out of the file instead of being written empty.
                Assert.False(bilan.ContainsKey("436"));
                AssertFields(gen.Fields("CA_COMPP"), "603", "600,00", "604", "400,00", "637", "-50,00", "667", "400,00",
                    "668", "200,00", "669", "350,00", "670", "180,00", "701", "1000,00", "702", "600,00");
                AssertFields(gen.Fields("CA_PLANCOMPTA"), "0102", "500,00", "0119", "800,00", "1109", "650,00",
                    "1528", "1000,00", "1111", "1350,00", "1112", "1000,00", "0161", "350,00", "2257", "650,00",
                    "2958", "2000,00", "2385", "Ligne 1 ligne 2", "2939", "12", "2940", "1", "2941", "1", "2942", "1");
            }
        }

        [Fact]
        public void CustomMappingWhereTheCompanyDiffersFromTheStandard()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                // One account in place of another, and one standard account the company lacks.
                db.Param("RUBRIQUE_BILAN", 1, "A300000", "", "Autres actifs", "", "171", "172", true, Comptabilite.DC, 2011, 9999);
                db.Comm("RUBRIQUE_BILAN_PCN_DETAIL", 1, 1, "A300000", Comptabilite.Idft("40"));
                db.Param("TABLEAU_PASSAGE", 1, "A300000", "51");
                db.Param("TABLEAU_PASSAGE", 4, "PP12000", "68");
                Generation gen = new Generation(db);
                gen.Errors();

                // Once parameter rows differ from the standard chart, the mapping becomes custom
                // and lists one TargetForm for each form that has deviations.
                XElement table = gen.Xml().Descendants(ns + "MappingTable").Single();
                Assert.Equal("custom", (string)table.Attribute("mapping"));
                XElement[] cibles = table.Elements(ns + "TargetForm").ToArray();
                Assert.Equal(new[] { "CA_BILAN", "CA_COMPP" }, cibles.Select(t => (string)t.Attribute("type")));
                // The target form carries the generated year from Annee and model 1.
                Assert.Equal(new[] { "2024", "1" }, new[] { (string)cibles[0].Attribute("year"), (string)cibles[0].Attribute("model") });
                XElement mapbl = cibles[0].Elements(ns + "Mapping").Single();
                Assert.Equal("171", (string)mapbl.Attribute("fieldId"));
                // Each PcnAccount is shown as debitId/creditId, so both ids are checked as one
                // string per account.
                Assert.Equal(new[] { "2401/2402" }, mapbl.Elements(ns + "PcnAccount")
                    .Select(p => (string)p.Attribute("debitId") + "/" + (string)p.Attribute("creditId")));
                XElement mappp = cibles[1].Elements(ns + "Mapping").Single();
                Assert.Equal("603", (string)mappp.Attribute("fieldId"));
                Assert.Equal(new[] { "1113/1114", "1231/1232" }, mappp.Elements(ns + "PcnAccount")
                    .Select(p => (string)p.Attribute("debitId") + "/" + (string)p.Attribute("creditId")));
            }
        }

        [Fact]
        public void ClientServerModeWritesTheSameFile()
        {
            string[] fichiers = new string[2];
            // The same data is generated once in file mode (index 0) and once in client-server
            // mode (index 1).
            foreach (bool clientserveur in new[] { false, true })
            {
                using (Databases db = new Databases(clientserveur))
                {
                    Comptabilite.Remplir(db, 2024);
                    Generation gen = new Generation(db);
                    Assert.Empty(gen.Errors());
                    fichiers[clientserveur ? 1 : 0] = File.ReadAllText(gen.Dest);
                }
            }
            // Shows the compared files hold real amounts, so the equality below cannot pass on two
            // empty or broken outputs.
            Assert.Contains("<NumericField id=\"405\">1350,00</NumericField>", fichiers[1]);
            Assert.Equal(fichiers[0], fichiers[1]);
        }

        [Fact]
        public void Year2019HasNoGroupAndTheOlderChartChecks()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2019);
                // Before 2020, account 142 carries the class 6 debits and class 7 credits.
                Comptabilite.Compte(db, "142", "", "1111", "1112");
                Generation gen = new Generation(db);
                gen.Annee = 2019;

                // Errors returns the single rule message for 1112, and the file is still written.
                Assert.Equal(new[] { "Le champ 1112 ne respecte pas les critères de différence." }, gen.Errors());
                XElement declarer = gen.Xml().Descendants(ns + "Declarer").Single();
                // In 2019 the three declarations sit directly under Declarer with no group, and no
                // mapping table is written.
                Assert.Null(declarer.Element(ns + "DeclarationGroup"));
                Assert.Equal(3, declarer.Elements(ns + "Declaration").Count());
                Assert.Empty(gen.Xml().Descendants(ns + "MappingTable"));
                Dictionary<string, string> plan = gen.Fields("CA_PLANCOMPTA");
                AssertFields(plan, "1112", "350,00", "2939", "12");
                // Field 2940, present for 2024, is not written for 2019.
                Assert.False(plan.ContainsKey("2940"));
                AssertFields(gen.Fields("CA_BILAN"), "201", "1350,00", "321", "350,00");
            }
        }

        [Fact]
        public void Year2020RemapsThePriorYear()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2020);
                // Old accounts of 2019, carried onto 21 and 10 by the correspondence tables.
                db.Doss("PLAN_COMPTABLE", "15", "215", 2);
                db.Doss("PLAN_COMPTABLE", "17", "105", 1);
                db.Doss("WTBLCORRDLOC", 1, "15", "2");
                db.Doss("WTBLCORRDDEV", 1, "17", "1");
                db.Doss("WTBLCORRDDEV", 2, "15", "9");
                Comptabilite.Solde(db, 2019, 0, "15", 50, 0);
                Comptabilite.Solde(db, 2019, 0, "17", 0, 50);
                // From 2020, account 142 keeps its own balance.
                db.Doss("PLAN_COMPTABLE", "11", "142", 1);
                Comptabilite.Compte(db, "142", "", "0131", "0132");
                Comptabilite.Solde(db, 2020, 0, "11", 0, 120);
                Generation gen = new Generation(db);
                // Annee must be set before Errors, because Params reads it when the run starts.
                gen.Annee = 2020;

                Assert.Empty(gen.Errors());
                AssertFields(gen.Fields("CA_PLANCOMPTA"), "0132", "120,00");
                AssertFields(gen.Fields("CA_BILAN"), "101", "800,00", "102", "450,00", "202", "730,00",
                    "304", "550,00", "406", "730,00");
                // For 2020, every declaration carries model 2, whereas 2024 gives model 1.
                Assert.All(gen.Xml().Descendants(ns + "Declaration"), d => Assert.Equal("2", (string)d.Attribute("model")));
                Assert.Single(gen.Xml().Descendants(ns + "DeclarationGroup"));
            }
        }

        [Fact]
        public void DatesKeepTheirSlashesUnderACultureWithAnotherSeparator()
        {
            // The default culture is saved here and restored in finally so later tests are
            // unaffected.
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // The default thread culture is used because the worker runs on another thread. de-DE
            // separates dates with dots, so the slashes that are expected must come from the
            // generator itself.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (Databases db = new Databases())
                {
                    Comptabilite.Remplir(db, 2024);
                    Generation gen = new Generation(db);

                    Assert.Empty(gen.Errors());
                    AssertFields(gen.Fields("CA_BILAN"), "01", "01/01/2024", "02", "31/12/2024", "101", "800,00");
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void ConsolidatedAddsTheConsolidationBalances()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                // Consolidation balances of 100 are added to accounts 2 and 9. Compared with
                // WholeFileInFileMode on the same 2024 data, 101 rises from 800,00 to 900,00 and
                // 201 from 1350,00 to 1450,00. 321 and 669 go from 350,00 to 450,00 and 701 from
                // 1000,00 to 1100,00, while the prior-year 102 stays at 400,00.
                db.Doss("SLDCPT_CSD", 2024, 0, "2", 100.0, 0.0);
                db.Doss("SLDCPT_CSD", 2024, 0, "9", 0.0, 100.0);
                Generation gen = new Generation(db);
                gen.Consolide = true;

                Assert.Empty(gen.Errors());
                AssertFields(gen.Fields("CA_BILAN"), "101", "900,00", "201", "1450,00", "321", "450,00", "405", "1450,00", "102", "400,00");
                AssertFields(gen.Fields("CA_COMPP"), "701", "1100,00", "669", "450,00");
                AssertFields(gen.Fields("CA_PLANCOMPTA"), "0119", "900,00", "1528", "1100,00", "0161", "450,00", "2957", "2100,00");
            }
        }

        [Fact]
        public void AbridgedAndSoparfiDocuments()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                Comptabilite.Ligne(db, 2, "A100000", "", "Actif", "", "101", "102", true, Comptabilite.DC, "21", "40", "51");
                Comptabilite.Ligne(db, 2, "P100000", "", "Capitaux propres", "", "301", "302", false, Comptabilite.CD, "10");
                Comptabilite.Ligne(db, 2, "P106000", "P100000", "Résultat", "", "321", "322", false, Comptabilite.CD);
                Comptabilite.Ligne(db, 5, "PP11000", "", "Produits", "", "651", "652", true, Comptabilite.CD, "70");
                Comptabilite.Ligne(db, 5, "PP18000", "", "Résultat", "", "669", "670", false, Comptabilite.CD);
                Comptabilite.Ligne(db, 3, "A100000", "", "Actif", "", "101", "102", true, Comptabilite.DC, "21", "40", "51");
                Comptabilite.Ligne(db, 3, "A600000", "", "Perte", "", "191", "192", true, Comptabilite.DC);
                Comptabilite.Ligne(db, 3, "P600000", "", "Bénéfice", "", "391", "392", true, Comptabilite.CD);
                Comptabilite.Ligne(db, 6, "PP10400", "", "Bénéfice", "", "611", "612", true, Comptabilite.CD);
                Comptabilite.Ligne(db, 6, "PP20400", "", "Perte", "", "621", "622", true, Comptabilite.DC);
                Generation gen = new Generation(db);
                // Type 2 for both documents selects the abridged forms; the rule messages from
                // Errors are ignored here, and only the file is checked.
                gen.TypeBL = gen.TypePP = 2;
                gen.Categorie = ECategorisationEntreprise.ecePetiteEntreprise;

                gen.Errors();
                Assert.Equal(new[] { "CA_BILANABR", "CA_COMPPABR", "CA_PLANCOMPTA" },
                    gen.Xml().Descendants(ns + "Declaration").Select(d => (string)d.Attribute("type")));
                AssertFields(gen.Fields("CA_BILANABR"), "101", "1350,00", "301", "850,00", "321", "350,00");
                AssertFields(gen.Fields("CA_COMPPABR"), "651", "1000,00", "669", "350,00", "670", "180,00");
                AssertFields(gen.Fields("CA_PLANCOMPTA"), "2947", "1", "2948", "1", "2949", "1");

                // Type 3 switches the same generator to the SOPARFI forms, and the next Errors
                // call overwrites Dest.
                gen.TypeBL = gen.TypePP = 3;
                gen.Categorie = ECategorisationEntreprise.eceMoyenneEntreprise;
                gen.Errors();
                Dictionary<string, string> bilan = gen.Fields("CA_BILANSOPARFI");
                // The result lines are written even at zero: the loss lines hold nothing.
                AssertFields(bilan, "101", "1350,00", "391", "350,00", "392", "180,00", "191", "0,00");
                AssertFields(gen.Fields("CA_COMPPSOPARFI"), "611", "350,00", "621", "0,00");
                AssertFields(gen.Fields("CA_PLANCOMPTA"), "2943", "1", "2944", "1", "2946", "1");
                Assert.Equal("standard", (string)gen.Xml().Descendants(ns + "MappingTable").Single().Attribute("mapping"));
            }
        }

        [Fact]
        public void ExemptedCompanyHasNoGroupNorMapping()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                Generation gen = new Generation(db);
                // With the exempted category, no group or mapping table is written, and the three
                // declarations sit directly under Declarer.
                gen.Categorie = ECategorisationEntreprise.eceDispenseBLPP;

                Assert.Empty(gen.Errors());
                Assert.Empty(gen.Xml().Descendants(ns + "DeclarationGroup"));
                Assert.Empty(gen.Xml().Descendants(ns + "MappingTable"));
                Assert.Equal(3, gen.Xml().Descendants(ns + "Declarer").Single().Elements(ns + "Declaration").Count());
                AssertFields(gen.Fields("CA_PLANCOMPTA"), "2952", "1");
            }
        }

        [Fact]
        public void RuleErrorsReachTheResult()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                // A bank overdraft makes 151 negative, and a charge on no line leaves 669 alone.
                Comptabilite.Solde(db, 2024, 0, "5", 0, 700);
                db.Doss("PLAN_COMPTABLE", "10", "65", 6);
                Comptabilite.Solde(db, 2024, 0, "10", 30, 0);
                Generation gen = new Generation(db);

                // The messages are compared as an ordered array, so their order in the result is
                // part of what is tested.
                Assert.Equal(new[]
                {
                    "Le champ 151 doit être numérique et positif",
                    "Le champ 201 doit être identique au champ 405",
                    "Le champ 669 doit être identique aux champs (667 + 637)",
                    "Le champ 0161 doit être identique aux champs (1111 - 1112)",
                }, gen.Errors());
                // The 700 credit on account 5 takes 151 from 550,00 to -150,00 and 201 from
                // 1350,00 to 650,00. Meanwhile 405 only loses the 30 charge and drops to 1320,00,
                // which is why 201 and 405 no longer match.
                AssertFields(gen.Fields("CA_BILAN"), "151", "-150,00", "201", "650,00", "405", "1320,00");
            }
        }

        [Fact]
        public void CancelLeavesNoFile()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                Generation gen = new Generation(db);
                // CancelAsync is called right after the worker starts, through the _started
                // callback.
                gen.Run(w => w.CancelAsync());

                Assert.True(gen.Completed.Cancelled);
                Assert.Null(gen.Completed.Error);
                Assert.False(File.Exists(gen.Dest));
                Assert.False(File.Exists(gen.Temp));
            }
        }

        [Fact]
        public void FailureReachesCompletedAndRemovesTheFiles()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                Generation gen = new Generation(db);
                // A document type of 0 makes the worker fail with the message checked below.
                gen.TypeBL = 0;
                // Stale files are written first, to show that a failed run deletes existing files
                // and does not just avoid creating them.
                File.WriteAllText(gen.Dest, "ancien");
                File.WriteAllText(gen.Temp, "ancien");
                gen.Run();

                Assert.Equal("Le type de document (complet, abrégé, ...) n'a pas été défini!!!", gen.Completed.Error.Message);
                Assert.False(File.Exists(gen.Dest));
                Assert.False(File.Exists(gen.Temp));
            }
        }
    }
}
