namespace SerializeHelper.Model
{
	/// <summary>
	/// Vorgaben für den Dialog, in welchem der Aufrufer den Dateinamen des Exports wählt.
	/// </summary>
	public class ExportSettingsParameters
	{
		public string DefaultExt { get; set; }
		public string FileName { get; set; }
		public string Filter { get; set; }
	}

	/// <summary>
	/// Vorgaben für den Dialog, in welchem der Aufrufer die zu importierende Datei wählt.
	/// </summary>
	public class ImportSettingsParamters
	{
		public string DefaultExt { get; set; }
		public string Filter { get; set; }
	}

	/// <summary>
	/// Die Antwort des Import-Dialogs: ob eine Datei gewählt wurde, und welche.
	/// </summary>
	public class ImportSettingsReturnParamters
	{
		public bool Success { get; set; }
		public string FileName { get; set; }
	}
}
