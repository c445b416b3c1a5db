// Small working replacement of the outside framework's file manager (Eco.EM.Framework.FileManager): an object as
// JSON in folder/name.json, with type names where the declared type isn't the stored one.
namespace Eco.EM.Framework.FileManager
{
	using System.IO;
	using Newtonsoft.Json;

	public static class FileManager<T> where T : new()
	{
		/// <summary>
		/// Collections are replaced, not added to, so what is read is exactly what was written.
		/// </summary>
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Formatting = Formatting.Indented,
		};

		/// <summary>
		/// A new T when the file isn't there yet.
		/// </summary>
		public static T ReadTypeHandledFromFile(string folder, string name)
		{
			string path = Path.Combine(folder, name + ".json");
			return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), settings) : new T();
		}

		public static void WriteTypeHandledToFile(T obj, string folder, string name)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, name + ".json"), JsonConvert.SerializeObject(obj, settings));
		}
	}
}
