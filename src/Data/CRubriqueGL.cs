/*
 * Holds one ledger entry: its code, a parent code, the field codes for a debit or a credit
 * balance, the two amounts and two flags. The amounts and the display flag can change after
 * construction; the codes and the positive flag cannot. CompareTo orders entries by debit field
 * code, which List.Sort relies on in CGrandLivre.
 */
using System;

namespace eCDFObjects.Data
	{
	class CRubriqueGL : IComparable
		{
		private string code;
		private string codeparent;
		private string codesolded;
		private string codesoldec;
		private bool doitetrepositif;
		private bool doitetreaffiche;
		private decimal montantvaleurd;
		private decimal montantvaleurc;

		#region propriétés
		internal string Code	{ get { return this.code; } }
		internal string CodeParent { get { return this.codeparent; } }
		internal string CodeSoldeD { get { return this.codesolded; } }
		internal string CodeSoldeC { get { return this.codesoldec; } }
		internal bool DoitEtreAffiche { get { return this.doitetreaffiche; } set { this.doitetreaffiche=value; } }
		internal bool DoitEtrePositif { get { return this.doitetrepositif; } }
		internal decimal MontantValeurD { get { return this.montantvaleurd; } set { this.montantvaleurd=value; } }
		internal decimal MontantValeurC { get { return this.montantvaleurc; } set { this.montantvaleurc=value; } }
		#endregion
	
		/// <summary>
		/// Argument order: the amounts come before the flags, and the display flag comes before the
		/// positive flag.
		/// </summary>
		internal CRubriqueGL(string _code, string _codeparent, string _codesolded, 
										string _codesoldec,
										decimal _montantvaleurd, decimal _montantvaleurc, bool _doitetreaffiche,
										bool _doitetrepositif)
			{
			this.code=_code;
			this.codeparent=_codeparent;
			this.codesolded=_codesolded;
			this.codesoldec=_codesoldec;
			this.montantvaleurd=_montantvaleurd;
			this.montantvaleurc=_montantvaleurc;
			this.doitetreaffiche=_doitetreaffiche;
			this.doitetrepositif=_doitetrepositif;
			}

		/// <summary>
		/// Uses String.CompareTo, which is culture-sensitive; a null debit code on this instance
		/// throws, and a non-CRubriqueGL argument raises ArgumentException.
		/// </summary>
		public int CompareTo(Object obj)
			{
			if (obj is CRubriqueGL)
				return this.codesolded.CompareTo(((CRubriqueGL)obj).codesolded);

			throw new ArgumentException("Object is not a CRubriqueGL");
	        }
		}
	}
