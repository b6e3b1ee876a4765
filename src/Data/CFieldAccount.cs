/*
 * Read-only record that ties a rubric code to the strings DebitId and CreditId. All three values
 * are set once by the constructor and have no setters, so an instance never changes after
 * creation.
 */
namespace eCDFObjects.Data
{
    internal class CFieldAccount 
    {

        #region Member fields
        private string coderub;
        private string debitid;
        private string creditid;

        #endregion

        #region Properties

        internal string CodeRUB
        {
            get { return coderub; }
        }

        internal string DebitId
        {
            get { return debitid; }
        }

        internal string CreditId
        {
            get { return creditid; }
        }

        #endregion

        #region Construction

        internal CFieldAccount(string _coderub, string _debitid, string _creditid)
        {
            coderub = _coderub;
            debitid = _debitid;
            creditid = _creditid;
        }

        #endregion

    }
}
