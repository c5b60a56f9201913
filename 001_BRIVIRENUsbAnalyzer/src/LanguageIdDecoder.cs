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
			
			while(fs.Position < fs.Length) {
				// Each line begins with a 7-byte prefix whose bytes 2..5 are the hex ID.
				byte[] aby = br.ReadBytes(7);

				System.Text.ASCIIEncoding asci = new System.Text.ASCIIEncoding();				
				string strLanguageId = asci.GetString(aby, 2, 4);

				ArrayList arrayList = new ArrayList();
				byte byInRead;
				do {
					byInRead = (byte) fs.ReadByte();
					arrayList.Add(byInRead);
				} while( byInRead != 0x0a);

				aby = (byte[]) arrayList.ToArray(typeof(byte));
				// The last two bytes, the line end, are dropped from the name.
				string strLanguage = asci.GetString(aby, 0, aby.Length-2);

				// A duplicate ID in the file makes Add throw and aborts the load.
				m_stringDictionary.Add(strLanguageId, strLanguage);

			}

			fs.Close();
		}

		public string GetLanguageFromLangId(string strLangId) {
			try {
				return m_stringDictionary[strLangId];
			} catch(System.Exception) {
				return "Unknown";
			}
		}
		public string GetLanguageFromLangId(ushort uiLangId) {
			// Formats as four uppercase hex digits to match the file's keys.
			string strLangId = uiLangId.ToString("X4");
			return GetLanguageFromLangId(strLangId);
		}
	}
}
