/*
 * Pairs a fixed code with debit and credit amounts that can be changed after construction; it has
 * no comparison or balance logic of its own.
 */
namespace eCDFObjects.Data
	{
	class CValMontantGL
		{
		private string code;
		private decimal montantvaleurd;
		private decimal montantvaleurc;

		#region propriétés
		internal string Code	{ get { return this.code; } }
		internal decimal MontantValeurD { get { return this.montantvaleurd; } set { this.montantvaleurd=value; } }
		internal decimal MontantValeurC { get { return this.montantvaleurc; } set { this.montantvaleurc=value; } }
		#endregion
	
		internal CValMontantGL(string _code, decimal _montantvaleurd, decimal _montantvaleurc)
			{
			this.code=_code;
			this.montantvaleurd=_montantvaleurd;
			this.montantvaleurc=_montantvaleurc;
			}
		}
	}
