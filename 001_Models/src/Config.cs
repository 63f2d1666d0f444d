/*
 * Plain settings holder with public fields only; nothing here sets defaults or checks values.
 */
namespace Models
{
	public class Config
	{
		public int Confidence;

		public bool SortMolsConfidence;
		public MoleculeAlignment MoleculeAlignment;
		public StretchMatches StretchMatches;
		public StretchMatchgroups StretchMatchgroups;

		public bool TestMode;
		
	}

}
