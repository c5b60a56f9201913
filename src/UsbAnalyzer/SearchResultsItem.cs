using System;
using System.Collections;
using System.Text;
using Infralution.Controls.VirtualTree;
using System.Diagnostics;
using System.IO;

namespace BRIVIREN.UsbAnalyzer
{
#pragma warning disable 659 // disable warning about Equals() without GetHashCode()
#pragma warning disable 661 // disable warning about GetHashCode() without Equals()

    #region SearchResultsItem

    /// <summary>
    /// Class holding one search result
    /// </summary>
    public class SearchResultsItem
    {
        #region Private Member Data

        /// <summary>
        /// Binary reader of the search result PDM file
        /// </summary>
        private BinaryReader   m_brPdmStream;

        /// <summary>
        /// Dynamically maintained search results item number
        /// </summary>
        private static byte    bySearchResultsIndex;

        /// <summary>
        /// Search type
        /// </summary>
        private SearchType     m_searchType;

        /// <summary>
        /// Search is case insensitive
        /// </summary>
        private bool           m_bCaseInsensitiveSearch;

        /// <summary>
        /// Raw search data
        /// </summary>
        private string         m_strSearchData;

        /// <summary>
        /// Tree nodes to be de-highlighted
        /// </summary>
        private ArrayList      m_alHiLiteTreeNodes = new ArrayList();

        /// <summary>
        /// Current index of search results
        /// </summary>
        private int            m_i32CurrentSearchResultIndex;

        #endregion

        #region Public Properties

        /// <summary>
        /// Search item property
        /// </summary>
        public string Item
        {
            get
            {
                switch (m_searchType)
                {
                    case SearchType.Unicode: 
                        // The label shows how the search text was interpreted; the Unicode and
                        // ASCII forms are quoted, the hex form is not.
                        return string.Format("\"{0}\" (Unicode)", m_strSearchData);
                    case SearchType.Ascii:   
                        return string.Format("\"{0}\" (ASCII)", m_strSearchData);
                    case SearchType.Hex:     
                        return string.Format("{0} (Hex)", m_strSearchData);
                    default:                 
                        // An unset or unknown search type yields an empty label rather than
                        // throwing.
                        return "";
                }
            }
        }

        /// <summary>
        /// Search item count property
        /// </summary>
        public string Count
        {
            get
            {
                return NumSearchResults.ToString();
            }
        }

        /// <summary>
        /// Current search item index property
        /// </summary>
        public string Current
        {
            get
            {
                if (NumSearchResults == 0)
                {
                    // With no hits the position reads "0"; otherwise it is one-based, so internal
                    // index 0 shows as "1".
                    return "0";
                }
                return string.Format("{0}", m_i32CurrentSearchResultIndex + 1);
            }
        }

        /// <summary>
        /// Goto previous search item hyperlink
        /// </summary>
        public string Previous
        {
            get
            {
                return "Goto Previous";
            } 
        }

