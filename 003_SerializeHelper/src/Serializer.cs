using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Salar.Bois;
using Salar.Bois.LZ4;
using SerializeHelper.Model;
using Utf8Json;

namespace SerializeHelper
{
	/// <summary>
	/// Beinhaltet alle Serialisierungsfunktionen. Jede Methode ist das Gegenstück zur gleichnamigen Open-Methode des Deserializers.
	/// </summary>
	public class Serializer
	{
		/// <summary>
		/// Diese Methode speichert das Object als XML-Datei im Ordner Path. Existiert der Ordner noch nicht, wird er angelegt.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="obj">Das Object, welches gespeichert werden soll.</param>
		/// <param name="path">Der Pfad, in welchem die XML-Datei gespeichert wird.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geschrieben werden soll. Standardmäßig der TypeName + .xml</param>
		/// <returns>Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief, und beschreibt bei Misserfolg den Fehler.</returns>
		public SerializeHelperReturnParameter SaveObjectToXml<T>(T obj, string path, string specificFilename = null)
		{
			return Save(path, specificFilename ?? typeof(T).Name + ".xml", stream => new XmlSerializer(typeof(T)).Serialize(stream, obj));
		}

		/// <summary>
		/// Diese Methode speichert das Object als JSON-Datei im Ordner Path. Existiert der Ordner noch nicht, wird er angelegt.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="obj">Das Object, welches gespeichert werden soll.</param>
		/// <param name="path">Der Pfad, in welchem die JSON-Datei gespeichert wird.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geschrieben werden soll. Standardmäßig der TypeName + .json</param>
		/// <returns>Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief, und beschreibt bei Misserfolg den Fehler.</returns>
		public SerializeHelperReturnParameter SaveObjectToJson<T>(T obj, string path, string specificFilename = null)
		{
			return Save(path, specificFilename ?? typeof(T).Name + ".json", stream =>
			{
				var bytes = JsonSerializer.Serialize(obj);
				stream.Write(bytes, 0, bytes.Length);
			});
		}

		/// <summary>
		/// Diese Methode speichert das Object binär im Ordner Path. Existiert der Ordner noch nicht, wird er angelegt.
		/// </summary>
		/// <typeparam name="T">Der TypeName des Objects gibt automatisch den default-Filename, also den Standardwert für SpecificFilename.</typeparam>
		/// <param name="obj">Das Object, welches gespeichert werden soll.</param>
		/// <param name="path">Der Pfad, in welchem die Bin-Datei gespeichert wird.</param>
		/// <param name="specificFilename">Der Name der Datei, welche geschrieben werden soll. Standardmäßig der TypeName + .bin</param>
		/// <param name="method">Die Serialize-Methode; beim Öffnen muss dieselbe angegeben werden.</param>
		/// <returns>Der Returnparameter gibt an, ob die Methode ohne Ausnahme durchlief, und beschreibt bei Misserfolg den Fehler.</returns>
		public SerializeHelperReturnParameter SaveObjectToBinary<T>(T obj, string path, string specificFilename = null, BinarySerializationMethod method = BinarySerializationMethod.BianryFormatter)
		{
			return Save(path, specificFilename ?? typeof(T).Name + ".bin", stream =>
			{
				switch (method)
				{
					case BinarySerializationMethod.BianryFormatter:
						new BinaryFormatter().Serialize(stream, obj);
						break;
					case BinarySerializationMethod.Salar:
						new BoisSerializer().Serialize(obj, stream);
						break;
					case BinarySerializationMethod.SalarWithCompression:
						new BoisLz4Serializer().Pickle(obj, stream);
						break;
					default:
						throw new ArgumentException("Unknown serialization method");
				}
			});
		}

		/// <summary>
		/// Legt den Ordner bei Bedarf an und schreibt die Datei; eine Ausnahme wird im Returnparameter gemeldet, nicht geworfen.
		/// </summary>
		private static SerializeHelperReturnParameter Save(string path, string specificFilename, Action<Stream> write)
		{
			try
			{
				if (!string.IsNullOrEmpty(path))
					Directory.CreateDirectory(path);
				using (var stream = new FileStream(Path.Combine(path, specificFilename), FileMode.Create, FileAccess.Write))
				{
					write(stream);
				}
				return new SerializeHelperReturnParameter(true);
			}
			catch (Exception e)
			{
				return new SerializeHelperReturnParameter(false, e.Message, e);
			}
		}
	}
}
