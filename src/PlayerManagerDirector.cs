namespace Eco.Welbeto.PlayerManager
{
	using Eco.Core.Plugins;
	using Eco.Core.Plugins.Interfaces;
	using Eco.EM.Framework.FileManager;
	using System;
	using System.IO;

	/// <summary>
	/// Player Manager module.
	/// </summary>
	internal class PlayerManagerDirector : IModKitPlugin, IServerPlugin
	{
		/// <summary>
		/// Gets lock object for saving configs.
		/// </summary>
		public static readonly object configSaveLock = new object();

		/// <summary>
		/// Player Manager module settings configuration.
		/// </summary>
		public static Config Config { get; private set; }

		/// <summary>
		/// Loads the config at plugin construction, and writes a file only when none exists, so
		/// existing settings are never overwritten at start.
		/// </summary>
		public PlayerManagerDirector()
		{
			Config = LoadConfig();
			if (!File.Exists(Config.configFullNamePath))
			{
				SaveConfig();
			}
			// Check core version if compatible with this.
			Helpers.Format.CoreCorrectVersion(new Version(1, 0, 3));
		}

		public string GetStatus()
		{
			return "Loaded.";
		}

		public override string ToString()
		{
			return "WelbetoToolbox Player Manager";
		}

		/// <summary>
		/// Returns the default settings when reading fails, after logging the error to the console.
		/// </summary>
		public static Config LoadConfig()
		{
			try
			{
				return FileManager<Config>.ReadTypeHandledFromFile(Defaults.configsPath, PlayerManager.Config.moduleName);
			}
			catch (Exception exc)
			{
				Welbeto.Errors.ErrorConsoleLoadingData(Config.configFullName, exc);
				return new Config();
			}
		}

		/// <summary>
		/// Errors are logged rather than thrown, so a failed write does not stop the server.
		/// </summary>
		public static void SaveConfig()
		{
			try
			{
				FileManager<Config>.WriteTypeHandledToFile(Config, Defaults.configsPath, PlayerManager.Config.moduleName);
			}
			catch (Exception exc)
			{
				Welbeto.Errors.ErrorConsoleSavingData(Config.configFullName, exc);
			}
		}
	}
}
