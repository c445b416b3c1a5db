// Small working replacement of the outside framework's groups (Eco.EM.Framework.Groups): named groups of users,
// each user known by a Steam id and an SLG id.
namespace Eco.EM.Framework.Groups
{
	using System.Collections.Generic;

	/// <summary>
	/// Something that groups may be allowed to use.
	/// </summary>
	public interface IGroupAuthorizable
	{
		string Identifier { get; }

		bool Permit(SimpleGroupUser user);
	}

	/// <summary>
	/// A group member.
	/// </summary>
	public class SimpleGroupUser
	{
		public string SteamID { get; set; }

		public string SlgID { get; set; }
	}

	public class Group
	{
		public string GroupName { get; set; }

		public List<SimpleGroupUser> GroupUsers { get; set; } = new List<SimpleGroupUser>();
	}

	/// <summary>
	/// The server's groups.
	/// </summary>
	public class GroupsManager
	{
		public static GroupsData Data { get; } = new GroupsData();
	}

	public class GroupsData
	{
		public List<Group> Groups { get; } = new List<Group>();
	}
}
