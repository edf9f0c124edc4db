using System;

namespace SerializeHelper.Model
{
	/// <summary>
	/// Gibt an, ob eine Serialisierungsfunktion ohne Ausnahme durchlief, und beschreibt bei Misserfolg den Fehler.
	/// </summary>
	public class SerializeHelperReturnParameter
	{
		public bool Successful { get; }
		public string Error { get; set; }
		public Exception Exception { get; }

		/// <summary>
		/// Ist true, wenn die gesuchte Datei nicht existierte und deshalb der default-Wert zurückgegeben wurde.
		/// </summary>
		public bool FileDoesNotExist { get; set; }

		public SerializeHelperReturnParameter(bool successful) : this(successful, null, null)
		{
		}

		public SerializeHelperReturnParameter(bool successful, string error) : this(successful, error, null)
		{
		}

		public SerializeHelperReturnParameter(bool successful, string error, Exception exception)
		{
			Successful = successful;
			Error = error;
			Exception = exception;
		}
	}
}
