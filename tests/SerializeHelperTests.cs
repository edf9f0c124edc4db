/*
 * Exercises SerializeHelper end to end: XML, JSON and binary round trips through files, strings
 * and byte arrays, generic XML reading, the settings helper's save, backup, export and import,
 * DataSet and DataTable byte round trips, and MD5 helpers. Each test works in its own folder from
 * TempFolder.Create. Results are checked against the shared Value sample through AssertValue,
 * together with the Successful and FileDoesNotExist flags of the returned parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SerializeHelper;
using SerializeHelper.Model;
using Xunit;

namespace Tests
{
    [Serializable]
    public class Sample
    {
        public string Name { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Tags starts as an empty list, so a reader that never fills it leaves it empty rather
        /// than null; the unmapped generic read relies on that.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();
    }

    public class SerializeHelperTests
    {
        /// <summary>
        /// The name holds a non-ASCII letter, so every round trip also checks that text encoding
        /// survives.
        /// </summary>
        private static readonly Sample Value = new Sample { Name = "Übersicht", Count = 42, Tags = new List<string> { "a", "b" } };

        /// <summary>
        /// name defaults to Value's name; the generic list test passes another name for an item
        /// that shares only the count and tags.
        /// </summary>
        private static void AssertValue(Sample sample, string name = "Übersicht")
        {
            Assert.Equal(name, sample.Name);
            Assert.Equal(42, sample.Count);
            Assert.Equal(new[] { "a", "b" }, sample.Tags);
        }

        [Fact]
        public void XmlSavesAndOpensFromFileStringAndBytes()
        {
            // The target is a subfolder that does not exist yet, so saving must create it; with no
            // file name given, the file is named after the type, Sample.xml.
            var folder = Path.Combine(TempFolder.Create(), "sub");
            Assert.True(new Serializer().SaveObjectToXml(Value, folder).Successful);

            AssertValue(new Deserializer().OpenFromXml<Sample>(folder, out var ret));
            Assert.True(ret.Successful);
            var file = Path.Combine(folder, "Sample.xml");
            AssertValue(new Deserializer().OpenFromXmlString<Sample>(File.ReadAllText(file), out ret));
            AssertValue(new Deserializer().OpenFromXmlByteArray<Sample>(File.ReadAllBytes(file), out ret));
            Assert.True(ret.Successful);
            // The same file with a UTF-8 byte order mark put in front must still parse, so the
            // byte-array reader has to cope with the preamble.
            AssertValue(new Deserializer().OpenFromXmlByteArray<Sample>(Encoding.UTF8.GetPreamble().Concat(File.ReadAllBytes(file)).ToArray(), out ret));

            // A wrapper document with a sibling element before Sample checks that one named
            // element can be read out of a larger file.
            File.WriteAllText(Path.Combine(folder, "update.config"), "<Update><Other /><Sample><Name>Übersicht</Name><Count>42</Count><Tags><string>a</string><string>b</string></Tags></Sample></Update>");
            // The trailing arguments are: no default, the file name, no saving of a default, and
            // the element to read from.
            AssertValue(new Deserializer().OpenFromXml<Sample>(folder, out ret, null, "update.config", false, "Sample"));
        }

        [Fact]
        public void XmlMissingFileGivesDefaultAndCanSaveIt()
        {
            var folder = TempFolder.Create();

            // With a default and a missing file, the very same instance comes back with
            // FileDoesNotExist set, and nothing is written unless the next flag asks for it.
            var opened = new Deserializer().OpenFromXml(folder, out var ret, Value, "missing.xml");
            Assert.Same(Value, opened);
            Assert.True(ret.FileDoesNotExist);
            Assert.False(File.Exists(Path.Combine(folder, "missing.xml")));

            // Passing true saves the default when the file is missing, so the following open reads
            // real content from default.xml and FileDoesNotExist is false.
            new Deserializer().OpenFromXml(folder, out ret, Value, "default.xml", true);
            AssertValue(new Deserializer().OpenFromXml<Sample>(folder, "default.xml", out ret));
            Assert.False(ret.FileDoesNotExist);
        }

        [Fact]
        public void EmptyInputReportsFailure()
        {
            var deserializer = new Deserializer();

            // A whitespace string, an empty array and an empty JSON string each hand back the
            // given default instead of throwing, and all report failure; the generic reader, given
            // no default, returns null.
            Assert.Same(Value, deserializer.OpenFromXmlString(" ", out var xml, Value));
            Assert.Same(Value, deserializer.OpenFromXmlByteArray(new byte[0], out var bytes, Value));
            Assert.Same(Value, deserializer.OpenFromJsonString("", out var json, Value));
            Assert.Null(Deserializer.OpenObjectFromXmlStringGeneric<Sample>("", out var generic));
            Assert.All(new[] { xml, bytes, json, generic }, x => Assert.False(x.Successful));
        }

        [Fact]
        public void JsonSavesAndOpens()
        {
            var folder = TempFolder.Create();
            Assert.True(new Serializer().SaveObjectToJson(Value, folder, "value.json").Successful);

            AssertValue(new Deserializer().OpenFromJson<Sample>(folder, "value.json", out var ret));
            Assert.True(ret.Successful);
            AssertValue(new Deserializer().OpenFromJsonString<Sample>(File.ReadAllText(Path.Combine(folder, "value.json")), out ret));
            // A missing JSON file with no default gives null and sets FileDoesNotExist.
            Assert.True(new Deserializer().OpenFromJson<Sample>(folder, "none.json", out ret) == null && ret.FileDoesNotExist);
        }

        [Theory]
        [InlineData(BinarySerializationMethod.BianryFormatter)]
        [InlineData(BinarySerializationMethod.Salar)]
        [InlineData(BinarySerializationMethod.SalarWithCompression)]
        public void BinarySavesAndOpensWithEachMethod(BinarySerializationMethod method)
        {
            var folder = TempFolder.Create();
            // With no file name, binary output goes to Sample.bin; each method must read back its
            // own output both from the folder and from raw bytes.
            Assert.True(new Serializer().SaveObjectToBinary(Value, folder, null, method).Successful);

            AssertValue(new Deserializer().OpenFromBinary<Sample>(folder, out var ret, null, null, false, method));
            Assert.True(ret.Successful);
            AssertValue(new Deserializer().OpenFromByteArray<Sample>(File.ReadAllBytes(Path.Combine(folder, "Sample.bin")), out ret, null, method));
            Assert.True(ret.Successful);
        }

        [Fact]
        public void GenericXmlOpensWhateverTheCaseAndOrderWithMappings()
        {
            var folder = TempFolder.Create();
            var file = Path.Combine(folder, "generic.xml");
            // Element names differ in case from the properties, come out of order, and Tags is
            // stored under another name, so matching must ignore case and use the mapping.
            File.WriteAllText(file, "<sample><COUNT>42</COUNT><Etiketten><string>a</string><string>b</string></Etiketten><name>Übersicht</name></sample>");
            // The key is the property name and the value the element name; the value is lower case
            // while the file says Etiketten, so mapped names are matched without regard to case
            // too.
            var options = new GenericDeserializeOptions { PropertyMappings = { { "Tags", "etiketten" } } };

            SerializeHelperReturnParameter ret;
            // The file stays open for reading during the call, so the generic reader must open it
            // with shared read access.
            using (File.OpenRead(file))
                AssertValue(Deserializer.OpenObjectFromXmlGeneric<Sample>(file, out ret, options));
            Assert.True(ret.Successful);
            // Without the mapping, Etiketten matches no property and Tags keeps its empty initial
            // list.
            Assert.Empty(Deserializer.OpenObjectFromXmlGeneric<Sample>(file, out ret).Tags);

            // The first item has only a name, so its count stays zero; the second uses mixed
            // casing and the mapped element, giving count 42 and tags a and b.
            var list = Deserializer.OpenListFromXmlStringGeneric<Sample>("<list><item><Name>x</Name></item><item><count>42</count><etiketten><string>a</string><string>b</string></etiketten><NAME>y</NAME></item></list>", out ret, options);
            Assert.Equal(new[] { "x", "y" }, list.Select(x => x.Name));
            AssertValue(list[1], "y");
            // A missing file gives null and an unsuccessful result rather than an exception.
            Assert.Null(Deserializer.OpenListFromXmlGeneric<Sample>(Path.Combine(folder, "none.xml"), out ret));
            Assert.False(ret.Successful);
        }

        [Theory]
        [InlineData(SettingsFileType.XML)]
        [InlineData(SettingsFileType.Binary)]
        public void SettingsSaveLoadAndBackUpEverySave(SettingsFileType fileType)
        {
            var folder = TempFolder.Create();
            // With EverySave, a save over an existing file first backs it up, so two saves leave
            // exactly one backup, holding the first value.
            var helper = new AppSettingsHelper<Sample>(folder, fileType, null, BackupSettingsType.EverySave) { DefaultSettings = new Sample() };
            Exception failure = null;
            // Both failure callbacks write the same variable, so the final null check proves that
            // no load or save failed.
            helper.LoadSettingsFailed = x => failure = x;
            helper.SaveSettingsFailed = x => failure = x;

            helper.SaveSettings(Value);
            AssertValue(helper.LoadSettings());
            helper.SaveSettings(new Sample { Name = "neu" });

            Assert.Equal("neu", helper.LoadSettings().Name);
            var backup = Assert.Single(helper.SettingsBackupFiles);
            Assert.Contains("-Backup-", backup.SettingsFileName);
            AssertValue(helper.LoadSettings(backup));
            Assert.Null(failure);
        }

        [Fact]
        public void SettingsBackupsArePrunedToTheirNumber()
        {
            var folder = TempFolder.Create();
            // Backups are capped at two, and the settings file is app.config, so backups appear on
            // disk as app-Backup-*.bak.
            var helper = new AppSettingsHelper<Sample>(folder, SettingsFileType.XML, "app.config", BackupSettingsType.EverySave) { NumberOfSettingsBackups = 2 };

            for (var i = 1; i <= 4; i++)
            {
                helper.SaveSettings(new Sample { Name = "save " + i });
                // Saves are kept more than a second apart, so each one leaves its own backup file.
                Thread.Sleep(1100);
            }

            // Four saves give three backups, of saves 1 to 3; a cap of two drops the oldest,
            // leaving saves 2 and 3.
            Assert.Equal(new[] { "save 2", "save 3" }, helper.SettingsBackupFiles.Select(x => helper.LoadSettings(x).Name).OrderBy(x => x));
            Assert.Equal(2, Directory.GetFiles(folder, "app-Backup-*.bak").Length);

            // Clearing the cap stops pruning, so the fifth save adds a backup of save 4, for three
            // in all.
            helper.NumberOfSettingsBackups = null;
            helper.SaveSettings(new Sample { Name = "save 5" });
            Assert.Equal(3, helper.SettingsBackupFiles.Count);
        }

        [Theory]
        [InlineData(SettingsFileType.XML)]
        [InlineData(SettingsFileType.Binary)]
        public void SettingsExportAndImportThroughTheCallersDelegates(SettingsFileType fileType)
        {
            var folder = TempFolder.Create();
            var exportFile = Path.Combine(folder, "exports", "mine.bak");
            // Export and import take the file name from caller delegates; the exports folder does
            // not exist yet, so export must create it.
            var helper = new AppSettingsHelper<Sample>(folder, fileType);
            var imported = false;
            helper.ImportSuccess = () => imported = true;

            helper.ExportSettings(Value, x =>
            {
                x.FileName = exportFile;
                return true;
            });
            // Import reads whatever file the delegate returns and raises ImportSuccess when it
            // succeeds.
            AssertValue(helper.ImportSettings(x => new ImportSettingsReturnParamters { Success = true, FileName = exportFile }));
            Assert.True(imported);

            var calls = new List<string>();
            helper.ExportSuccess = () => calls.Add("success");
            helper.ExportFailed = x => calls.Add("failed");
            helper.ExportSettings(Value, x =>
            {
                // The new path puts a file under mine.bak, which already exists as a file, so the
                // write fails; only ExportFailed runs, and no exception escapes.
                x.FileName = Path.Combine(exportFile, "mine.bak");
                return true;
            });
            Assert.Equal(new[] { "failed" }, calls);
        }

        [Fact]
        public void CancelledImportGivesNull()
        {
            var helper = new AppSettingsHelper<Sample>(TempFolder.Create(), SettingsFileType.XML) { DefaultSettings = Value };

            // An import that the delegate reports as unsuccessful, or one with no delegate at all,
            // gives null even though DefaultSettings is set.
            Assert.Null(helper.ImportSettings(x => new ImportSettingsReturnParamters { Success = false }));
            Assert.Null(helper.ImportSettings(null));
        }

        [Fact]
        public void DataSetAndDataTableRoundTripThroughBytes()
        {
            // Two tables with int, string, decimal and DateTime columns check that table names,
            // order, column types and values survive the byte round trip.
            var dataSet = new DataSet("Daten");
            var first = dataSet.Tables.Add("Kunden");
            first.Columns.Add("ID", typeof(int));
            first.Columns.Add("Name", typeof(string));
            first.Rows.Add(1, "Müller");
            var second = dataSet.Tables.Add("Rechnungen");
            second.Columns.Add("Betrag", typeof(decimal));
            second.Columns.Add("Datum", typeof(DateTime));
            second.Rows.Add(12.5m, new DateTime(2026, 12, 1));

            var back = dataSet.SerializeToBinaryByteArray().DeserializeToDataSet();
            var table = first.SerializeToBinaryByteArray().DeserializeToDataTable();

            Assert.Equal(new[] { "Kunden", "Rechnungen" }, back.Tables.Cast<DataTable>().Select(x => x.TableName));
            Assert.Equal(typeof(decimal), back.Tables[1].Columns["Betrag"].DataType);
            Assert.Equal(new DateTime(2026, 12, 1), back.Tables[1].Rows[0]["Datum"]);
            Assert.Equal(typeof(int), table.Columns["ID"].DataType);
            Assert.Equal(new object[] { 1, "Müller" }, table.Rows[0].ItemArray);
        }

        [Fact]
        public void Md5OfFileFolderAndString()
        {
            var folder = TempFolder.Create();
            var file = Path.Combine(folder, "a.txt");
            File.WriteAllText(file, "abc");
            // The folder hash is taken before the content change, after it, and after a rename;
            // all three must differ, so the hash depends on file names as well as content.
            var before = HashingHelper.CalculateMD5ForFolder(folder);

            // For the same text, the file helper returns lowercase hex and the string extension
            // returns uppercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashingHelper.CalculateMD5(file));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc".CalculateMD5FromString());
            File.WriteAllText(file, "abd");
            var changedContent = HashingHelper.CalculateMD5ForFolder(folder);
            File.Move(file, Path.Combine(folder, "b.txt"));
            var renamed = HashingHelper.CalculateMD5ForFolder(folder);

            Assert.Equal(3, new[] { before, changedContent, renamed }.Distinct().Count());
            // An empty string gives an empty result rather than a hash.
            Assert.Equal(string.Empty, "".CalculateMD5FromString());
            // A pattern that matches no file still gives a fixed lowercase hash rather than an
            // empty string.
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", HashingHelper.CalculateMD5ForFolder(folder, "*.none"));
        }
    }
}
