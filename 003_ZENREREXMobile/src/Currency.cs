/*
 * Currency lookup whose text form is its Symbol, not trimmed, unlike the name-based lookups.
 */
namespace ZENREREX.Mobile
{
  public class Currency : ObjectBase
	{
		public string Name { get; set; }

		public string Symbol { get; set; }

		public override string ToString()
		{
			return Symbol;
		}
	}
}
