namespace BRIVIREN.UsbAnalyzer {
    using System;
	using System.IO;
	using System.Collections;
	using System.Text;
	using System.Collections.Specialized;

	/// <summary>
	/// Maps four-digit hex language IDs to language names loaded from a text file.
	/// </summary>
	internal class LanguageIdDecoder {
		private StringDictionary m_stringDictionary = new StringDictionary();

		public LanguageIdDecoder(string strLanguageIdFile) {
			FileStream fs = new FileStream(strLanguageIdFile, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			
			// The file is closed also when a line cannot be read or added.
			try {
				while(fs.Position < fs.Length) {
					// Each line begins with a 7-byte prefix whose bytes 2..5 are the hex ID.
					byte[] aby = br.ReadBytes(7);

					System.Text.ASCIIEncoding asci = new System.Text.ASCIIEncoding();				
					string strLanguageId = asci.GetString(aby, 2, 4);

					ArrayList arrayList = new ArrayList();
					// ReadByte gives -1 at the end of the file, which ends the last line as well.
					int iInRead = fs.ReadByte();
					while( iInRead != 0x0a && iInRead != -1) {
						arrayList.Add((byte) iInRead);
						iInRead = fs.ReadByte();
					}

					aby = (byte[]) arrayList.ToArray(typeof(byte));
					// The line end, CR LF, is left out of the name; the last line may lack it.
					string strLanguage = asci.GetString(aby).TrimEnd('\r');

					// A duplicate ID in the file makes Add throw and aborts the load.
					m_stringDictionary.Add(strLanguageId, strLanguage);

				}
			} finally {
				fs.Close();
			}
		}

		public string GetLanguageFromLangId(string strLangId) {
			try {
				// The indexer gives null for an ID that the file does not hold.
				return m_stringDictionary[strLangId] ?? "Unknown";
			} catch(System.Exception) {
				return "Unknown";
			}
		}
		public string GetLanguageFromLangId(ushort uiLangId) {
			// Formats as four uppercase hex digits to match the file's keys.
			return GetLanguageFromLangId(uiLangId.ToString("X4"));
		}
	}
}
