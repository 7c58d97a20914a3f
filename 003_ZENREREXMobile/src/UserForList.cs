/*
 * Adds nothing to UserBase and only gives entries in user lists a separate type.
 */
namespace ZENREREX.Mobile
{
	public class UserForList: UserBase
	{
		public UserForList ()
		{
		}
	}
}
