/*
 * Title with male and female names and prefixes; ToString shows only the male name.
 */
using ZENREREX.Core;

namespace ZENREREX.Mobile
{
	public class Title: ObjectBase
	{
		public string NameMale { get; set; }
		public string NameFemale { get; set; }
		public string PrefixMale { get; set; }
		public string PrefixFemale { get; set; }

		public override string ToString ()
		{
			return NameMale;
		}
	}
}
