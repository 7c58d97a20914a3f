/*
 * Adds no members to TicketBase and only gives list entries a separate type.
 */
namespace ZENREREX.Mobile
{
	public class TicketForList: TicketBase
	{
		public TicketForList ()
		{
		}
	}
}
