using System.Collections.Generic;

namespace SerializeHelper.Model
{
	/// <summary>
	/// Optionen für das generische Öffnen von XML-Dateien.
	/// </summary>
	public class GenericDeserializeOptions
	{
		/// <summary>
		/// Ordnet einem Property-Namen den Tag-Namen zu, unter welchem es in der XML-Datei steht.
		/// </summary>
		public Dictionary<string, string> PropertyMappings { get; set; } = new Dictionary<string, string>();
	}
}
