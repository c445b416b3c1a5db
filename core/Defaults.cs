namespace Eco.Welbeto
{
	/// <summary>
	/// Settings shared by the toolbox modules.
	/// </summary>
	public static class Defaults
	{
		/// <summary>
		/// Folder of the modules' config files, under the server's working folder.
		/// </summary>
		public static readonly string configsPath = "Configs";
	}
}
