/// <summary>
/// A user of the simulator; features are unlocked by the user's access level.
/// </summary>
public class Object_User
{
	public enum UserAccessLevel
	{
		NONE = 0,
		Basic = 1,
		Advanced = 2,
		Expert = 3,
	}
}
