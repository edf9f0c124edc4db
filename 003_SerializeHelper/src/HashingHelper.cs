/*
 * Computes MD5 digests as hex strings for a single file, for a whole folder tree, or for a string.
 * The folder hash feeds each file's lower-cased relative path and then its content into one
 * running MD5 in sorted order, so both renames and content changes alter the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SerializeHelper
{
	/// <summary>
	/// Beinhaltet Funktionen, welche genutzt werden, um Hashes zu berechnen.
	/// </summary>
	public static class HashingHelper
	{
		/// <summary>
		/// Diese Methode erstellt einen MD5-Hash aus einer kompletten Datei.
		/// </summary>
		/// <param name="filepath">Der Dateipfad der Datei, von welcher ein MD5-Hash berechnet werden soll.</param>
		/// <returns>Den MD5-String der Datei.</returns>
		public static string CalculateMD5(string filepath)
		{
			// A missing file returns null instead of a hash.
			if (!File.Exists(filepath))
				return null;
			using (var md5Csp = MD5.Create())
			{
				using (var stream = File.OpenRead(filepath))
				{
					// BitConverter yields "A1-B2-…"; removing the dashes and lower-casing gives
					// the usual 32-character hex form.
					return BitConverter.ToString(md5Csp.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
				}
			}
		}

		/// <summary>
		/// Diese Methode erstellt einen MD5-Hash aus allen Dateien in einem Ordner - auch aus allen Dateien in Unterordnern.
		/// Dieser Hash stellt sicher, dass sowohl der Pfad aller Files von einem Kundenstand mit der gegebenen Pfad als auch alle dessen Inhalte
		/// identisch sind. Somit können Server im Handumdrehen feststellen, ob etwas geändert wurde.
		/// </summary>
		/// <param name="path">Der Pfad der Datei, von welcher ein MD5-Hash berechnet werden soll.</param>
		/// <param name="searchPattern">Der Suchwert, welche genutzt wird, um alle Dateien durchzugehen.</param>
		/// <returns>Der Hash des gesamten Ordners als MD5-String.</returns>
		public static string CalculateMD5ForFolder(string path, string searchPattern = "*.*")
		{
			if (!Directory.Exists(path))
				return null;
			// Files from all subfolders are sorted so the hash does not depend on the order in
			// which the file system lists them.
			var files = Directory.GetFiles(path, searchPattern, SearchOption.AllDirectories)
				.OrderBy(p => p).ToList();
			using var md5 = MD5.Create();
			for (var i = 0; i < files.Count; i++)
			{
				var file = files[i];
				// Example: path C:\App and file C:\App\bin\a.dll give "bin\a.dll", so the hash
				// does not depend on where the folder sits.
				var relativePath = Path.GetRelativePath(path, file); //Exkl. Beginnendem '\'
				// Lower-casing makes paths that differ only in letter case hash the same.
				var pathBytes = Encoding.UTF8.GetBytes(relativePath.ToLower());
				md5.TransformBlock(pathBytes, 0, pathBytes.Length, pathBytes, 0); //Konvertiert Pfad in eigenen Hash, der in Gesamthash mit einbegriffen wird
				var contentBytes = File.ReadAllBytes(file);
				// The last file's content goes through TransformFinalBlock, which completes the
				// digest; md5.Hash can only be read after that call.
				if (i == files.Count - 1)
					md5.TransformFinalBlock(contentBytes, 0, contentBytes.Length);
				else
					md5.TransformBlock(contentBytes, 0, contentBytes.Length, contentBytes, 0);
			}
			// With no files the loop never finalizes, so this call is what makes md5.Hash
			// readable.
			if (files.Count == 0)
				md5.TransformFinalBlock(new byte[0], 0, 0); //Ohne Dateien wird der Hash des leeren Inhalts zurückgegeben
			return BitConverter.ToString(md5.Hash).Replace("-", "").ToLower();
		}

		/// <summary>
		/// Erstellt einen MD5-String aus einem beliebigen String.
		/// </summary>
		/// <param name="textToHash">Der String, von welchen der Hash erstellt werden soll.</param>
		/// <returns>Der MD5Default-Hash des Strings.</returns>
		public static string CalculateMD5FromString(this string textToHash)
		{
			// Null or empty text returns an empty string, not the hash of empty input.
			if (textToHash == null || textToHash.Length == 0)
			{
				return string.Empty;
			}
			var cryptoProvider = new MD5CryptoServiceProvider();
			// Encoding.Default depends on the runtime and system settings, so the same text can
			// give different bytes, and therefore a different hash, on different machines.
			var textBytes = Encoding.Default.GetBytes(textToHash);
			// The result is upper case, unlike the lower-case output of the two file hashes.
			return BitConverter.ToString(cryptoProvider.ComputeHash(textBytes)).Replace("-", string.Empty).ToUpper();
		}
	}
}
