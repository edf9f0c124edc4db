namespace SerializeHelper.Model
{
	/// <summary>
	/// Das Dateiformat, in welchem der AppSettingsHelper die Einstellungen speichert.
	/// </summary>
	public enum SettingsFileType
	{
		XML,
		Binary
	}

	/// <summary>
	/// Gibt an, wie oft der AppSettingsHelper vor dem Speichern eine Sicherung der Einstellungen anlegt.
	/// </summary>
	public enum BackupSettingsType
	{
		None,
		Daily,
		Weekly,
		EverySave
	}

	/// <summary>
	/// Die Methode, mit welcher Objekte binär serialisiert und deserialisiert werden.
	/// </summary>
	public enum BinarySerializationMethod
	{
		BianryFormatter,
		Salar,
		SalarWithCompression
	}
}