        /// <summary>
        /// Goto next search item hyperlink
        /// </summary>
        public string Next
        {
            get
            {
                return "Goto Next";
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor
        /// </summary>
        public SearchResultsItem()
        {
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Returns the hex encoded search string
        /// </summary>
        private string GetHexEncodedSearchDataString()
        {
            string strHexEncodedSearchString = "";

            switch (m_searchType)
            {
                case SearchType.Unicode:
                {
                    // UnicodeEncoding is UTF-16 little-endian, two bytes per character, so "AB"
                    // becomes "41-00-42-00".
                    System.Text.Encoding encoding = new System.Text.UnicodeEncoding();
                    byte[] payload = encoding.GetBytes(m_strSearchData);
                    // BitConverter.ToString yields upper-case pairs joined by '-', for example
                    // "41-42".
                    strHexEncodedSearchString = BitConverter.ToString(payload);
                }
                break;

                case SearchType.Ascii:
                {
                    System.Text.Encoding encoding = new System.Text.ASCIIEncoding();
                    byte[] payload = encoding.GetBytes(m_strSearchData);
                    strHexEncodedSearchString = BitConverter.ToString(payload);
                }
                break;

                case SearchType.Hex:
                {
                    // Hex input is passed on as typed with spaces swapped for '-', so "41 42"
                    // becomes "41-42"; it is not validated or re-cased here.
                    strHexEncodedSearchString = m_strSearchData.Trim().Replace(' ', '-');
                }
                break;
            }

            return strHexEncodedSearchString;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Search in background using stand alone process
        /// </summary>
        public void DoSearch(SearchType searchType, bool bCaseInsensitiveSearch, string strSearchData)
        {
            // save search parameters
            m_searchType             = searchType;
            // These fields must be set before the encoding call below, which reads them.
            m_bCaseInsensitiveSearch = bCaseInsensitiveSearch;
            m_strSearchData          = strSearchData;

            // get hex encoded search data
            string strHexEncodedSearchData = GetHexEncodedSearchDataString();

            // create results path filename
            string strPdmPathname = string.Format("search{0}.pdm", bySearchResultsIndex++);
            // The file is removed first because the loop below treats its mere existence as the
            // sign that results are ready.
            File.Delete(strPdmPathname);

            ProcessStartInfo info = new ProcessStartInfo();
            info.WorkingDirectory = ApplicationState.WorkingDirectory;
            info.FileName         = ApplicationState.InstallDirectory + "\\PayloadSearch.exe";
            // The hex string must contain no spaces, since spaces split the arguments; this is why
            // spaces become '-'.
            info.Arguments        = string.Format("{0} {1} {2} {3}",
                                            (byte) searchType,
                                            bCaseInsensitiveSearch ? 1 : 0,
                                            strHexEncodedSearchData,
                                            strPdmPathname);
            info.WindowStyle      = ProcessWindowStyle.Hidden;

            // spawn the payload search process
            Process process = Process.Start(info);

            // wait till the search results file is created, or till the helper has ended without
            // it, when opening the file below throws
            while (!File.Exists(strPdmPathname) && !process.HasExited)
            {
                System.Threading.Thread.Sleep(100);
            }

            // open this search result for access
            Stream strmPdm = new FileStream(
                strPdmPathname,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite);
            // ReadWrite sharing lets the helper keep appending while results are read, so the hit
            // count can grow between calls.
            m_brPdmStream = new BinaryReader(strmPdm);
        }

        /// <summary>
        /// Select the tree node matching the current search result index
        /// </summary>
        public void SelectCurrentTreeNode()
        {
            // protect against any ugly exception
            try
            {
                // Each record is 12 bytes: DTP entry index, byte offset and byte length, as three
                // Int32 values. Hit 2 starts at byte 24.
                if (NumSearchResults > 0)
                {
                    // navigate to current search result's search result parameters
                    m_brPdmStream.BaseStream.Position = m_i32CurrentSearchResultIndex * 12;

                    // fetch the search result parameters
                    int i32DtpIndex = m_brPdmStream.ReadInt32();
                    int i32Offset    = m_brPdmStream.ReadInt32();
                    int i32Length    = m_brPdmStream.ReadInt32();

                    // open the node path file for access
                    Stream strmTempDtp = new FileStream(
                        "temp.dtp",
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.ReadWrite);
                    // The file name is relative, so it resolves against the current working
                    // directory.
                    BinaryReader brTempDtp = new BinaryReader(strmTempDtp);

                    // navigate to the tree node path this search result belongs to
                    brTempDtp.BaseStream.Position = i32DtpIndex * (4 * 4L);              // each node path item entry occupies 16 bytes

                    // fetch the tree node path that this search result belongs to
                    TreeNodePathItem treeNodePathItem = TreeNodePathItem.CreateFromDtpStream(brTempDtp);
                    brTempDtp.Close();

                    // find the tree node with this node path
                    VirtualTree mainTreeControl = ApplicationState.MainTreeControl;
                    mainTreeControl.SuspendLayout();

                    // A null row throws here; the catch below silently turns that into a no-op.
                    Row row = mainTreeControl.FindRowByIndex(treeNodePathItem.GetTrimmedTreeNodePath());
                    TreeNodeObject tnoMatch = row.Item as TreeNodeObject;

                    // highlight the payload range unless no matching tree node was found
                    bool bHighlight = true;

                    // locate the tree node in whose payload this search results belongs to
                    if (m_searchType == SearchType.Hex || 
                        m_bCaseInsensitiveSearch == false)
                    {
                        // Tree payload text holds upper-case space-separated hex, so the pattern
                        // is reshaped to "41 42" form to match it.
                        string strHexPayload = GetHexEncodedSearchDataString();
                        strHexPayload        = strHexPayload.Replace('-',' ');
                        strHexPayload        = strHexPayload.ToUpper();

                        // This climbs from the matched node towards the root until a payload
                        // contains the pattern; it stops at the child of the root even if nothing
                        // matched.
                        while  (tnoMatch.Payload.Contains(strHexPayload) == false)
                        {
                            if (tnoMatch.ParentNode is ProtocolViewRootNode)
                            {
                                break;
                            }

                            tnoMatch = tnoMatch.ParentNode as TreeNodeObject;
                        }

                        if (tnoMatch is TreeNodeDataPacket == false)
                        {
                            // This turns a text position into a byte index. If '(' is at 5 and the
                            // match at 12, (12-6)/3 gives byte 2, since each byte takes three
                            // characters.
                            i32Offset = tnoMatch.Payload.IndexOf(strHexPayload);
                            // No node up to the top level shows the pattern: nothing is highlighted.
                            bHighlight = (i32Offset >= 0);
                            i32Offset -= (tnoMatch.Payload.IndexOf('(') + 1);
                            i32Offset /= 3;
                        }
                    }
                    else
                    {
                        // A case-insensitive text match cannot be done on hex text, so the raw
                        // bytes are decoded and compared instead, climbing parent by parent.
                        while (true)
                        {
                            // fetch the payload of the matching tree node
                            byte[] abyPayload = tnoMatch.GetPayLoadBytes();

                            // find search string within the node payload
                    
                            // determine search data length
                            int i32SearchDataLen = m_strSearchData.Length;
                            if (m_searchType == SearchType.Unicode)
                            {
                                // A UTF-16 character takes two bytes, so the byte window doubles.
                                i32SearchDataLen = i32SearchDataLen * 2;
                            }

                            bool bFound = false;

                            if (abyPayload.Length >= i32SearchDataLen)
                            {
                                int i32MaxIndex = abyPayload.Length - i32SearchDataLen;
                    
                                // In the data packet itself the scan starts at this hit, so a
                                // later hit of the same packet is not taken for the first one.
                                for (int i32Index = (tnoMatch is TreeNodeDataPacket) ? i32Offset : 0; i32Index <= i32MaxIndex; i32Index++)
                                {
                                    byte[] abyPayloadSegment = new byte[i32SearchDataLen];
                                    Array.Copy(abyPayload, i32Index, abyPayloadSegment, 0, i32SearchDataLen);

                                    // convert payload subset to string
                                    System.Text.Encoding encoding;
                                    if (m_searchType == SearchType.Unicode)
                                    {
                                        encoding = new System.Text.UnicodeEncoding();
                                    }
                                    else
                                    {
                                        encoding = new System.Text.ASCIIEncoding();
                                    }

                                    string strPayload = encoding.GetString(abyPayloadSegment);

                                    // compare payload subset with the search string
                                    if (string.Compare(strPayload, m_strSearchData, true) == 0)
                                    {
                                        i32Offset = i32Index;
                                        bFound    = true;

                                        break;
                                    }
                                }
                            }

                            if (bFound)
                            {
                                break;
                            }

                            if (tnoMatch.ParentNode is ProtocolViewRootNode)
                            {
                                // No ancestor contains the text, so the node is selected but
                                // nothing is highlighted.
                                bHighlight = false;
                                break;
                            }

                            tnoMatch = tnoMatch.ParentNode as TreeNodeObject;
                        }
                    }

                    if (bHighlight)
                    {
                        OffsetAndLength byteOffsetAndLen = new OffsetAndLength();
                        byteOffsetAndLen.i32Offset = i32Offset;
                        byteOffsetAndLen.i32Length = i32Length;
                        tnoMatch.HighlightRange = byteOffsetAndLen;
                        // Nodes are remembered so ClearDataPacketHighlightings can undo them; the
                        // list is never emptied, so a node may be added many times.
                        m_alHiLiteTreeNodes.Add(tnoMatch);
                    }

                    // Clearing first forces a fresh selection change even when the same node is
                    // chosen again.
                    mainTreeControl.SelectedItem = null;
                    mainTreeControl.SelectedItem = tnoMatch;

                    Row rowTemp = mainTreeControl.SelectedRow;
                    if (rowTemp != null)
                    {
                        // This scrolls so the hit sits about mid-view, clamped so the top row is
                        // never above the first row.
                        int i32TopRowIndex = rowTemp.RowIndex - (mainTreeControl.NumVisibleRows / 2);

                        if (i32TopRowIndex < mainTreeControl.FirstRowIndex)
                        {
                            i32TopRowIndex = mainTreeControl.FirstRowIndex;
                        }

                        mainTreeControl.TopRowIndex = i32TopRowIndex;
                    }

                    mainTreeControl.ResumeLayout();
                }
            } 
            catch (Exception )
            {
                // The layout suspended above is resumed also when the row cannot be found.
                ApplicationState.MainTreeControl.ResumeLayout();
            }
        }

        /// <summary>
        /// Selects previous search result's related tree node
        /// </summary>
        public void SelectPreviousTreeNode()
        {
            if (NumSearchResults > 0)
            {
                // At the first hit it stays put and reselects instead of wrapping around.
                if (m_i32CurrentSearchResultIndex > 0)
                {
                    m_i32CurrentSearchResultIndex--;
                }

                SelectCurrentTreeNode();
            }
        }

        /// <summary>
        /// Selects next search result's related tree node
        /// </summary>
        public void SelectNextTreeNode() 
        {
            if (NumSearchResults > 0)
            {
                // At the last hit it stays put and reselects instead of wrapping around.
                if (m_i32CurrentSearchResultIndex < NumSearchResults - 1)
                {
                    m_i32CurrentSearchResultIndex++;
                }

                SelectCurrentTreeNode();
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Number of search results computer from search pdm file
        /// </summary>
        private int NumSearchResults
        {
            get
            {

                // Whole 12-byte records only; a partly written trailing record is not counted.
                // This throws if DoSearch has not run.
                return (int) (m_brPdmStream.BaseStream.Length / 12);
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Sets the e current search results index and also selects the corresponding tree node
        /// </summary>
        public int SetCurrentIndex(int i32NewCurrentIndex)
        {
            if (NumSearchResults == 0)
            {
                return 0;
            }

            // Input is one-based and clamped to 1..count, and the clamped value is returned for
            // display.
            if (i32NewCurrentIndex < 1)
            {
                i32NewCurrentIndex = 1;
            }
            else if (i32NewCurrentIndex > NumSearchResults)
            {
                i32NewCurrentIndex = NumSearchResults;
            }

            m_i32CurrentSearchResultIndex = i32NewCurrentIndex - 1;

            SelectCurrentTreeNode();

            return i32NewCurrentIndex;
        }

        /// <summary>
        /// Dehighlights data packets' payload byte ranges
        /// </summary>
        public void ClearDataPacketHighlightings()
        {
            foreach (TreeNodeObject treeNode in m_alHiLiteTreeNodes)
            {
                // The node objects are cleared but stay in the list.
                treeNode.HighlightRange = null;
            }
        }

        #endregion
    }

    #endregion
}
