/*
 * A row of four strings (name, value, decimal and hex text) with read/write properties, shaped for
 * binding as a grid row. It formats nothing itself, so callers must supply all four texts already
 * converted.
 */
namespace BRIVIREN.UsbAnalyzer {
    public class DataGridItem {
        private string m_strName;
        private string m_strValue;
        private string m_strDec;
        private string m_strHex;

        public DataGridItem(string strName, string strValue, string strDec, string strHex) {
            m_strName = strName;
            m_strValue = strValue;
            m_strDec = strDec;
            m_strHex = strHex;
        }

        public string Name {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public string Value {
            get { return m_strValue; }
            set { m_strValue = value; }
        }

        public string Dec {
            get { return m_strDec; }
            set { m_strDec = value; }
        }

        public string Hex {
            get { return m_strHex; }
            set { m_strHex = value; }
        }
    }
}
