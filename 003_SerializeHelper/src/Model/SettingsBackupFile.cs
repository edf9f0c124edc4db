using System;
using System.IO;

namespace SerializeHelper.Model
{
	/// <summary>
	/// Eine Sicherungsdatei der Einstellungen, aufgeteilt in Ordner und Dateiname.
	/// </summary>
	public class SettingsBackupFile
	{
		public string SettingsFilePath { get; }
		public string SettingsFileName { get; }
		public string SettingsFullpath { get; }

		/// <summary>
		/// Der Zeitpunkt, zu dem der gesicherte Inhalt geschrieben wurde; die älteste Sicherung wird zuerst gelöscht.
		/// </summary>
		public DateTime SettingsTime { get; }

		public SettingsBackupFile(string fullPath)
		{
			SettingsFullpath = fullPath;
			SettingsFilePath = Path.GetDirectoryName(fullPath);
			SettingsFileName = Path.GetFileName(fullPath);
			SettingsTime = File.GetLastWriteTime(fullPath);
		}
	}
}
