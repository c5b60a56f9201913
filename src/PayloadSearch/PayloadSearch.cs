using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace BRIVIREN.UsbAnalyzer
{
    #region PayloadSearch

    /// <summary>
    /// Stand alone payload search process started by SearchResultsItem.DoSearch with the arguments
    /// "searchType caseInsensitive(0|1) hexBytesJoinedByDash pdmFilename", in the working directory.
    /// It searches the payload of every data packet listed in temp.dtp and appends one 12-byte
    /// record (Int32 dtp index, Int32 byte offset, Int32 byte length) per hit to the PDM file.
    /// </summary>
    public class PayloadSearch
    {
        #region Private Member Data

        /// <summary>
        /// Search type
        /// </summary>
        private SearchType m_searchType;

        /// <summary>
        /// Search is case insensitive (text searches only)
        /// </summary>
        private bool       m_bCaseInsensitiveSearch;

        /// <summary>
        /// Bytes searched for
        /// </summary>
        private byte[]     m_abySearchData;

        /// <summary>
        /// Text encoding of a text search, null for a hex search
        /// </summary>
        private Encoding   m_encoding;

        /// <summary>
        /// Text searched for, decoded from the search bytes
        /// </summary>
        private string     m_strSearchData;

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor
        /// </summary>
        public PayloadSearch(SearchType searchType, bool bCaseInsensitiveSearch, byte[] abySearchData)
        {
            m_searchType             = searchType;
            m_bCaseInsensitiveSearch = bCaseInsensitiveSearch;
            m_abySearchData          = abySearchData;

            // the same encodings as SearchResultsItem uses to encode and to find a hit again
            if (m_searchType == SearchType.Unicode)
            {
                m_encoding = new UnicodeEncoding();
            }
            else if (m_searchType == SearchType.Ascii)
            {
                m_encoding = new ASCIIEncoding();
            }

            if (m_encoding != null)
            {
                m_strSearchData = m_encoding.GetString(m_abySearchData);
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns the byte offset of every hit within the payload, overlapping hits included.
        /// A hit lies wholly inside the payload.
        /// </summary>
        public ArrayList FindHits(byte[] abyPayload)
        {
            ArrayList alHits = new ArrayList();
            int i32SearchDataLen = m_abySearchData.Length;

            if (i32SearchDataLen == 0)
            {
                return alHits;
            }

            for (int i32Index = 0; i32Index <= abyPayload.Length - i32SearchDataLen; i32Index++)
            {
                bool bFound;

                if (m_encoding != null && m_bCaseInsensitiveSearch)
                {
                    // compare decoded text ignoring case, as SelectCurrentTreeNode does
                    string strPayload = m_encoding.GetString(abyPayload, i32Index, i32SearchDataLen);
                    bFound = (string.Compare(strPayload, m_strSearchData, true) == 0);
                }
                else
                {
                    bFound = true;
                    for (int i = 0; i < i32SearchDataLen && bFound; i++)
                    {
                        bFound = (abyPayload[i32Index + i] == m_abySearchData[i]);
                    }
                }

                if (bFound)
                {
                    alHits.Add(i32Index);
                }
            }

            return alHits;
        }

        /// <summary>
        /// Searches the payloads of the data packets listed in temp.dtp when called and writes
        /// the hits to the PDM file, flushing each one so the growing file can be read meanwhile
        /// </summary>
        public void SearchDataPackets(BinaryWriter bwPdmStream)
        {
            ProtocolViewRootNode protocolViewRootNode = new ProtocolViewRootNode();
            protocolViewRootNode.Start();

            try
            {
                using (BinaryReader brTempDtp = new BinaryReader(new FileStream(
                           "temp.dtp", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // each node path item entry occupies 16 bytes
                    int i32NumDataPackets = (int) (brTempDtp.BaseStream.Length / 16);

                    for (int i32DtpIndex = 0; i32DtpIndex < i32NumDataPackets; i32DtpIndex++)
                    {
                        brTempDtp.BaseStream.Position = i32DtpIndex * 16L;
                        int[] ai32Path = TreeNodePathItem.CreateFromDtpStream(brTempDtp).GetTrimmedTreeNodePath();

                        byte[] abyPayload;
                        try
                        {
                            // walk the tree node path down from the top-level node
                            TreeNodeObject tnoNode = (TreeNodeObject) protocolViewRootNode[ai32Path[0]];
                            for (int i32Level = 1; i32Level < ai32Path.Length; i32Level++)
                            {
                                tnoNode = (TreeNodeObject) tnoNode[ai32Path[i32Level]];
                            }

                            abyPayload = tnoNode.GetPayLoadBytes();
                        }
                        catch (Exception)
                        {
                            // a packet that cannot be read has no hits
                            continue;
                        }

                        foreach (int i32Offset in FindHits(abyPayload))
                        {
                            bwPdmStream.Write(i32DtpIndex);
                            bwPdmStream.Write(i32Offset);
                            bwPdmStream.Write(m_abySearchData.Length);
                            bwPdmStream.Flush();
                        }
                    }
                }
            }
            finally
            {
                protocolViewRootNode.Stop();
            }
        }

        #endregion
    }

    #endregion

    #region PayloadSearchProgram

    /// <summary>
    /// Entry point of the payload search process. It uses no type of the program's assembly
    /// itself, so that it can first tell the runtime where that assembly lies.
    /// </summary>
    public static class PayloadSearchProgram
    {
        #region Main Entry Point

        /// <summary>
        /// Creates the PDM file at once, since the caller waits for it to exist, then searches
        /// </summary>
        public static int Main(string[] astrArgs)
        {
            if (astrArgs.Length < 3)
            {
                return 1;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromInstallDirectory;

            // the PDM file name is the last argument
            using (BinaryWriter bwPdmStream = new BinaryWriter(new FileStream(
                       astrArgs[astrArgs.Length - 1], FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
            {
                try
                {
                    Search(astrArgs, bwPdmStream);
                }
                catch (Exception e)
                {
                    // bad search data or no capture files: the results stay empty
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Parses the search arguments and searches. Kept out of Main so that the program's
        /// assembly is loaded only when this is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Search(string[] astrArgs, BinaryWriter bwPdmStream)
        {
            SearchType searchType = (SearchType) byte.Parse(astrArgs[0]);
            bool bCaseInsensitiveSearch = (astrArgs[1] == "1");

            // empty search data leaves only three arguments
            byte[] abySearchData = new byte[0];
            if (astrArgs.Length > 3)
            {
                string[] astrHexBytes = astrArgs[2].Split('-');
                abySearchData = new byte[astrHexBytes.Length];
                for (int i = 0; i < astrHexBytes.Length; i++)
                {
                    abySearchData[i] = Convert.ToByte(astrHexBytes[i], 16);
                }
            }

            new PayloadSearch(searchType, bCaseInsensitiveSearch, abySearchData).SearchDataPackets(bwPdmStream);
        }

        /// <summary>
        /// Loads the program's assemblies from the folder of this helper. Under Mono the helper
        /// is started as "{InstallDirectory}\PayloadSearch.exe", and the backslash hides that
        /// folder from the runtime's own assembly probing.
        /// </summary>
        private static Assembly ResolveFromInstallDirectory(object sender, ResolveEventArgs args)
        {
            string strInstallDirectory = Path.GetDirectoryName(
                typeof(PayloadSearchProgram).Assembly.Location.Replace('\\', '/'));
            string strAssemblyName = new AssemblyName(args.Name).Name;

            foreach (string strExtension in new string[] { ".exe", ".dll" })
            {
                string strPathname = Path.Combine(strInstallDirectory, strAssemblyName + strExtension);
                if (File.Exists(strPathname))
                {
                    return Assembly.LoadFrom(strPathname);
                }
            }

            return null;
        }

        #endregion
    }

    #endregion
}
