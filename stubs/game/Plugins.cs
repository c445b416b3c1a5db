// Stand-in for the game server's plug-in interfaces: the host creates each IModKitPlugin of a loaded assembly.
namespace Eco.Core.Plugins.Interfaces
{
	/// <summary>
	/// A plug-in the host creates at start and asks for its status.
	/// </summary>
	public interface IModKitPlugin
	{
		string GetStatus();
	}

	/// <summary>
	/// Marks a plug-in that runs on the server.
	/// </summary>
	public interface IServerPlugin
	{
	}
}
