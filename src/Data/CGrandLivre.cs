/*
 * Turns ledger accounts into the FormData section of a declaration and checks totals between its
 * fields. CDFBuildXMLElement reads the account list through a CAccessGrandLivre built from the
 * connection settings. CDFCreateXMLElement, called afterwards, writes the header, one field per
 * account balance, the optional comment, the employee count and the category flags, then runs
 * year-dependent consistency checks. Both methods rely on the shared CFileCDF_CAN for XML writing,
 * cancellation, progress and error messages. The balances captured while writing feed the checks;
 * if the list was never built, the checks see only zeros.
 */
using System;
using System.Collections.Generic;

namespace eCDFObjects.Data
	{
	class CGrandLivre
		{
		/// <summary>
		/// Shared with the caller; receives every write, progress step, cancellation check and
		/// error message made by this class.
		/// </summary>
		private CFileCDF_CAN	cdffile;
		/// <summary>
		/// Stays null until CDFBuildXMLElement completes without cancellation. While it is null,
		/// CDFCreateXMLElement skips the account loop; otherwise the list is sorted in place.
		/// </summary>
		private List<CRubriqueGL>	accountlist;

		internal CGrandLivre(CFileCDF_CAN _cdffile)
			{
			this.cdffile=_cdffile;
			}
	
		/// <summary>
		/// Exposes the shared file object; CDFBuildXMLElement hands this instance to
		/// GetAccountList.
		/// </summary>
		internal CFileCDF_CAN GetCDFFile()
			{
			return this.cdffile;
			}

		/// <summary>
		/// Loads the accounts for the given year and consolidation flag. It must run before
		/// CDFCreateXMLElement for any account field to be written.
		/// </summary>
		internal void CDFBuildXMLElement(string _fileaccessmdb, SqlData.DataBaseIGE _dbitype, SqlData.InfosConnectIGE _datadb,
												int _annee, bool _isconsolidate)
			{
			SqlData.CAccessGrandLivre cag;

			cag=new SqlData.CAccessGrandLivre(_fileaccessmdb, _dbitype, _datadb, _annee, _isconsolidate);
			// A cancellation seen once the reader is built leaves accountlist unchanged (null on
			// first use), so the later write step emits no account fields.
			if(this.cdffile.IsCancelled==true) { return; }
		
			this.accountlist=cag.GetAccountList(this);
			}
		
		/// <summary>
		/// Opens Declaration and FormData and closes both at the end, so every cdffile write in
		/// between lands inside FormData. The early return on cancellation leaves before the
		/// closing calls.
		/// </summary>
		internal void CDFCreateXMLElement(string _codelangue, int _annee, DateTime _datedebut, DateTime _datefinal,
											string _codedevise, string _commentairegl, int _nbreemployes, 
											SqlData.ECategorisationEntreprise _ececategorisation,
											ETypeDocumentCDF_CAN _typedocumentbl, ETypeDocumentCDF_CAN _typedocumentpp)
			{
			// Model attribute is 0 before 2011, 2 for exactly 2020, and 1 for every other year
			// from 2011. For example, 2019 gives "1", 2020 gives "2" and 2021 gives "1".
			int model=0;

			if(_annee>=2011)
				{
				if(_annee==2020) { model=2; } else { model=1; }
				}

			this.cdffile.CDFXMLWriteStartElement("Declaration","type","CA_PLANCOMPTA","model",model.ToString(),
											"language",_codelangue);
			this.cdffile.CDFXMLWriteElement("Year",_annee);

			this.cdffile.CDFXMLWriteElement("Period",1);
			this.cdffile.CDFXMLWriteStartElement("FormData");
		
			this.cdffile.CDFXMLWriteElementID("01",_datedebut);	//champ date
			this.cdffile.CDFXMLWriteElementID("02",_datefinal);	//champ date
			this.cdffile.CDFXMLWriteElementID("03",_codedevise);							//champ string2

			#region declaration
			// One holder per field code used in the checks below, each starting at zero with two
			// decimal places. A code never met in the account list stays zero, so the sum checks
			// count it as 0.00.
			decimal val0101=new decimal(0,0,0,false,2);
			decimal val0102=new decimal(0,0,0,false,2);
			decimal val0117=new decimal(0,0,0,false,2);
			decimal val0118=new decimal(0,0,0,false,2);
			decimal val0119=new decimal(0,0,0,false,2);
			decimal val0120=new decimal(0,0,0,false,2);
			decimal val0157=new decimal(0,0,0,false,2);
			decimal val0158=new decimal(0,0,0,false,2);
			decimal val0161=new decimal(0,0,0,false,2);
			decimal val0162=new decimal(0,0,0,false,2);
			decimal val0163=new decimal(0,0,0,false,2);
			decimal val0164=new decimal(0,0,0,false,2);
			decimal val0181=new decimal(0,0,0,false,2);
			decimal val0182=new decimal(0,0,0,false,2);
			decimal val0291=new decimal(0,0,0,false,2);
			decimal val0292=new decimal(0,0,0,false,2);
			decimal val0307=new decimal(0,0,0,false,2);
			decimal val0308=new decimal(0,0,0,false,2);
			decimal val0359=new decimal(0,0,0,false,2);
			decimal val0360=new decimal(0,0,0,false,2);
			decimal val0483=new decimal(0,0,0,false,2);
			decimal val0484=new decimal(0,0,0,false,2);
			decimal val0517=new decimal(0,0,0,false,2);
			decimal val0518=new decimal(0,0,0,false,2);
			decimal val0555=new decimal(0,0,0,false,2);
			decimal val0556=new decimal(0,0,0,false,2);
			decimal val0565=new decimal(0,0,0,false,2);
			decimal val0566=new decimal(0,0,0,false,2);
			decimal val0595=new decimal(0,0,0,false,2);
			decimal val0596=new decimal(0,0,0,false,2);
			decimal val0657=new decimal(0,0,0,false,2);
			decimal val0658=new decimal(0,0,0,false,2);
			decimal val0805=new decimal(0,0,0,false,2);
			decimal val0806=new decimal(0,0,0,false,2);
			decimal val0811=new decimal(0,0,0,false,2);
			decimal val0812=new decimal(0,0,0,false,2);
			decimal val0853=new decimal(0,0,0,false,2);
			decimal val0854=new decimal(0,0,0,false,2);
			decimal val0907=new decimal(0,0,0,false,2);
			decimal val0908=new decimal(0,0,0,false,2);
			decimal val0987=new decimal(0,0,0,false,2);
			decimal val0988=new decimal(0,0,0,false,2);
			decimal val1053=new decimal(0,0,0,false,2);
			decimal val1054=new decimal(0,0,0,false,2);
			decimal val1091=new decimal(0,0,0,false,2);
			decimal val1092=new decimal(0,0,0,false,2);
			decimal val1111=new decimal(0,0,0,false,2);
			decimal val1112=new decimal(0,0,0,false,2);
			decimal val1113=new decimal(0,0,0,false,2);
			decimal val1114=new decimal(0,0,0,false,2);
			decimal val1231=new decimal(0,0,0,false,2);
			decimal val1232=new decimal(0,0,0,false,2);
			decimal val1445=new decimal(0,0,0,false,2);
			decimal val1446=new decimal(0,0,0,false,2);
			decimal val1527=new decimal(0,0,0,false,2);
			decimal val1528=new decimal(0,0,0,false,2);
			decimal val1587=new decimal(0,0,0,false,2);
			decimal val1588=new decimal(0,0,0,false,2);
			decimal val1661=new decimal(0,0,0,false,2);
			decimal val1662=new decimal(0,0,0,false,2);
			decimal val1801=new decimal(0,0,0,false,2);
			decimal val1802=new decimal(0,0,0,false,2);
			decimal val1835=new decimal(0,0,0,false,2);
			decimal val1836=new decimal(0,0,0,false,2);
			decimal val1851=new decimal(0,0,0,false,2);
			decimal val1852=new decimal(0,0,0,false,2);
			decimal val1907=new decimal(0,0,0,false,2);
			decimal val1908=new decimal(0,0,0,false,2);
			decimal val1931=new decimal(0,0,0,false,2);
			decimal val1932=new decimal(0,0,0,false,2);
			decimal val1961=new decimal(0,0,0,false,2);
			decimal val1962=new decimal(0,0,0,false,2);
			decimal val2011=new decimal(0,0,0,false,2);
			decimal val2012=new decimal(0,0,0,false,2);
			decimal val2065=new decimal(0,0,0,false,2);
			decimal val2066=new decimal(0,0,0,false,2);
			decimal val2231=new decimal(0,0,0,false,2);
			decimal val2232=new decimal(0,0,0,false,2);
			decimal val2245=new decimal(0,0,0,false,2);
			decimal val2246=new decimal(0,0,0,false,2);
			decimal val2257=new decimal(0,0,0,false,2);
			decimal val2258=new decimal(0,0,0,false,2);
			decimal val2259=new decimal(0,0,0,false,2);
			decimal val2260=new decimal(0,0,0,false,2);
			decimal val2401=new decimal(0,0,0,false,2);
			decimal val2402=new decimal(0,0,0,false,2);
			decimal val2403=new decimal(0,0,0,false,2);
			decimal val2404=new decimal(0,0,0,false,2);
			decimal val2415=new decimal(0,0,0,false,2);
			decimal val2416=new decimal(0,0,0,false,2);
			decimal val2429=new decimal(0,0,0,false,2);
			decimal val2430=new decimal(0,0,0,false,2);
			decimal val2475=new decimal(0,0,0,false,2);
			decimal val2476=new decimal(0,0,0,false,2);
			decimal val2485=new decimal(0,0,0,false,2);
			decimal val2486=new decimal(0,0,0,false,2);
			decimal val2487=new decimal(0,0,0,false,2);
			decimal val2488=new decimal(0,0,0,false,2);
			decimal val2529=new decimal(0,0,0,false,2);
			decimal val2530=new decimal(0,0,0,false,2);
			decimal val2955=new decimal(0,0,0,false,2);
			decimal val2956=new decimal(0,0,0,false,2);
			decimal val2957=new decimal(0,0,0,false,2);
			decimal val2958=new decimal(0,0,0,false,2);
			#endregion
			if(this.accountlist!=null)
				{
				// Sort orders entries by CodeSoldeD through CRubriqueGL.CompareTo. This sets the
				// order in which account fields are written, and which entry is seen last when two
				// share a field code.
				this.accountlist.Sort();
				foreach(CRubriqueGL rugl in this.accountlist)
					{
					// Entries with both amounts zero are skipped unless flagged for display.
					// Skipped entries still pass through the cancellation and progress calls
					// below.
					if((rugl.MontantValeurD!=new decimal(0,0,0,false,2))|| (rugl.MontantValeurC!=new decimal(0,0,0,false,2)) || (rugl.DoitEtreAffiche==true))
						{
						string codesolde;
						decimal montantsolde;

						// The debit code is used only when debit strictly exceeds credit, and a
						// tie picks the credit code. For example, D=100 and C=250 give the credit
						// code and a balance of 100-250 = -150.
						if(rugl.MontantValeurD>rugl.MontantValeurC)
							{ codesolde=rugl.CodeSoldeD; }
							else
							{ codesolde=rugl.CodeSoldeC; }
					
						montantsolde=rugl.MontantValeurD-rugl.MontantValeurC;
						// With DoitEtrePositif, the -150 above becomes 150; without it, the
						// negative balance is written under the credit code as it is.
						if((rugl.DoitEtrePositif==true)&&(montantsolde<decimal.Zero))
							{ montantsolde=System.Math.Abs(montantsolde); }
						
						// Equal amounts give a zero balance, which is written only for entries
						// flagged for display.
						if((montantsolde!=new decimal(0,0,0,false,2))|| (rugl.DoitEtreAffiche==true))
							{
							this.cdffile.CDFXMLWriteElementID(codesolde,montantsolde);
							}

						#region champs
						// Captured whether or not the field was written. A code that occurs in
						// several entries keeps the last balance seen rather than a total, and
						// only the codes listed here are kept for the checks.
						if(codesolde=="0101") { val0101=montantsolde; }
						if(codesolde=="0102") { val0102=montantsolde; }
						if(codesolde=="0117") { val0117=montantsolde; }
						if(codesolde=="0118") { val0118=montantsolde; }
						if(codesolde=="0119") { val0119=montantsolde; }
						if(codesolde=="0120") { val0120=montantsolde; }
						if(codesolde=="0157") { val0157=montantsolde; }
						if(codesolde=="0158") { val0158=montantsolde; }
						if(codesolde=="0161") { val0161=montantsolde; }
						if(codesolde=="0162") { val0162=montantsolde; }
						if(codesolde=="0163") { val0163=montantsolde; }
						if(codesolde=="0164") { val0164=montantsolde; }
						if(codesolde=="0181") { val0181=montantsolde; }
						if(codesolde=="0182") { val0182=montantsolde; }
						if(codesolde=="0291") { val0291=montantsolde; }
						if(codesolde=="0292") { val0292=montantsolde; }
						if(codesolde=="0307") { val0307=montantsolde; }
						if(codesolde=="0308") { val0308=montantsolde; }
						if(codesolde=="0359") { val0359=montantsolde; }
						if(codesolde=="0360") { val0360=montantsolde; }
						if(codesolde=="0483") { val0483=montantsolde; }
						if(codesolde=="0484") { val0484=montantsolde; }
						if(codesolde=="0517") { val0517=montantsolde; }
						if(codesolde=="0518") { val0518=montantsolde; }
						if(codesolde=="0555") { val0555=montantsolde; }
						if(codesolde=="0556") { val0556=montantsolde; }
						if(codesolde=="0565") { val0565=montantsolde; }
						if(codesolde=="0566") { val0566=montantsolde; }
						if(codesolde=="0595") { val0595=montantsolde; }
						if(codesolde=="0596") { val0596=montantsolde; }
						if(codesolde=="0657") { val0657=montantsolde; }
						if(codesolde=="0658") { val0658=montantsolde; }
						if(codesolde=="0805") { val0805=montantsolde; }
						if(codesolde=="0806") { val0806=montantsolde; }
						if(codesolde=="0811") { val0811=montantsolde; }
						if(codesolde=="0812") { val0812=montantsolde; }
						if(codesolde=="0853") { val0853=montantsolde; }
						if(codesolde=="0854") { val0854=montantsolde; }
						if(codesolde=="0907") { val0907=montantsolde; }
						if(codesolde=="0908") { val0908=montantsolde; }
						if(codesolde=="0987") { val0987=montantsolde; }
						if(codesolde=="0988") { val0988=montantsolde; }
						if(codesolde=="1053") { val1053=montantsolde; }
						if(codesolde=="1054") { val1054=montantsolde; }
						if(codesolde=="1091") { val1091=montantsolde; }
						if(codesolde=="1092") { val1092=montantsolde; }
						if(codesolde=="1111") { val1111=montantsolde; }
						if(codesolde=="1112") { val1112=montantsolde; }
						if(codesolde=="1113") { val1113=montantsolde; }
						if(codesolde=="1114") { val1114=montantsolde; }
						if(codesolde=="1231") { val1231=montantsolde; }
						if(codesolde=="1232") { val1232=montantsolde; }
						if(codesolde=="1445") { val1445=montantsolde; }
						if(codesolde=="1446") { val1446=montantsolde; }
						if(codesolde=="1527") { val1527=montantsolde; }
						if(codesolde=="1528") { val1528=montantsolde; }
						if(codesolde=="1587") { val1587=montantsolde; }
						if(codesolde=="1588") { val1588=montantsolde; }
						if(codesolde=="1661") { val1661=montantsolde; }
						if(codesolde=="1662") { val1662=montantsolde; }
						if(codesolde=="1801") { val1801=montantsolde; }
						if(codesolde=="1802") { val1802=montantsolde; }
						if(codesolde=="1835") { val1835=montantsolde; }
						if(codesolde=="1836") { val1836=montantsolde; }
						if(codesolde=="1851") { val1851=montantsolde; }
						if(codesolde=="1852") { val1852=montantsolde; }
						if(codesolde=="1907") { val1907=montantsolde; }
						if(codesolde=="1908") { val1908=montantsolde; }
						if(codesolde=="1931") { val1931=montantsolde; }
						if(codesolde=="1932") { val1932=montantsolde; }
						if(codesolde=="1961") { val1961=montantsolde; }
						if(codesolde=="1962") { val1962=montantsolde; }
						if(codesolde=="2011") { val2011=montantsolde; }
						if(codesolde=="2012") { val2012=montantsolde; }
						if(codesolde=="2065") { val2065=montantsolde; }
						if(codesolde=="2066") { val2066=montantsolde; }
						if(codesolde=="2231") { val2231=montantsolde; }
						if(codesolde=="2232") { val2232=montantsolde; }
						if(codesolde=="2245") { val2245=montantsolde; }
						if(codesolde=="2246") { val2246=montantsolde; }
						if(codesolde=="2257") { val2257=montantsolde; }
						if(codesolde=="2258") { val2258=montantsolde; }
						if(codesolde=="2259") { val2259=montantsolde; }
						if(codesolde=="2260") { val2260=montantsolde; }
						if(codesolde=="2401") { val2401=montantsolde; }
						if(codesolde=="2402") { val2402=montantsolde; }
						if(codesolde=="2403") { val2403=montantsolde; }
						if(codesolde=="2404") { val2404=montantsolde; }
						if(codesolde=="2415") { val2415=montantsolde; }
						if(codesolde=="2416") { val2416=montantsolde; }
						if(codesolde=="2429") { val2429=montantsolde; }
						if(codesolde=="2430") { val2430=montantsolde; }
						if(codesolde=="2475") { val2475=montantsolde; }
						if(codesolde=="2476") { val2476=montantsolde; }
						if(codesolde=="2485") { val2485=montantsolde; }
						if(codesolde=="2486") { val2486=montantsolde; }
						if(codesolde=="2487") { val2487=montantsolde; }
						if(codesolde=="2488") { val2488=montantsolde; }
						if(codesolde=="2529") { val2529=montantsolde; }
						if(codesolde=="2530") { val2530=montantsolde; }
						if(codesolde=="2955") { val2955=montantsolde; }
						if(codesolde=="2956") { val2956=montantsolde; }
						if(codesolde=="2957") { val2957=montantsolde; }
						if(codesolde=="2958") { val2958=montantsolde; }
						#endregion
						}
					// Runs for every entry, skipped ones included. On cancellation the method
					// returns before the comment, the category fields, the checks and both
					// end-element calls.
					this.cdffile.CancelWorkAction();
					if(this.cdffile.IsCancelled==true) { return; }
					// Progress advances by one per account entry.
					this.cdffile.UpdateJauge(1);
					}
				}

			// An empty string writes nothing; any other value, null included, passes this test.
			if(_commentairegl!="")
				{ 
				this.cdffile.CDFXMLWriteElementID("2385",_commentairegl);
				}

			// Employee count is written from 2019 on, even when it is zero.
			if(_annee>=2019)
				{
				this.cdffile.CDFXMLWriteElementID("2939",_nbreemployes);
				}

			// Category flags are written from 2020 on. An undefined category writes none, and so
			// does any value without a case below.
			if((_annee>=2020)&&(_ececategorisation!=SqlData.ECategorisationEntreprise.eceNonDefini))
				{
				#region catégorisation
				switch(_ececategorisation)
					{
					// Exempt category writes one flag, and large category writes three fixed
					// flags; neither depends on the document types.
					case SqlData.ECategorisationEntreprise.eceDispenseBLPP:
						this.cdffile.CDFXMLWriteElementID("2952",true);
						break;

					case SqlData.ECategorisationEntreprise.eceGrandeEntreprise:
						this.cdffile.CDFXMLWriteElementID("2940",true);
						this.cdffile.CDFXMLWriteElementID("2941",true);
						this.cdffile.CDFXMLWriteElementID("2942",true);
						break;

					// Medium category writes two fixed flags plus one chosen by whether
					// _typedocumentpp is abridged.
					case SqlData.ECategorisationEntreprise.eceMoyenneEntreprise:
						this.cdffile.CDFXMLWriteElementID("2943",true);
						this.cdffile.CDFXMLWriteElementID("2944",true);
						if(_typedocumentpp==ETypeDocumentCDF_CAN.ecanDocumentAbrege)
							{ this.cdffile.CDFXMLWriteElementID("2945",true); } else
							{ this.cdffile.CDFXMLWriteElementID("2946",true); }
						break;

					// Small category writes one fixed flag, one chosen by _typedocumentbl and one
					// chosen by _typedocumentpp, so exactly three flags come out.
					case SqlData.ECategorisationEntreprise.ecePetiteEntreprise:
						this.cdffile.CDFXMLWriteElementID("2947",true);
						if(_typedocumentbl==ETypeDocumentCDF_CAN.ecanDocumentAbrege)
							{ this.cdffile.CDFXMLWriteElementID("2948",true); } else
							{ this.cdffile.CDFXMLWriteElementID("2950",true); }
						if(_typedocumentpp==ETypeDocumentCDF_CAN.ecanDocumentAbrege)
							{ this.cdffile.CDFXMLWriteElementID("2949",true); } else
							{ this.cdffile.CDFXMLWriteElementID("2951",true); }
						break;
					}
				#endregion
				}

			#region contrôles
			// Message templates in which {0} and {1} take field codes. The checks only add
			// messages through AddErrorMessage; they neither stop nor change the output already
			// written.
			string contientvide, contientzero, contientidentique, contientsomme, contientdiff;
			contientvide="Le champ {0} doit ête vide.";
			contientzero="Le champ {0} doit ête zéro.";
			contientidentique="Le champ {0} doit être identique au champ {1}";
			contientsomme="Le champ {0} doit être identique aux champs {1}";
			contientdiff="Le champ {0} ne respecte pas les critères de différence.";

			// For 2013 to 2019, values are compared as two-decimal strings with '.' turned into
			// ','. The result therefore does not depend on whether the current culture uses a dot
			// or a comma. Values that match after rounding to cents pass: 10.004 and 10.001 both
			// give "10,00".
			if((_annee>=2013)&&(_annee<=2019))
				{
				string val;
				//0161 Total général produits
				val=String.Format("{0:0.00}",val0161).Replace(".",",");
				if(val!=String.Format("{0:0.00}",val2257).Replace(".",","))
					{ this.cdffile.AddErrorMessage(String.Format(contientidentique,"0161","2257")); }
				//0162 Total général charges
				val=String.Format("{0:0.00}",val0162).Replace(".",",");
				if(val!=String.Format("{0:0.00}",val2258).Replace(".",","))
					{ this.cdffile.AddErrorMessage(String.Format(contientidentique,"0162","2258")); }
				//1111 IA - Charges non déductibles
				val=String.Format("{0:0.00}",val1111).Replace(".",",");
				if(val!="0,00")
					{ this.cdffile.AddErrorMessage(String.Format(contientvide,"1111")); }
				//1112 IA - Charges déductibles
				val=String.Format("{0:0.00}",val1112).Replace(".",",");
				if(val!="0,00")
					{ this.cdffile.AddErrorMessage(String.Format(contientdiff,"1112")); }
				}
			
			// From 2020 on, the pairs 0117/2259 and 0118/2260 are still compared as rounded
			// strings. The remaining checks compare the decimals exactly, with no rounding.
			if(_annee>=2020)
				{
				string val;
				//0117 1 ch. exploit.
				val=String.Format("{0:0.00}",val0117).Replace(".",",");
				if(val!=String.Format("{0:0.00}",val2259).Replace(".",","))
					{ this.cdffile.AddErrorMessage(String.Format(contientidentique,"0117","2259")); }
				//0118 2 ch. exploit.
				val=String.Format("{0:0.00}",val0118).Replace(".",",");
				if(val!=String.Format("{0:0.00}",val2260).Replace(".",","))
					{ this.cdffile.AddErrorMessage(String.Format(contientidentique,"0118","2260")); }
				//0161 = 1111 - 1112
				decimal val16=val1111-val1112;
				decimal val0257=val2258-val2257;
				
				if(val0161!=val16)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"0161","(1111 - 1112)")); }
				if(val0161!=val0257)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"0161","(2258 - 2257)")); }

				//1111 = 0101 + 0119 + 2401 + 2403 + 0157 + 0163 + 2415 + 0181 + 2429 + 0291 + 0307 + 0359 + 2475 + 0483 + 0517 + 2485 + 2487 + 0555 + 0565 + 0595 + 0657 + 0805 + 0811 + 0853 + 0907 + 0987 + 1053 + 2529 + 1091
				decimal val1111_somme=val0101+val0119+val2401+val2403+val0157+val0163+val2415+val0181+val2429+val0291+val0307+
										val0359+val2475+val0483+val0517+val2485+val2487+val0555+val0565+val0595+val0657+val0805+
										val0811+val0853+val0907+val0987+val1053+val2529+val1091;
				// Each sum check uses the balances captured in the loop, so a code missing from
				// the account list adds zero and an entry that was not written still counts.
				if(val1111!=val1111_somme)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"1111","(0101 + 0119 + 2401 + 2403 + 0157 + 0163 + 2415 + 0181 + 2429 + 0291 + 0307 + 0359 + 2475 + 0483 + 0517 + 2485 + 2487 + 0555 + 0565 + 0595 + 0657 + 0805 + 0811 + 0853 + 0907 + 0987 + 1053 + 2529 + 1091)")); }

				//1112 = 0102 + 0120 + 2402 + 2404 + 0158 + 0164 + 2416 + 0182 + 2430 + 0292 + 0308 + 0360 + 2476 + 0484 + 0518 + 2486 + 2488 + 0556 + 0566 + 0596 + 0658 + 0806 + 0812 + 0854 + 0908 + 0988 + 1054 + 2530 + 1092
				decimal val1112_somme=val0102+val0120+val2402+val2404+val0158+val0164+val2416+val0182+val2430+val0292+val0308+
										val0360+val2476+val0484+val0518+val2486+val2488+val0556+val0566+val0596+val0658+val0806+
										val0812+val0854+val0908+val0988+val1054+val2530+val1092;
				if(val1112!=val1112_somme)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"1112",
							"(0102 + 0120 + 2402 + 2404 + 0158 + 0164 + 2416 + 0182 + 2430 + 0292 + 0308 + 0360 + 2476 + 0484 + 0518 + 2486 + 2488 + 0556 + 0566 + 0596 + 0658 + 0806 + 0812 + 0854 + 0908 + 0988 + 1054 + 2530 + 1092)")); }

				//2257 = 1113 + 1231 + 1445 + 1527 + 1587 + 1661 + 1801 + 1835 + 1851 + 1907 + 1931 + 1961 + 2011 + 2065 + 2231 + 2245
				decimal val2257_somme=val1113+val1231+val1445+val1527+val1587+val1661+val1801+val1835+val1851+val1907+val1931+
										val1961+val2011+val2065+val2231+val2245;
				if(val2257!=val2257_somme)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"2257","(1113 + 1231 + 1445 + 1527 + 1587 + 1661 + 1801 + 1835 + 1851 + 1907 + 1931 + 1961 + 2011 + 2065 + 2231 + 2245)")); }

				//2258 = 1114 + 1232 + 1446 + 1528 + 1588 + 1662 + 1802 + 1836 + 1852 + 1908 + 1932 + 1962 + 2012 + 2066 + 2232 + 2246
				decimal val2258_somme=val1114+val1232+val1446+val1528+val1588+val1662+val1802+val1836+val1852+val1908+val1932+
										val1962+val2012+val2066+val2232+val2246;
				if(val2258!=val2258_somme)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"2258","(1114 + 1232 + 1446 + 1528 + 1588 + 1662 + 1802 + 1836 + 1852 + 1908 + 1932 + 1962 + 2012 + 2066 + 2232 + 2246)")); }

				//2955
				val=String.Format("{0:0.00}",val2955).Replace(".",",");
				// Both 2955 and 2956 must format to "0,00"; the two checks differ only in their
				// message text.
				if(val!="0,00")
					{ this.cdffile.AddErrorMessage(String.Format(contientvide,"2955")); }

				//2956
				val=String.Format("{0:0.00}",val2956).Replace(".",",");
				if(val!="0,00")
					{ this.cdffile.AddErrorMessage(String.Format(contientzero,"2956")); }

				//2957 = 1111 + 2257
				decimal val2957_somme=val1111+val2257;
				// These totals combine section values checked above. For example, 1111=500 and
				// 2257=40 require 2957=540.
				if(val2957!=val2957_somme)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"2957","(1111 + 2257)")); }

				//2958 = 1112 + 2258
				decimal val2958_somme=val1112+val2258;
				if(val2958!=val2958_somme)
					{ this.cdffile.AddErrorMessage(String.Format(contientsomme,"2958","(1112 + 2258)")); }

				}

			#endregion

			// Closes FormData, then Declaration, in the reverse of the order they were opened.
			this.cdffile.CDFXMLWriteEndElement();
			this.cdffile.CDFXMLWriteEndElement();
			}

		}
	}
