/*
 * Tests how CAccessDossier and CAccessParams read the company list, data locations, company and
 * agent parameters, fiscal years and the localized lists. The dossier test runs in both database
 * modes. Rows are inserted through the Comm and Doss helpers on a fresh Databases for each test.
 * The language lists use empty connection info, and numbers 1 to 3 select French, German and
 * English.
 */
using System;
using System.Linq;
using eCDFObjects.SqlData;
using Xunit;

namespace eCDFObjects.Tests
{
    public class ParamsTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DossierListAndDataLocation(bool _clientserveur)
        {
            // Runs once in file mode and once in client-server mode.
            using (Databases db = new Databases(_clientserveur))
            {
                // Only rows with 4 in the third column are listed, sorted by name, so OLD drops
                // out and BETA, inserted first, comes last.
                db.Comm("SOCIETE", "BETA", 4, "/data/beta", "beta_db");
                db.Comm("SOCIETE", "ACME", 4, "/data/acme", "acme_db");
                db.Comm("SOCIETE", "OLD", 2, "/data/old", "old_db");
                db.Comm("SOCIETE", "ALPHA", 4, "/data/alpha", "alpha_db");
                CAccessDossier dossier = new CAccessDossier(db.Mode, db.Commun);

                Assert.Equal(new[] { "ACME", "ALPHA", "BETA" }, dossier.DossierList);
                // Client-server mode returns the database name, and file mode returns the folder
                // path.
                Assert.Equal(_clientserveur ? "acme_db" : "/data/acme", dossier.GetDbDossier("ACME"));
                // An unknown company yields an empty string, not an exception.
                Assert.Equal("", dossier.GetDbDossier("NONE"));
                // A company with no data location fails, and leaves the database free.
                db.Comm("SOCIETE", "NULL", 4, null, null);
                Assert.Throws<InvalidCastException>(() => dossier.GetDbDossier("NULL"));
                // GAMMA is added after the failed lookup to show that the same CAccessDossier
                // still works.
                db.Comm("SOCIETE", "GAMMA", 4, "/data/gamma", "gamma_db");
                Assert.Equal(_clientserveur ? "gamma_db" : "/data/gamma", dossier.GetDbDossier("GAMMA"));
            }
        }

        [Fact]
        public void CompanyAgentAndFiscalYears()
        {
            // The current year is used so that one fiscal year contains today.
            int annee = DateTime.Now.Year;
            using (Databases db = new Databases())
            {
                // The trailing spaces in the agent number, the prefix and the currency are
                // expected to be trimmed.
                db.Comm("PARAMS_INTRASTAT", "20001234567 ", "B12345", "LU12345678", "AGT ");
                db.Doss("SOCIETE", "19991234567", "LU87654321", "ACME", "SARL", "EUR ", "B99999", "1 rue Haute",
                    "LU", "1234", "Luxembourg", 12, 3);
                db.Doss("EXERCICE_ENTETE", 2010, 20100101, 20101231);
                db.Doss("EXERCICE_ENTETE", 2015, 20150101, 20151231);
                db.Doss("EXERCICE_ENTETE", annee, annee * 10000 + 101, annee * 10000 + 1231);
                db.Doss("EXERCICE_ENTETE", annee + 1, (annee + 1) * 10000 + 101, (annee + 1) * 10000 + 1231);
                CAccessParams prm = new CAccessParams(1, db.Mode, db.Commun, db.Dossier);

                Assert.Equal("ACME SARL", prm.NomSociete);
                Assert.Equal("19991234567", prm.Matricule);
                Assert.Equal("LU87654321", prm.NumeroTVA);
                Assert.Equal("B99999", prm.RegistreCom);
                Assert.Equal("1 rue Haute", prm.Adr1Societe);
                // The second address line joins country, postcode and city as "LU-1234
                // Luxembourg", with two spaces before the city.
                Assert.Equal("LU-1234  Luxembourg", prm.Adr2Societe);
                Assert.Equal("EUR", prm.CodeDevise);
                Assert.Equal(12, prm.NbreEmployes);
                Assert.Equal("EN", prm.CodeLangueDefaut);
                Assert.Equal("20001234567", prm.AgentNumMat);
                Assert.Equal("B12345", prm.AgentNumRCS);
                Assert.Equal("LU12345678", prm.AgentNumTVA);
                Assert.Equal("AGT", prm.AgentPrefix);

                // Of the four fiscal years, only 2015 and the current year are listed; 2010 and
                // next year are left out.
                Assert.Equal(new[] { 2015, annee }, prm.ExerciceList);
                Assert.Equal(new[] { new DateTime(2015, 1, 1), new DateTime(annee, 1, 1) }, prm.DateDebutList.Select(p => p.DateValeur));
                Assert.Equal(new DateTime(2015, 12, 31), prm.DateFinalList[0].DateValeur);
                // The end of the current year is reported as today, not as 31 December.
                Assert.Equal(DateTime.Today, prm.DateFinalList[1].DateValeur.Date);
                // Period items format their date as dd/MM/yyyy.
                Assert.Equal("01/01/2015", prm.DateDebutList[0].ToString());
            }
        }

        [Fact]
        public void ListsByLanguage()
        {
            string[][] attendus =
            {
                new[] { "Complet", "Comptes annuels", "Français" },
                new[] { "Vollständige", "Jahresabschluss", "Französisch" },
                new[] { "Complete", "Annual accounts", "French" },
            };
            for (int langue = 1; langue <= 3; langue++)
            {
                CAccessParams prm = new CAccessParams(langue, DataBaseIGE.dbiHfSqlClassic, new InfosConnectIGE(), new InfosConnectIGE());
                Assert.Equal(10, prm.TypeDocumentList.Length);
                Assert.Equal(attendus[langue - 1][0], prm.TypeDocumentList[0].Description);
                // The first three document types belong to categories 1, 1 and 2.
                Assert.Equal(new[] { 1, 1, 2 }, prm.TypeDocumentList.Take(3).Select(t => t.IDCategorie));
                Assert.Equal(attendus[langue - 1][1], prm.CategorieDocsList[0].Description);
                Assert.Equal(2, prm.CategorieDocsList[1].ID);
                Assert.Equal(attendus[langue - 1][2], prm.LangueDocumentList[0].ToString());
                Assert.Equal(new[] { "FR", "DE", "EN" }, prm.LangueDocumentList.Select(l => l.Code));
            }

            // Language 4 is outside 1 to 3, so each list getter throws exactly Exception.
            CAccessParams autre = new CAccessParams(4, DataBaseIGE.dbiHfSqlClassic, new InfosConnectIGE(), new InfosConnectIGE());
            Assert.Throws<Exception>(() => autre.TypeDocumentList);
            Assert.Throws<Exception>(() => autre.CategorieDocsList);
            Assert.Throws<Exception>(() => autre.LangueDocumentList);
        }
    }
}
