/*
 * Reads objects back from XML, JSON and binary data held in files, strings, byte arrays or
 * streams, and reports each outcome through an out SerializeHelperReturnParameter instead of
 * letting exceptions escape. The file-based Open methods derive the file name from the type name
 * when none is given. When the file is missing they return the supplied default and can write it
 * through Serializer, so the next call finds the file. The XML readers can limit reading to one
 * named node. The generic XML readers match child elements to properties of T by name, and the
 * list readers reuse the object reader on each child element. String inputs reach the stream
 * readers through GenerateStreamFromString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Salar.Bois;
using Salar.Bois.LZ4;
using SerializeHelper.Model;
using Utf8Json;

namespace SerializeHelper
{
	/// <summary>
	/// Beinhaltet alle Deserialisierungsfunktionen.
	/// </summary>
	public class Deserializer
	{
		/// <summary>
		/// Diese Methode öffnet die XML-Datei (falls sie im Ordner Path vorhanden ist) und gibt das Ergenis als Object zurück. Zudem kann ein default-Wert übergeben
		/// werden, welcher dann gespeichert wird, falls die Datei noch nicht existiert. Ist diese Datei im Ordner vorhanden, wird der Inhalt aus der XML-Datei gezogen und zurückgegeben.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll. Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="path">Der Pfad, in welchem die gesuchte XML-Datei (TypeName + .xml) liegt. Am Ende des Pfades darf kein \\ sein.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geöffnet werden soll. Standardmäßig der TypeName + .xml</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <returns>Gibt das Object zurück, welches in der Datei gespeichert war, oder den default-Wert.</returns>
		public T OpenFromXml<T>(string path, string specificFilename, out SerializeHelperReturnParameter returnParameter) where T : class
		{
			// Passes null as the default, so a missing file yields null with FileDoesNotExist set,
			// and nothing is ever written because saveDefaultObject stays false.
			return OpenFromXml<T>(path, out returnParameter, null, specificFilename);
		}

		/// <summary>
		/// Diese Methode öffnet die XML-Datei (falls sie im Ordner Path vorhanden ist) und gibt das Ergenis als Object zurück. Zudem kann ein default-Wert übergeben
		/// werden, welcher dann gespeichert wird, falls die Datei noch nicht existiert. Ist diese Datei im Ordner vorhanden, wird der Inhalt aus der XML-Datei gezogen und zurückgegeben.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll. Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="path">Der Pfad, in welchem die gesuchte XML-Datei (TypeName + .xml) liegt. Am Ende des Pfades darf kein \\ sein.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="defaultValue">Soll beim ersten Aufruf kein Objekt aus einem file geöffnet werden, gibt diese Methode den defaultValue zurück. Ist der saveDefaultObject true, wird dieser Wert zudem gespeichert.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geöffnet werden soll. Standardmäßig der TypeName + .xml</param>
		/// <param name="saveDefaultObject">Ist diese Option auf true, wird der defaultValue nur dann gespeichert, wenn die angegebene Datei im Ordner nicht existiert. Ist diese Datei vorhanden und wird somit geöffnet, wird nichts gespeichert.</param>
		/// <param name="specificNode">Soll nur ein spezifischer Node deserialisiert werden, beispielsweise bei einem Update-Configfile, so kann der Name des Nodes hier angegeben werden</param>
		/// <returns>Gibt das Object zurück, welches in der Datei gespeichert war, oder den default-Wert.</returns>
		public T OpenFromXml<T>(string path, out SerializeHelperReturnParameter returnParameter, T defaultValue = null, string specificFilename = null, bool saveDefaultObject = false, string specificNode = null) where T : class
		{
			// Everything below, including the optional save of the default, runs inside this try,
			// so any failure is turned into a false return parameter and a null result.
			try
			{
				var obj = defaultValue;
				// The name comes from the runtime type name, e.g. T = AppConfig gives
				// "AppConfig.xml"; a generic type such as List<int> gives "List`1.xml".
				if (specificFilename == null)
					specificFilename = typeof(T).Name + ".xml";
				// Path.Combine adds the separator itself; if specificFilename is an absolute path,
				// Path.Combine returns it unchanged and path is ignored.
				var fileNamePathCombined = Path.Combine(path, specificFilename);
				if (File.Exists(fileNamePathCombined))
				{
					// FileShare.Read lets other readers open the file at the same time; the using
					// declaration disposes the stream when the if block ends.
					using var fsXml = new FileStream(fileNamePathCombined, FileMode.Open, FileAccess.Read, FileShare.Read);
					if (!string.IsNullOrWhiteSpace(specificNode))
					{
						var xml = new XmlDocument();
						// With no resolver, external resources referenced by the document are not
						// fetched while it is loaded.
						xml.XmlResolver = null;
						xml.Load(fsXml);
						// The "//" XPath prefix finds the first element with this name at any
						// depth, e.g. "Update" matches the first <Update> wherever it sits.
						var root = xml.SelectSingleNode("//" + specificNode);
						// If no such node exists, obj keeps defaultValue and the call still ends
						// with a true return parameter, without FileDoesNotExist set.
						if (root != null)
						{
							// The root attribute makes the serializer accept the node's own
							// element name as the root instead of the name it would derive from T.
							var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(specificNode));
							obj = (T) serializer.Deserialize(new XmlNodeReader(root));
						}
						fsXml.Close();
					}
					else
					{
						// Without a node name the whole file is read, so its root element must be
						// the one XmlSerializer expects for T.
						var serializer = new XmlSerializer(typeof(T));
						obj = (T) serializer.Deserialize(fsXml);
						fsXml.Close();
					}
					returnParameter = new SerializeHelperReturnParameter(true);
					return obj;
				}
				else
				{
					// The default is written only when the caller asked for it and it is not null;
					// it goes to the same path and file name that were looked up, so a second call
					// reads it from disk.
					if (saveDefaultObject && defaultValue != null)
					{
						var serializer = new Serializer();
						serializer.SaveObjectToXml(defaultValue, path, specificFilename);
					}
					// FileDoesNotExist tells the caller that the returned object is the default
					// and not file content.
					returnParameter = new SerializeHelperReturnParameter(true) { FileDoesNotExist = true };
					return defaultValue;
				}
			}
			catch (Exception e)
			{
				// The exception's message and the exception itself are handed to the return
				// parameter, and null is returned even if a default was supplied, e.g. when saving
				// the default fails.
				returnParameter = new SerializeHelperReturnParameter(false, e.Message, e);
				return null;
			}
		}

		/// <summary>
		/// Diese Methode öffnet die JSON-Datei (falls sie im Ordner Path vorhanden ist) und gibt das Ergenis als Object zurück.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll. Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="path">Der Pfad, in welchem die gesuchte JSON-Datei (TypeName + .json) liegt. Am Ende des Pfades darf kein \\ sein.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geöffnet werden soll. Standardmäßig der TypeName + .json</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <returns>Gibt das Object zurück, welches in der Datei gespeichert war, oder den default-Wert.</returns>
		public T OpenFromJson<T>(string path, string specificFilename, out SerializeHelperReturnParameter returnParameter)
		{
			// default(T) is passed as the default, so a missing file returns null for reference
			// types and the zero value for value types.
			return OpenFromJson<T>(path, out returnParameter, default(T), specificFilename);
		}

		/// <summary>
		/// Diese Methode öffnet die JSON-Datei (falls sie im Ordner Path vorhanden ist) und gibt das Ergenis als Object zurück. Zudem kann ein default-Wert übergeben
		/// werden, welcher dann gespeichert wird, falls die Datei noch nicht existiert. Ist diese Datei im Ordner vorhanden, wird der Inhalt aus der JSON-Datei gezogen und zurückgegeben.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll. Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="path">Der Pfad, in welchem die gesuchte JSON-Datei (TypeName + .json) liegt. Am Ende des Pfades darf kein \\ sein.</param>
		/// <param name="defaultValue">Soll beim ersten Aufruf kein Objekt aus einem file geöffnet werden, gibt diese Methode den defaultValue zurück. Ist der saveDefaultObject true, wird dieser Wert zudem gespeichert.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geöffnet werden soll. Standardmäßig der TypeName + .json</param>
		/// <param name="saveDefaultObject">Ist diese Option auf true, wird der defaultValue nur dann gespeichert, wenn die angegebene Datei im Ordner nicht existiert. Ist diese Datei vorhanden und wird somit geöffnet, wird nichts gespeichert.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <returns>Gibt das Object zurück, welches in der Datei gespeichert war, oder den default-Wert.</returns>
		public T OpenFromJson<T>(string path, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T), string specificFilename = null, bool saveDefaultObject = false)
		{
			try
			{
				// Same naming rule as the XML reader, with ".json" as the extension.
				if (specificFilename == null) specificFilename = typeof(T).Name + ".json";
				var pathFile = Path.Combine(path, specificFilename);
				if (File.Exists(pathFile))
				{
					// The whole file is read into memory at once; the Utf8Json reader is passed by
					// ref because deserializing advances its position.
					var jr = new JsonReader(File.ReadAllBytes(pathFile));
					T obj = JsonSerializer.Deserialize<T>(ref jr);
					returnParameter = new SerializeHelperReturnParameter(true);
					return obj;
				}
                // A default equal to default(T) is never saved, e.g. for T = int a default of 0 is
                // returned but no file is written, while 5 is written.
                if (saveDefaultObject && !EqualityComparer<T>.Default.Equals(defaultValue, default(T)))
                {
	                var serializer = new Serializer();
	                serializer.SaveObjectToJson(defaultValue, path, specificFilename);
                }
                returnParameter = new SerializeHelperReturnParameter(true) { FileDoesNotExist = true };
				return defaultValue;
			}
			catch (Exception e)
			{
				returnParameter = new SerializeHelperReturnParameter(false, e.Message, e);
				// On failure this returns default(T), not defaultValue, unlike the string and
				// byte-array readers further down.
				return default(T);
			}
		}

		/// <summary>
		/// Diese Methode ist am effektivsten wenn man Objekte nicht in XML, sondern Binär serialisiert - dadurch ist es somit auch möglich,
		/// Verschlüsselte Bytes zu deserialisieren.
		/// Sie öffnet die Bin-Datei (falls sie im Ordner Path vorhanden ist) und gibt das Ergenis als Object zurück. Zudem kann ein default-Wert übergeben
		/// werden, welcher dann gespeichert wird, falls die Datei noch nicht existiert. Ist diese Datei im Ordner vorhanden, wird der Inhalt aus der Bin-Datei gezogen und zurückgegeben.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll. Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="path">Der Pfad, in welchem die gesuchte Bin-Datei (TypeName + .bin) liegt. Am Ende des Pfades darf kein \\ sein.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="defaultValue">Soll beim ersten Aufruf kein Objekt aus einem file geöffnet werden, gibt diese Methode den defaultValue zurück. Ist der saveDefaultObject true, wird dieser Wert zudem gespeichert.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geöffnet werden soll. Standardmäßig der TypeName + .bin</param>
		/// <param name="saveDefaultObject">Ist diese Option auf true, wird der defaultValue nur dann gespeichert, wenn die angegebene Datei im Ordner nicht existiert. Ist diese Datei vorhanden und wird somit geöffnet, wird nichts gespeichert.</param>
		/// <param name="method">Die Serialize-Methode, welche beim Deserialisieren genutzt wird. Hat hier eine gewisse Auswirkung auf die Performance.</param>
		/// <returns>Gibt das Object zurück, welches in der Datei gespeichert war, oder den default-Wert.</returns>
		public T OpenFromBinary<T>(string path, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T), string specificFilename = null, bool saveDefaultObject = false, BinarySerializationMethod method = BinarySerializationMethod.BianryFormatter)
		{
			try
			{
				// Set up front because the successful switch cases return directly without
				// touching it; those results therefore carry this true parameter and no
				// FileDoesNotExist flag.
				returnParameter = new SerializeHelperReturnParameter(true);
				if (specificFilename == null) specificFilename = typeof(T).Name + ".bin";
				var pathFile = Path.Combine(path, specificFilename);
				if (File.Exists(pathFile))
				{
					// The using block closes the file even though every case returns from inside
					// it.
					using (var fileStream = File.Open(pathFile, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						// The method must match the one used when the file was written; reading a
						// Salar file with BianryFormatter, for example, throws and ends in the
						// catch.
						switch (method)
						{
							// BianryFormatter is the default method, so callers that do not pass
							// one read in this format.
							case BinarySerializationMethod.BianryFormatter:
								var bf = new BinaryFormatter();
								return (T)bf.Deserialize(fileStream);
							case BinarySerializationMethod.Salar:
								var bos = new BoisSerializer();
								return bos.Deserialize<T>(fileStream);
							// The compressed variant reads through BoisLz4Serializer.Unpickle,
							// which pairs with files written with SalarWithCompression.
							case BinarySerializationMethod.SalarWithCompression:
								var boslz = new BoisLz4Serializer();
								return boslz.Unpickle<T>(fileStream);
							default:
								// Reached only for enum values outside the three handled ones; the
								// file is left unread and the default is returned with a false
								// parameter.
								returnParameter = new SerializeHelperReturnParameter(false, "Unknown serialization method");
								return defaultValue;
						}
					}
				}
				// Same value-type rule as the JSON reader: a default equal to default(T) is not
				// written.
				if (saveDefaultObject && !EqualityComparer<T>.Default.Equals(defaultValue, default(T)))
				{
					var serializer = new Serializer();
					// The method is passed on so the saved file has the format this reader will
					// expect on the next call.
					serializer.SaveObjectToBinary(defaultValue, path, specificFilename, method);
				}
				returnParameter = new SerializeHelperReturnParameter(true) { FileDoesNotExist = true };
				return defaultValue;
			}
			catch (Exception e)
			{
				returnParameter = new SerializeHelperReturnParameter(false, e.Message, e);
				// As with the JSON reader, a failure returns default(T) and not the supplied
				// default.
				return default(T);
			}
		}

		/// <summary>
		/// Diese Methode ist am effektivsten wenn man Objekte nicht in XML, sondern Binär serialisiert - dadurch ist es somit auch möglich,
		/// Verschlüsselte Bytes zu deserialisieren. Diese Methode nimmt aber nicht ein Path der Objektdatei, sondern deserialisiert ein Bytearray.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll. Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="byteArray">Das ByteArray, welches deserialisiert werden soll.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="method">Die Serialize-Methode, welche beim Deserialisieren genutzt wird. Hat hier eine gewisse Auswirkung auf die Performance.</param>
		/// <param name="defaultValue">Wird aufgrund eines Fehlers kein Objekt zurückgegeben, wird der Defaultvalue zurückgebenen.</param>
		/// <returns>Gibt das Object zurück, welche deserialisiert wurde, oder den default-Wert.</returns>
		public T OpenFromByteArray<T>(byte[] byteArray, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T), BinarySerializationMethod method = BinarySerializationMethod.BianryFormatter)
		{
			try
			{
				// Successful cases return directly, so this initial true value is what the caller
				// receives with them.
				returnParameter = new SerializeHelperReturnParameter(true);
				// The bytes are copied into a fresh MemoryStream; a null array throws at
				// byteArray.Length and ends in the catch with defaultValue.
				using (var stream = new MemoryStream())
				{
					stream.Write(byteArray, 0, byteArray.Length);
					// Writing left the position at the end; without rewinding, every deserializer
					// would start at the end and find no data.
					stream.Seek(0L, SeekOrigin.Begin);
					switch (method)
					{
						case BinarySerializationMethod.BianryFormatter:
							var bf = new BinaryFormatter();
							return (T)bf.Deserialize(stream);
						case BinarySerializationMethod.Salar:
							var bos = new BoisSerializer();
							return bos.Deserialize<T>(stream);
						case BinarySerializationMethod.SalarWithCompression:
							var boslz = new BoisLz4Serializer();
							return boslz.Unpickle<T>(stream);
						default:
							returnParameter = new SerializeHelperReturnParameter(false, "Unknown serialization method");
							return defaultValue;
					}
				}

			}
			catch (Exception e)
			{
				returnParameter = new SerializeHelperReturnParameter(false, e.Message, e);
				// Unlike the file-based binary reader, a failure here returns the supplied
				// defaultValue.
				return defaultValue;
			}
		}

		/// <summary>
		/// Diese Methode deserialisiert XML-Strings.
		/// </summary>
		/// <typeparam name="T">Der Typ des Objektes, welches deserialisiert werden soll.</typeparam>
		/// <param name="xmlString">Der String, welcher den Inhalt des Objekts beinhaltet.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="specificNode">Soll nur ein spezifischer Node deserialisiert werden, beispielsweise bei einem Update-Configfile, so kann der Name des Nodes hier angegeben werden</param>
		/// <param name="defaultValue">Wird aufgrund eines Fehlers kein Objekt zurückgegeben, wird der Defaultvalue zurückgebenen.</param>
		/// <returns>Das deserialisierte Objekt oder den Defaultvalue.</returns>
		public T OpenFromXmlString<T>(string xmlString, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T), string specificNode = null)
		{
			// Null, empty or whitespace input returns the default with a false parameter and no
			// error message, without attempting to parse.
			if (string.IsNullOrWhiteSpace(xmlString))
			{
				returnParameter = new SerializeHelperReturnParameter(false);
				return defaultValue;
			}
			try
			{
				var obj = defaultValue;
				// The string is read through a TextReader, so the XML declaration's encoding plays
				// no part.
				using (TextReader fsXml = new StringReader(xmlString))
				{
					if (!string.IsNullOrWhiteSpace(specificNode))
					{
						var xml = new XmlDocument();
						xml.XmlResolver = null;
						xml.Load(fsXml);
						// Same node lookup as the file reader: the first element with this name at
						// any depth.
						var root = xml.SelectSingleNode("//" + specificNode);
						// A missing node leaves obj at defaultValue and still ends in a true
						// parameter.
						if (root != null)
						{
							var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(specificNode));
							obj = (T)serializer.Deserialize(new XmlNodeReader(root));
						}
						fsXml.Close();
					}
					else
					{
						// Without a node name the string's root element must match what
						// XmlSerializer expects for T.
						var serializer = new XmlSerializer(typeof(T));
						obj = (T)serializer.Deserialize(fsXml);
						fsXml.Close();
					}
				}
				returnParameter = new SerializeHelperReturnParameter(true);
				return obj;
			}
			catch (Exception e)
			{
				// Parse and type errors are reported through the parameter and the supplied
				// default is returned.
				returnParameter = new SerializeHelperReturnParameter(false, e.Message, e);
				return defaultValue;
			}
		}

		/// <summary>
		/// Diese Methode deserialisiert JSON-Strings.
		/// </summary>
		/// <typeparam name="T">Der Typ des Objektes, welches deserialisiert werden soll.</typeparam>
		/// <param name="jsonString">Der String, welcher den Inhalt des Objekts beinhaltet.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="defaultValue">Wird aufgrund eines Fehlers kein Objekt zurückgegeben, wird der Defaultvalue zurückgebenen.</param>
		/// <returns>Das deserialisierte Objekt oder den Defaultvalue.</returns>
		public T OpenFromJsonString<T>(string jsonString, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T))
		{
			// Blank input is rejected before parsing, with a false parameter and no message.
			if (string.IsNullOrWhiteSpace(jsonString))
			{
				returnParameter = new SerializeHelperReturnParameter(false);
				return defaultValue;
			}
			try
			{
				// Utf8Json parses the string directly; malformed JSON or a type mismatch throws
				// into the catch below.
				T obj = JsonSerializer.Deserialize<T>(jsonString);
				returnParameter = new SerializeHelperReturnParameter(true);
				return obj;
			}
			catch (Exception e)
			{
				returnParameter = new SerializeHelperReturnParameter(false, e.Message, e);
				return defaultValue;
			}
		}

		/// <summary>
		/// Diese Methode wandelt ein XML-Bytearray in ein Objekt um.
		/// </summary>
		/// <typeparam name="T">Der Typ des Objektes, welches deserialisiert werden soll.</typeparam>
		/// <param name="xmlByteArray">Das ByteArray des Objektes, welches deserialisiert werden soll.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="defaultValue">Wird aufgrund eines Fehlers kein Objekt zurückgegeben, wird der Defaultvalue zurückgebenen.</param>
		/// <param name="specificNode">Soll nur ein spezifischer Node deserialisiert werden, beispielsweise bei einem Update-Configfile, so kann der Name des Nodes hier angegeben werden</param>
		/// <returns>Gibt das deserialisierte object zurück oder den Defaultvalue.</returns>
		public T OpenFromXmlByteArray<T>(byte[] xmlByteArray, out SerializeHelperReturnParameter returnParameter, T defaultValue = default(T), string specificNode = null)
		{
			// Unlike the string readers, this empty-input branch sets an explicit Error text.
			if (xmlByteArray == null || xmlByteArray.Length == 0)
			{
				returnParameter = new SerializeHelperReturnParameter(false) { Error = "Object was null or has no bytes in it." };
				return defaultValue;
			}
			try
			{
				// StreamReader picks the encoding from a byte order mark if there is one and
				// otherwise reads the bytes as UTF-8; the text then follows the same path as
				// OpenFromXmlString.
				var xmlString = new StreamReader(new MemoryStream(xmlByteArray)).ReadToEnd();
				var obj = defaultValue;
				using (TextReader fsXml = new StringReader(xmlString))
				{
					if (!string.IsNullOrWhiteSpace(specificNode))
					{
						var xml = new XmlDocument();
						xml.XmlResolver = null;
						xml.Load(fsXml);
						// Node lookup and the missing-node rule are the same as in the other XML
						// readers: the first match at any depth, and the default with success if
						// none is found.
						var root = xml.SelectSingleNode("//" + specificNode);
						if (root != null)
						{
							var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(specificNode));
							obj = (T)serializer.Deserialize(new XmlNodeReader(root));
						}
						fsXml.Close();
					}
					else
					{
						// The full document is deserialized as T when no node name is given.
						var serializer = new XmlSerializer(typeof(T));
						obj = (T)serializer.Deserialize(fsXml);
						fsXml.Close();
					}
				}
				returnParameter = new SerializeHelperReturnParameter(true);
				return obj;
			}
			catch (Exception e)
			{
				// Decoding or XML errors end here with the supplied default.
				returnParameter = new SerializeHelperReturnParameter(false, e.Message, e);
				return defaultValue;
			}
		}

		/// <summary>
		/// Diese Methode versucht ein Objekt, welches in einem XML-File gespeichert ist, möglichst generisch zu öffnen. Somit öffnet die Methode Properties, welche, obwohl vom gleichen Typ, unabhängig von Schreibweise und Reihenfolge gespeichert wurden.
		/// </summary>
		/// <param name="path">Der Pfad, in welchem die gesuchte XML-Datei liegt.</param>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll.</typeparam>
		/// <param name="options">Genauere Optionen zur Angabe, wie genau das Objekt deserialisiert werden soll.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="defaultValue">Der Defaultvalue, welcher beim Fehlschlagen der Methode zurückgegeben wird.</param>
		/// <returns>Gibt das object, welches in der XML-Datei gespeichert ist, zurück. Wird ein Fehler erkannt, wird der defaultValue zurückgegeben.</returns>
		public static T OpenObjectFromXmlGeneric<T>(string path, out SerializeHelperReturnParameter returnParameter, GenericDeserializeOptions options = null, T defaultValue = default(T)) where T : new()
		{
			// Here path is the full file path, not a folder as in OpenFromXml; a blank or missing
			// path returns the default with the FileNotFoundException message.
			if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
			{
				returnParameter = new SerializeHelperReturnParameter(false, new FileNotFoundException().Message);
				return defaultValue;
			}
			// The file stream is disposed after the stream reader has built the object.
			using (var fs = File.OpenRead(path))
			{
				return OpenObjectFromXmlStreamGeneric<T>(fs, out returnParameter, options, defaultValue);
			}
		}

		/// <summary>
		/// Diese Methode versucht ein Objekt, welches als XML-Stream gespeichert ist, möglichst generisch zu öffnen. Somit öffnet die Methode Properties, welche, obwohl vom gleichen Typ, unabhängig von Schreibweise und Reihenfolge gespeichert wurden.
		/// </summary>
		/// <param name="xmlString">Der String, welcher den Inhalt des Objekts beinhaltet.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="options">Genauere Optionen zur Angabe, wie genau das Objekt deserialisiert werden soll.</param>
		/// <param name="defaultValue">Der Defaultvalue, welcher beim Fehlschlagen der Methode zurückgegeben wird.</param>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll.</typeparam>
		/// <returns>Gibt das object, welches in der stream gespeichert ist, zurück. Wird ein Fehler erkannt, wird der defaultValue zurückgegeben.</returns>
		public static T OpenObjectFromXmlStringGeneric<T>(string xmlString, out SerializeHelperReturnParameter returnParameter, GenericDeserializeOptions options = null, T defaultValue = default(T)) where T : new()
		{
			// Blank strings are rejected here with a fixed message before any stream is created.
			if (string.IsNullOrWhiteSpace(xmlString))
			{
				returnParameter = new SerializeHelperReturnParameter(false, new Exception(@"Ungültiger String").Message);
				return defaultValue;
			}
			// The string becomes a rewound MemoryStream, so the stream reader handles file and
			// string input the same way.
			return OpenObjectFromXmlStreamGeneric<T>(GenerateStreamFromString(xmlString), out returnParameter, options, defaultValue);
		}

		/// <summary>
		/// Diese Methode versucht ein Objekt, welches in einem XML-File gespeichert ist, möglichst generisch zu öffnen. Somit öffnet die Methode Properties, welche, obwohl vom gleichen Typ, unabhängig von Schreibweise und Reihenfolge gespeichert wurden.
		/// </summary>
		/// <param name="stream">Der Stream, welcher geöffnet und deserialisiert werden soll.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="options">Genauere Optionen zur Angabe, wie genau das Objekt deserialisiert werden soll.</param>
		/// <param name="defaultValue">Der Defaultvalue, welcher beim Fehlschlagen der Methode zurückgegeben wird.</param>
		/// <typeparam name="T">Der TypeName des Objects, welches geöffnet werden soll.</typeparam>
		/// <returns>Gibt das object, welches in der XML-Datei gespeichert ist, zurück. Wird ein Fehler erkannt, wird der defaultValue zurückgegeben.</returns>
		public static T OpenObjectFromXmlStreamGeneric<T>(Stream stream, out SerializeHelperReturnParameter returnParameter, GenericDeserializeOptions options = null, T defaultValue = default(T)) where T : new()
		{
			// These checks, the rewind and new T() run before the try, so a stream that cannot
			// report Length or seek throws to the caller instead of being reported through
			// returnParameter.
			if (stream == null || stream.Length == 0)
			{
				returnParameter = new SerializeHelperReturnParameter(false, new Exception(@"Ungültiger Stream").Message);
				return defaultValue;
			}
			// Rewinding lets a stream that has already been read or written be loaded from its
			// start.
			stream.Position = 0;
			// With no options given, an empty option set is used, so only property names decide
			// which element sets which property.
			options = options ?? new GenericDeserializeOptions();
			// Properties with no matching element keep whatever value the parameterless
			// constructor gave them.
			var retVal = new T();
			// Non-public instance properties are included, so private properties can be filled as
			// well; static properties are not.
			const BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			var properties = typeof(T).GetProperties(bindingFlags);
			try
			{
				var xDocument = XDocument.Load(stream);
				// Only the direct children of the root are considered, e.g.
				// <Config><Name>A</Name><Port>80</Port></Config> yields the elements Name and
				// Port.
				var xConf = xDocument.Descendants().Where(x => x.Parent == xDocument.Root).ToList();
				foreach (var x in xConf)
				{
					foreach (var propertyInfo in properties)
					{
						// A mapping whose Key equals the property name, ignoring case, supplies
						// the expected tag name through its Value, e.g. Key "Port" with Value
						// "ServerPort" makes <serverport> fill Port.
						var mapping = options.PropertyMappings.FirstOrDefault(m => m.Key.ToLower() == propertyInfo.Name.ToLower());
						// Without a non-blank mapped Value the property's own name is the tag to
						// look for.
						var tagName = !string.IsNullOrWhiteSpace(mapping.Value) ? mapping.Value : propertyInfo.Name;
						// Tag and element name are compared in lower case, so <PORT>, <port> and
						// <Port> all match a property named Port.
						if (x.Name.LocalName.ToLower() == tagName.ToLower())
						{
							try
							{
								// Elements with children are deserialized as a whole object of the
								// property's type, using the element's own name as the root.
								if (x.HasElements)
								{
									var sr = new XmlSerializer(propertyInfo.PropertyType, new XmlRootAttribute(x.Name.LocalName));
									using (TextReader reader = new StringReader(x.ToString()))
									{
										var obj = sr.Deserialize(reader);
										propertyInfo.SetValue(retVal, obj);
									}
								}
								else
								{
									// Leaf elements are converted from their text with the type's
									// TypeConverter, e.g. "80" becomes 80 for an int property and
									// "true" becomes true for a bool.
									var obj = TypeDescriptor.GetConverter(propertyInfo.PropertyType).ConvertFrom(x.Value);
									propertyInfo.SetValue(retVal, obj);
								}
							}
							catch (Exception)
							{
								// ignored
							}
							// Stops at the first matching property, so one element sets at most
							// one property; if the XML repeats an element, the later one
							// overwrites the earlier value.
							break;
						}
					}
				}
				// True is reported even if some properties could not be set.
				returnParameter = new SerializeHelperReturnParameter(true);
				return retVal;
			}
			catch (Exception ex)
			{
				// Only a failure to load the XML itself lands here, returning the supplied
				// default.
				returnParameter = new SerializeHelperReturnParameter(false, ex.Message, ex);
				return defaultValue;
			}
		}

		/// <summary>
		/// Diese Methode öffnet eine List in ein XML-File mit spezifischen Tag-Namen und XMP-Struktur, welches aus dieser Bib stammt.
		/// </summary>
		/// <param name="path">Der Pfad, in welchem die gesuchte XML-Datei liegt.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="options">Genauere Optionen zur Angabe, wie genau das Objekt deserialisiert werden soll.</param>
		/// <param name="defaultValue">Der Defaultvalue, welcher beim Fehlschlagen der Methode zurückgegeben wird.</param>
		/// <typeparam name="T">Der TypeName der List, welche geöffnet werden soll.</typeparam>
		/// <returns>Gibt die List, welche in der XML-Datei gespeichert ist, zurück. Wird ein Fehler erkannt, wird der defaultValue zurückgegeben.</returns>
		public static List<T> OpenListFromXmlGeneric<T>(string path, out SerializeHelperReturnParameter returnParameter, GenericDeserializeOptions options = null, List<T> defaultValue = null)
			where T : new()
		{
			if (!File.Exists(path))
			{
				// Unlike the object reader, the error text here is the exception's full ToString
				// output, not just its message.
				returnParameter = new SerializeHelperReturnParameter(false, new FileNotFoundException().ToString());
				return defaultValue;
			}
			using (var fs = File.OpenRead(path))
			{
				return OpenListFromXmlStreamGeneric<T>(fs, out returnParameter, options, defaultValue);
			}
		}

		/// <summary>
		/// Diese Methode öffnet eine List in ein XML-File mit spezifischen Tag-Namen und XMP-Struktur, welches aus dieser Bib stammt.
		/// </summary>
		/// <param name="xmlString">Der String, welcher den Inhalt des Objekts beinhaltet.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="options">Genauere Optionen zur Angabe, wie genau das Objekt deserialisiert werden soll.</param>
		/// <param name="defaultValue">Der Defaultvalue, welcher beim Fehlschlagen der Methode zurückgegeben wird.</param>
		/// <typeparam name="T">Der TypeName der List, welche geöffnet werden soll.</typeparam>
		/// <returns>Gibt die List, welche in der stream gespeichert ist, zurück. Wird ein Fehler erkannt, wird der defaultValue zurückgegeben.</returns>
		public static List<T> OpenListFromXmlStringGeneric<T>(string xmlString, out SerializeHelperReturnParameter returnParameter, GenericDeserializeOptions options = null, List<T> defaultValue = null)
			where T : new()
		{
			if (string.IsNullOrWhiteSpace(xmlString))
			{
				// Blank strings are rejected with the same fixed message as the object variant.
				returnParameter = new SerializeHelperReturnParameter(false, new Exception(@"Ungültiger String").Message);
				return defaultValue;
			}
			return OpenListFromXmlStreamGeneric<T>(GenerateStreamFromString(xmlString), out returnParameter, options, defaultValue);
		}

		/// <summary>
		/// Diese Methode öffnet eine List in ein XML-File mit spezifischen Tag-Namen und XMP-Struktur, welches aus dieser Bib stammt.
		/// </summary>
		/// <param name="stream">Der Stream, welcher geöffnet und deserialisiert werden soll.</param>
		/// <param name="returnParameter">Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief. Ebenso kann er bei Misserfolg genutzt werden, um nähere Informationen über den Fehler abzurufen. Ebenso gibt er an, ob eine Datei im Ordner vorhanden war und Schlüsse bzgl. des Ergebnisses zu ziehen.</param>
		/// <param name="options">Genauere Optionen zur Angabe, wie genau das Objekt deserialisiert werden soll.</param>
		/// <param name="defaultValue">Der Defaultvalue, welcher beim Fehlschlagen der Methode zurückgegeben wird.</param>
		/// <typeparam name="T">Der TypeName der List, welche geöffnet werden soll.</typeparam>
		/// <returns>Gibt die List, welche in der stream gespeichert ist, zurück. Wird ein Fehler erkannt, wird der defaultValue zurückgegeben.</returns>
		public static List<T> OpenListFromXmlStreamGeneric<T>(Stream stream, out SerializeHelperReturnParameter returnParameter, GenericDeserializeOptions options = null, List<T> defaultValue = null)
			where T : new()
		{
			if (stream == null || stream.Length == 0)
			{
				// As in the object reader, these checks run outside the try, so a stream without
				// Length support throws to the caller.
				returnParameter = new SerializeHelperReturnParameter(false, new Exception(@"Ungültiger Stream").Message);
				return defaultValue;
			}
			stream.Position = 0;
			var returnList = new List<T>();
			try
			{
				var xDocument = XDocument.Load(stream);
				// Children are selected through the document's first node, which is the root
				// element only if nothing precedes it; a leading comment or processing instruction
				// becomes the first node and the list comes out empty.
				var xConf = xDocument.Descendants().Where(x => x.Parent == xDocument.FirstNode).ToList();
				foreach (var x in xConf)
				{
					try
					{
						// Each child element is turned back into text and parsed as its own
						// document, so it acts as the root and its children map to T's properties,
						// e.g. <List><Item><Name>A</Name></Item></List> gives one T. A child that
						// cannot be read is added as default(T), because the object reader returns
						// its default instead of throwing.
						var item = OpenObjectFromXmlStreamGeneric<T>(GenerateStreamFromString(x.ToString()), out returnParameter, options);
						returnList.Add(item);
					}
					catch (Exception)
					{
						// ignored
					}
				}
				// Overwrites the parameter left by the last item with true, so per-item failures
				// are not visible to the caller.
				returnParameter = new SerializeHelperReturnParameter(true);
				return returnList;
			}
			catch (Exception ex)
			{
				returnParameter = new SerializeHelperReturnParameter(false, ex.Message, ex);
				return defaultValue;
			}
		}

		/// <summary>
		/// Writes the text into a MemoryStream with StreamWriter's default UTF-8 encoding, flushes
		/// it into the buffer and rewinds it for reading. The writer is not disposed because
		/// disposing it would also close the returned stream.
		/// </summary>
		private static Stream GenerateStreamFromString(string s)
		{
			var stream = new MemoryStream();
			var writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}
	}
}
