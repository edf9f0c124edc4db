/*
 * Keeps one settings object of type T in a single file, stored as XML or binary, and can restore
 * it from dated backup copies or move it through exported and imported .bak files. The constructor
 * fixes the settings folder, the file name and the backup folder, then reads the list of existing
 * backups. SaveSettings first copies the current file to a dated backup name, trims old backups to
 * NumberOfSettingsBackups and refreshes SettingsBackupFiles, and only then writes the new object.
 * Loading, import and export hand the actual reading and writing to Deserializer and Serializer,
 * and outcomes are reported through the assignable delegate properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SerializeHelper.Model;

namespace SerializeHelper
{
    /// <summary>
    /// AppSettingsHelper
    /// </summary>
    public class AppSettingsHelper<T> where T : class
    {
        // ==========================================
        // Properties
        // ==========================================
        #region Public Properties

        /// <summary>
        /// Get/Set default application settings.
        /// </summary>
        public T DefaultSettings { get; set; }

        /// <summary>
        /// Get find backup files in backup path.
        /// </summary>
        public List<SettingsBackupFile> SettingsBackupFiles { get; private set; }

        /// <summary>
        /// Get/Set max number of settings backup files which are saved in backup path. Set NULL for unlimited number.
        /// </summary>
        public int? NumberOfSettingsBackups { get; set; } = 10;

        #endregion

        // ==========================================
        // Functions
        // ==========================================
        #region Public Functions
        /// <summary>
        /// AppSettingsHelper
        /// </summary>
        /// <param name="settingsPath">Application setting folder path</param>
        /// <param name="settingsFileType">Application setting file type</param>
        /// <param name="customFilename">Custom application settings file name</param>
        /// <param name="backupSettingsType">Setting backup file type</param>
        /// <param name="customBackupPath">Custom backup path name</param>
        public AppSettingsHelper(string settingsPath, SettingsFileType settingsFileType, string customFilename = null, BackupSettingsType backupSettingsType = BackupSettingsType.None, string customBackupPath = null)
        {
            // Save to private variable
            _settingsPath = settingsPath;
            _settingsFileType = settingsFileType;
            _backupSettingsType = backupSettingsType;
            // A blank or whitespace custom backup path puts the backups in the same folder as the
            // settings file.
            _backupSettingsPath = string.IsNullOrWhiteSpace(customBackupPath) ? settingsPath : customBackupPath;

            // Only XML and Binary get a default file name, Settings.config or Settings.bin, and
            // the default is used whenever customFilename is blank.
            switch (settingsFileType)
            {
                case SettingsFileType.XML:
                    _filename = string.IsNullOrWhiteSpace(customFilename) ? "Settings.config" : customFilename;
                    break;

                case SettingsFileType.Binary:
                    _filename = string.IsNullOrWhiteSpace(customFilename) ? "Settings.bin" : customFilename;
                    break;
            }

            // Load all backups
            SettingsBackupFiles = LoadBackupSettings();
        }

        /// <summary>
        /// Load settings from file.
        /// </summary>
        /// <returns></returns>
        public T LoadSettings(SettingsBackupFile backupFile = null)
        {
            // Stays null for a file type outside the two cases, so the method then returns null
            // without raising either delegate.
            T settings = null;

            switch (_settingsFileType)
            {
                case SettingsFileType.XML:

                    SerializeHelperReturnParameter returnValue;
                    // With no backupFile the main folder and file name are used; a backup file
                    // supplies its own folder and name instead. DefaultSettings is handed to the
                    // deserializer along with the path.
                    settings = new Deserializer().OpenFromXml<T>(backupFile?.SettingsFilePath ?? _settingsPath, out returnValue, DefaultSettings, backupFile?.SettingsFileName ?? _filename);

                    // The failure delegate receives the exception carried in the return value, and
                    // whatever the deserializer returned is still passed back to the caller.
                    if (!returnValue.Successful)
                    {
                        LoadSettingsFailed?.Invoke(returnValue.Exception);
                    }
                    else
                    {
                        LoadedSettingsSuccess?.Invoke();
                    }
                    break;

                case SettingsFileType.Binary:

                    SerializeHelperReturnParameter returnValue1;
                    // Same flow as the XML case, using the binary reader.
                    settings = new Deserializer().OpenFromBinary<T>(backupFile?.SettingsFilePath ?? _settingsPath, out returnValue1, DefaultSettings, backupFile?.SettingsFileName ?? _filename);

                    if (!returnValue1.Successful)
                    {
                        LoadSettingsFailed?.Invoke(returnValue1.Exception);
                    }
                    else
                    {
                        LoadedSettingsSuccess?.Invoke();
                    }
                    break;

            }

            return settings;
        }

        /// <summary>
        /// Save settings to file
        /// </summary>
        /// <param name="settings">Application settings</param>
        public void SaveSettings(T settings)
        {
            // Copy old config file for backup
            try
            {
                // The copy is taken from the file still on disk before the new settings overwrite
                // it, so a backup holds the previous version.
                var settingsFile = Path.Combine(_settingsPath, _filename);
                // On the very first save there is no file yet, so no backup is made.
                if (File.Exists(settingsFile))
                {
                    // BackupSettingsType.None skips the backup copy here; a null
                    // NumberOfSettingsBackups keeps every backup.
                    if (_backupSettingsType != BackupSettingsType.None)
                    {
                        var p = CreateDatedFile(_filename, _backupSettingsType);

                        // The dated name turns this into a once-per-period check: with Daily only
                        // the first save of a day copies the old file and later saves that day
                        // keep that copy; with EverySave two saves within the same second share
                        // one name, so the second is not backed up.
                        if (!File.Exists(p))
                        {
                            // A custom backup folder may not exist yet, so it is created before
                            // the copy.
                            if (!Directory.Exists(Path.GetDirectoryName(p)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(p));
                            }

                            File.Copy(settingsFile, p);

                            // Cleanup runs after the copy, so the new backup counts toward the
                            // limit.
                            CleanupBackupFiles();

                            // Refreshed so callers see both the new file and any deletions made by
                            // the cleanup.
                            SettingsBackupFiles = LoadBackupSettings();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed backup is reported, but it does not stop the save below.
                BackupSettingsFailed?.Invoke(ex);
            }

            // Save
            try
            {
                // Write failures reported in the return value and exceptions thrown here both
                // reach SaveSettingsFailed; there is no success delegate for saving.
                switch (_settingsFileType)
                {
                    case SettingsFileType.XML:
                        SerializeHelperReturnParameter returnValue;

                        returnValue = new Serializer().SaveObjectToXml(settings, _settingsPath, _filename);

                        if (!returnValue.Successful)
                        {
                            SaveSettingsFailed?.Invoke(returnValue.Exception);
                        }
                        break;

                    case SettingsFileType.Binary:
                        SerializeHelperReturnParameter returnValue1;

                        returnValue1 = new Serializer().SaveObjectToBinary(settings, _settingsPath, _filename);

                        if (!returnValue1.Successful)
                        {
                            SaveSettingsFailed?.Invoke(returnValue1.Exception);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                SaveSettingsFailed?.Invoke(ex);
            }
        }

        /// <summary>
        /// Export settings to file.
        /// </summary>
        /// <param name="settings">Application settings model</param>
        /// <param name="onExport">Filedialog delegate</param>
        /// <param name="exportFilename">Export file name.</param>
        public void ExportSettings(T settings, Func<ExportSettingsParameters, bool> onExport, string exportFilename = null)
        {
            // These parameters go to the caller's dialog delegate. The default name has the form
            // Export-(dd-MM-yyyy_HH-mm) from the local time, and .bak is only the suggested
            // extension, since the content follows the configured XML or binary format.
            var p = new ExportSettingsParameters()
            {
                DefaultExt = ".bak",
                FileName = string.IsNullOrWhiteSpace(exportFilename) ? $"Export-({DateTime.Now:dd-MM-yyyy_HH-mm})" : exportFilename,
                Filter = "Backup files (*.bak)|*.bak"
            };

            // A null delegate or a false return cancels the export without raising any delegate.
            // The delegate may replace FileName, and the value read after it returns is the one
            // written.
            if (onExport != null && onExport(p))
            {
                var path = p.FileName;

                // Save
                try
                {
                    switch (_settingsFileType)
                    {
                        case SettingsFileType.XML:
                            SerializeHelperReturnParameter returnValue;

                            // The chosen path is split back into folder and file name because the
                            // serializer takes them separately.
                            returnValue = new Serializer().SaveObjectToXml(settings, Path.GetDirectoryName(path), Path.GetFileName(path));

                            if (!returnValue.Successful)
                            {
                                ExportFailed?.Invoke(returnValue.Exception);
                                // Returning here keeps ExportSuccess from firing after a failure.
                                return;
                            }
                            break;

                        case SettingsFileType.Binary:
                            SerializeHelperReturnParameter returnValue1;

                            returnValue1 = new Serializer().SaveObjectToBinary(settings, Path.GetDirectoryName(path), Path.GetFileName(path));

                            if (!returnValue1.Successful)
                            {
                                ExportFailed?.Invoke(returnValue1.Exception);
                                return;
                            }
                            break;
                    }

                    ExportSuccess?.Invoke();
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while writing are reported the same way as a failed return
                    // value.
                    ExportFailed?.Invoke(ex);
                }
            }
        }

        /// <summary>
        /// Import settings from file.
        /// </summary>
        /// <returns></returns>
        public T ImportSettings(Func<ImportSettingsParamters, ImportSettingsReturnParamters> onImportSettings)
        {
            T newSettings = null;
            // Only the extension and filter are suggested; the file to read comes back in the
            // delegate's result.
            var p = new ImportSettingsParamters()
            {
                DefaultExt = ".bak",                
                Filter = "Backup files (*.bak)|*.bak"
            };

            // A null delegate gives a null result, and a null result or a Success other than true
            // skips the read, so the method returns null.
            var result = onImportSettings?.Invoke(p);

            if (result?.Success == true)
            {
                var fileName = result.FileName;

                switch (_settingsFileType)
                {
                    case SettingsFileType.XML:
                        SerializeHelperReturnParameter returnValue2;
                        // As in LoadSettings, DefaultSettings is passed along with the chosen
                        // folder and file name.
                        newSettings = new Deserializer().OpenFromXml<T>(Path.GetDirectoryName(fileName), out returnValue2, DefaultSettings, Path.GetFileName(fileName));

                        if (!returnValue2.Successful)
                        {
                            ImportFailed?.Invoke(returnValue2.Exception);
                        }
                        else
                        {
                            ImportSuccess?.Invoke();
                        }
                        break;

                    case SettingsFileType.Binary:
                        SerializeHelperReturnParameter returnValue;
                        newSettings = new Deserializer().OpenFromBinary<T>(Path.GetDirectoryName(fileName), out returnValue, DefaultSettings, Path.GetFileName(fileName));

                        if (!returnValue.Successful)
                        {
                            ImportFailed?.Invoke(returnValue.Exception);
                        }
                        else
                        {
                            ImportSuccess?.Invoke();
                        }
                        break;
                }
            }

            return newSettings;
        }

        #endregion

        // ==========================================
        // Events
        // ==========================================
        #region Public Delegates
        public delegate void BackupSettingsFailedDelegate(Exception exception);
        public delegate void ExportFailedDelegate(Exception exception);
        public delegate void ExportSuccessDelegate();
        public delegate void ImportFailedDelegate(Exception exception);
        public delegate void ImportSuccessDelegate();
        public delegate void LoadSettingsFailedDelegate(Exception exception);
        public delegate void LoadedSettingsSuccessDelegate();
        public delegate void SaveSettingsFailedDelegate(Exception exception);
        #endregion

        #region Public Events
        /// <summary>
        /// These are plain delegate properties rather than events: assigning one replaces any
        /// earlier handler, and an unassigned one is skipped by the null-conditional calls.
        /// </summary>
        public LoadSettingsFailedDelegate LoadSettingsFailed { get; set; }
        public LoadedSettingsSuccessDelegate LoadedSettingsSuccess { get; set; }
        public SaveSettingsFailedDelegate SaveSettingsFailed { get; set; }
        public BackupSettingsFailedDelegate BackupSettingsFailed { get; set; }
        public ExportFailedDelegate ExportFailed { get; set; }
        public ExportSuccessDelegate ExportSuccess { get; set; }
        public ImportFailedDelegate ImportFailed { get; set; }
        public ImportSuccessDelegate ImportSuccess { get; set; }
        #endregion
        // ==========================================
        // Private Variables
        // ==========================================
        #region Private Variables
        private readonly string _settingsPath;
        private readonly SettingsFileType _settingsFileType;
        /// <summary>
        /// Folder that is scanned for backups and written to; it equals _settingsPath unless a
        /// custom backup path was given.
        /// </summary>
        private readonly string _backupSettingsPath;
        private readonly string _filename;
        private BackupSettingsType _backupSettingsType;

        #endregion
        // ==========================================
        // Private Functions
        // ==========================================
        #region Private Functions

        private string CreateDatedFile(string name, BackupSettingsType backupSettingsType)
        {
            // The extension is dropped and .bak added, so Settings.config backs up as
            // Settings-Backup-<stamp>.bak, the same -Backup- and .bak pattern LoadBackupSettings
            // looks for.
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(name);

            switch (backupSettingsType)
            {
                case BackupSettingsType.Daily:
                    // The Daily stamp is yyyyMMdd, giving one name per calendar day.
                    return Path.Combine(_backupSettingsPath, $"{nameWithoutExtension}-Backup-{DateTime.Now:yyyyMMdd}.bak");

                case BackupSettingsType.Weekly:
                    // The year the week belongs to and the week number are joined without
                    // padding, so week 7 gives yyyy7 and week 17 gives yyyy17.
                    return Path.Combine(_backupSettingsPath, $"{nameWithoutExtension}-Backup-{ISOWeek.GetYear(DateTime.Now)}{GetWeekOfYear(DateTime.Now)}.bak");

                case BackupSettingsType.EverySave:
                    // EverySave and any other value use a stamp accurate to the second.
                    return Path.Combine(_backupSettingsPath, $"{nameWithoutExtension}-Backup-{DateTime.Now:yyyyMMddHHmmss}.bak");

                default:
                    return Path.Combine(_backupSettingsPath, $"{nameWithoutExtension}-Backup-{DateTime.Now:yyyyMMddHHmmss}.bak");
            }
        }

        private List<SettingsBackupFile> LoadBackupSettings()
        {
            // Returns null rather than an empty list when the backup folder does not exist, so
            // SettingsBackupFiles can be null until a backup creates the folder.
            if (!Directory.Exists(_backupSettingsPath)) return null;

            var files = Directory.GetFiles(_backupSettingsPath);

            if (files == null) return null;

            // The match is made against the full path string, not only the file name.
            var onlyBackupFiles = files.Where(x => x.Contains("-Backup-") && x.EndsWith(".bak"));

            if (onlyBackupFiles == null) return null;

            // Each match becomes a SettingsBackupFile built from its path.
            return onlyBackupFiles.Select(x => new SettingsBackupFile(x)).ToList();
        }

        private void CleanupBackupFiles()
        {
            // A null limit keeps every backup.
            if (NumberOfSettingsBackups == null) return;

            var currentBackupFiles = LoadBackupSettings();

            // Deletes the oldest file by SettingsTime one at a time and rescans after each
            // deletion until the count is within the limit. For example, a limit of 10 with 12
            // files removes the two oldest, while a limit of 0 removes every backup, including the
            // one just made.
            while (currentBackupFiles.Count > NumberOfSettingsBackups)
            {
                var fileToDelete = currentBackupFiles.OrderBy(x => x.SettingsTime).First();
                File.Delete(fileToDelete.SettingsFullpath);
                currentBackupFiles = LoadBackupSettings();
            }
        }

        /// <summary>
        /// Gives the ISO 8601 week number, which is paired above with ISOWeek.GetYear. For example,
        /// a Wednesday 31 December moves to Saturday 3 January, which the first-four-day rule puts
        /// in week 1, matching the ISO year of the following January.
        /// </summary>
        private int GetWeekOfYear(DateTime time)
        {
            // Seriously cheat.  If its Mon, Tue, or Wed, then it'll 
            // Be the same week# as whatever Thursday, Friday or Sat are,
            // and we always get those right
            DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
            // Monday to Wednesday are moved forward three days into Thursday to Saturday of the
            // same Monday-based week, which GetWeekOfYear numbers consistently.
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                time = time.AddDays(3);
            }

            // Return the week of our adjusted day
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
        #endregion
    }
}
