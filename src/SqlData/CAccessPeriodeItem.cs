/*
 * Holds one fiscal year's period code and a single date, used as either the year's start or its
 * end; CAccessParamsDossier creates one for each list per year.
 */
namespace eCDFObjects.SqlData {
    using System;
    
    
    public class CAccessPeriodeItem {
        
        private int annee;
        
        /// <summary>
        /// Always 1 for the items CAccessParamsDossier creates.
        /// </summary>
        private int codeperiode;
        
        private DateTime datevaleur;
        
        public int Annee {
            get {
                return annee;
            }
        }
        
        public int CodePeriode {
            get {
                return codeperiode;
            }
        }
        
        public DateTime DateValeur {
            get {
                return datevaleur;
            }
        }
        
        public CAccessPeriodeItem(int _annee, int _codeperiode, DateTime _datevaleur) {
            annee = _annee;
            datevaleur = _datevaleur;
            codeperiode = _codeperiode;
        }
        
        public override string ToString() {
            // The slashes in the format are quoted, so the output is dd/MM/yyyy whatever the
            // current culture's date separator.
            return string.Format("{0:dd'/'MM'/'yyyy}", datevaleur);
        }
    }
}
