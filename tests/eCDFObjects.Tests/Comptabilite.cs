/*
 * Fills the three test stores through Databases. The common database gets the company and the
 * account codes, the company's database its chart, identity, fiscal years and balances, and the
 * parameter file the line items, sums and chart-of-accounts fields. Remplir writes all of this for
 * one year and the year before; Ligne, Somme and Compte each write one parameter line with its
 * related rows, and Solde writes one balance. Account codes become ids through the comptes table,
 * so any account used in a mapping must be listed there.
 */
using System.Linq;

namespace eCDFObjects.Tests
{
    /// <summary>
    /// One company, its agent, and the filing's parameters: a few balance-sheet and
    /// profit-and-loss lines, one sum line each, and a small chart of accounts whose totals agree.
    /// Balances of year N: assets 21 D800 (600 + 200 over two periods), 40 D300, 51 D250; capital
    /// 10 C500, debts 44 C500; charges 60 D400, 61 D200, taxes 68 D50; turnover 70 C1000, so the
    /// result is 350. Year N-1: 21 D400, 40 D150, 51 D130, 10 C500, 60 D300, 61 D100, 68 D20,
    /// 70 C600, a result of 180.
    /// </summary>
    public static class Comptabilite
    {
        /// <summary>
        /// Direction codes for the sens column; 1 and 2 are the values of tscD_C and tscC_D, and
        /// Somme writes NULL for 0.
        /// </summary>
        public const short DC = 1, CD = 2;

        // Account codes with their company id and class.
        private static readonly string[][] comptes =
        {
            new[] { "1", "10", "1" }, new[] { "2", "21", "2" }, new[] { "3", "40", "4" }, new[] { "4", "44", "4" },
            new[] { "5", "51", "5" }, new[] { "6", "60", "6" }, new[] { "7", "61", "6" }, new[] { "8", "68", "6" },
            new[] { "9", "70", "7" },
        };

        public static void Remplir(Databases _db, int _annee)
        {
            _db.Comm("SOCIETE", "ACME", 4, _db.Dossier.ChemnDossier, _db.Dossier.NomBDDossier);
            _db.Comm("PARAMS_INTRASTAT", "20001234567 ", "B12345", "LU12345678", "AGT");
            foreach (string[] compte in comptes)
            {
                // Each account is written twice: its id and code in the common database, and its
                // id, code and class in the company's chart.
                _db.Comm("RUBRIQUES_PCN", int.Parse(compte[0]), compte[1]);
                _db.Doss("PLAN_COMPTABLE", compte[0], compte[1], int.Parse(compte[2]));
            }

            // Balance sheet (1) and profit and loss (4), complete.
            Ligne(_db, 1, "A100000", "", "Actif immobilisé", "9101", "101", "102", true, DC, "21");
            // Two accounts feed this line: in year N, 40 D300 and 51 D250.
            Ligne(_db, 1, "A200000", "", "Actif circulant", "", "151", "152", true, DC, "40", "51");
            Ligne(_db, 1, "P000000", "", "Total passif", "", "405", "406", true, CD);
            // The parent codes build a tree: P100000 and P200000 sit under P000000, and P101000
            // and P106000 under P100000.
            Ligne(_db, 1, "P100000", "P000000", "Capitaux propres", "", "301", "302", false, CD);
            Ligne(_db, 1, "P101000", "P100000", "Capital souscrit", "", "303", "304", true, CD, "10");
            Ligne(_db, 1, "P106000", "P100000", "Résultat de l'exercice", "", "321", "322", false, CD);
            Ligne(_db, 1, "P200000", "P000000", "Dettes", "", "435", "436", true, CD, "44");
            // Field 201 is listed as the sum of 101 and 151, and field 202 of 102 and 152, which
            // are the two fields of each asset line.
            Somme(_db, 1, 1, "A000000", "201", "202", DC, true, true, 2011, "101, 151", "102, 152");
            Ligne(_db, 4, "PP11000", "", "Chiffre d'affaires net", "", "701", "702", true, CD, "70");
            Ligne(_db, 4, "PP12000", "", "Charges externes", "", "603", "604", true, DC, "60", "61");
            Ligne(_db, 4, "PP14000", "", "Autres impôts", "", "637", "638", false, CD, "68");
            Ligne(_db, 4, "PP18000", "", "Résultat de l'exercice", "", "669", "670", false, CD);
            // Item 603 is listed with a minus sign after 701, and unlike the asset sum this one
            // has _afficher false.
            Somme(_db, 2, 4, "PP13000", "667", "668", CD, false, false, 2011, "701, -603", "702, -604");

            // Chart of accounts (7), with its totals from 2020 on.
            Compte(_db, "10", "", "0101", "0102");
            Compte(_db, "21", "", "0119", "0120");
            Compte(_db, "40", "", "2401", "2402");
            Compte(_db, "44", "", "2403", "2404");
            Compte(_db, "51", "", "0157", "0158");
            // No account has code 6; it only serves as the parent named by 60, 61 and 68.
            Compte(_db, "6", "", "1109", "1110");
            Compte(_db, "60", "6", "1113", "1114");
            Compte(_db, "61", "6", "1231", "1232");
            Compte(_db, "68", "6", "1445", "1446");
            Compte(_db, "70", "", "1527", "1528");
            // These four sums start in 2020 and have no direction. T3 writes the single field 0161
            // from the first list alone, and T4 adds the fields of T1 and T2.
            Somme(_db, 10, 7, "T1", "1111", "1112", 0, true, true, 2020, "0101, 0119, 2401, 2403, 0157", "0102, 0120, 2402, 2404, 0158");
            Somme(_db, 11, 7, "T2", "2257", "2258", 0, true, true, 2020, "1113, 1231, 1445, 1527", "1114, 1232, 1446, 1528");
            Somme(_db, 12, 7, "T3", "0161", "0161", 0, true, true, 2020, "1111, 1112", null);
            Somme(_db, 13, 7, "T4", "2957", "2958", 0, true, true, 2020, "1111, 2257", "1112, 2258");

            _db.Doss("SOCIETE", "19991234567", "LU87654321", "ACME", "SARL", "EUR", "B99999", "1 rue Haute",
                "LU", "1234", "Luxembourg", 12, 2);
            // Dates are stored as yyyyMMdd numbers, so for 2024 the previous year runs from
            // 20230101 to 20231231.
            _db.Doss("EXERCICE_ENTETE", _annee - 1, (_annee - 1) * 10000 + 101, (_annee - 1) * 10000 + 1231);
            _db.Doss("EXERCICE_ENTETE", _annee, _annee * 10000 + 101, _annee * 10000 + 1231);
            Solde(_db, _annee, 0, "1", 0, 500);
            Solde(_db, _annee, 0, "2", 600, 0);
            // Period 255 adds the 200 that brings account 21 to D800 in year N.
            Solde(_db, _annee, 255, "2", 200, 0);
            // The 9999 on period 12 is not part of the D800 given above, so the expected totals
            // hold only if this period is left out.
            Solde(_db, _annee, 12, "2", 9999, 0);
            Solde(_db, _annee, 0, "3", 300, 0);
            Solde(_db, _annee, 0, "4", 0, 500);
            Solde(_db, _annee, 0, "5", 250, 0);
            Solde(_db, _annee, 0, "6", 400, 0);
            Solde(_db, _annee, 0, "7", 200, 0);
            Solde(_db, _annee, 0, "8", 50, 0);
            Solde(_db, _annee, 0, "9", 0, 1000);
            // Year N-1 has no balance for account 44.
            Solde(_db, _annee - 1, 0, "1", 0, 500);
            Solde(_db, _annee - 1, 0, "2", 400, 0);
            Solde(_db, _annee - 1, 0, "3", 150, 0);
            Solde(_db, _annee - 1, 0, "5", 130, 0);
            Solde(_db, _annee - 1, 0, "6", 300, 0);
            Solde(_db, _annee - 1, 0, "7", 100, 0);
            Solde(_db, _annee - 1, 0, "8", 20, 0);
            Solde(_db, _annee - 1, 0, "9", 0, 600);
        }

        /// <summary>
        /// A line item, with the same accounts in the company's mapping (configuration 1) and in
        /// the standard one.
        /// </summary>
        public static void Ligne(Databases _db, int _type, string _code, string _parent, string _libelle, string _reference,
            string _champn0, string _champn1, bool _positive, short _sens, params string[] _comptes)
        {
            _db.Param("RUBRIQUE_BILAN", _type, _code, _parent, _libelle, _reference, _champn0, _champn1, _positive, _sens, 2011, 9999);
            foreach (string compte in _comptes)
            {
                // The company's mapping uses the account id and stores profit-and-loss types
                // shifted down by 3, so type 4 is written as 1 and account "70" as id 9.
                _db.Comm("RUBRIQUE_BILAN_PCN_DETAIL", 1, _type > 3 ? _type - 3 : _type, _code, Idft(compte));
                _db.Param("TABLEAU_PASSAGE", _type, _code, compte);
            }
        }

        public static void Somme(Databases _db, short _id, int _type, string _code, string _valeur1, string _valeur2, short _sens,
            bool _afficher, bool _positive, int _debut, string _liste1, string _liste2)
        {
            // A direction of 0 is written as NULL, and each sum is valid from its start year to
            // 9999.
            _db.Param("RUBRIQUE_SUM", _id, _type, _code, _valeur1, _valeur2, _sens == 0 ? null : (object)_sens, _afficher, _positive, _debut, 9999);
            _db.Param("RUBRIQUE_SUM_ITEM", _id, _valeur1, _liste1);
            if (_liste2 != null)
            {
                _db.Param("RUBRIQUE_SUM_ITEM", _id, _valeur2, _liste2);
            }
        }

        public static void Compte(Databases _db, string _code, string _parent, string _soldenetd, string _soldenetc)
        {
            _db.Param("PLAN_COMPTABLE", 7, _code, _parent, _soldenetd, _soldenetc, false, 2011, 9999);
        }

        public static void Solde(Databases _db, int _annee, int _periode, string _idft, double _debit, double _credit)
        {
            _db.Doss("SOLDE", _annee, _periode, _idft, _idft, _debit, _credit);
        }

        public static int Idft(string _compte)
        {
            // Maps a code to its id, for example "21" to 2; an unknown code makes First throw
            // InvalidOperationException.
            return int.Parse(comptes.First(c => c[1] == _compte)[0]);
        }
    }
}
