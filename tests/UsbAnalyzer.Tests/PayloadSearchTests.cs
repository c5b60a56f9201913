/*
 * These tests write a small capture into Temp.atm, Temp.nds, Temp.tni and temp.dtp, then run
 * SearchResultsItem.DoSearch, which starts the PayloadSearch.exe helper. The helper writes a
 * search*.pdm results file that the test polls. They also call PayloadSearch.FindHits directly to
 * check case handling, UTF-16 matching and that hits stay within the payload. The file helpers
 * return stream offsets so that parents and the top-level list can refer to records already
 * written.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BRIVIREN.UsbAnalyzer.Tests
{
    public class PayloadSearchTests
    {
        /// <summary>
        /// Appends a DATA0 packet (PID, data and CRC bytes, ended by an RxCmd) and returns its
        /// position.
        /// </summary>
        private static long WriteData0Packet(BinaryWriter atm, params byte[] abyDataAndCrc)
        {
            // The packet's own offset in Temp.atm is written as the position of every one of its
            // records and returned so a node can point at it.
            long i64Position = atm.BaseStream.Position;
            foreach (byte byData in new byte[] { 0xC3 }.Concat(abyDataAndCrc))
            {
                atm.Write(i64Position); atm.Write((byte)PayLoadType.Data); atm.Write(byData);
            }
            atm.Write(i64Position); atm.Write((byte)PayLoadType.RxCmd); atm.Write((byte)0x00);
            return i64Position;
        }

        private static long WriteNode(BinaryWriter nds, TreeNodeType type, long i64Position, params long[] ai64Children)
        {
            // The node's offset in Temp.nds is returned so a parent or Temp.tni can refer to it;
            // children must therefore be written first.
            long i64Offset = nds.BaseStream.Position;
            nds.Write((byte)type);
            nds.Write((byte)LinkSpeed.FullSpeed); nds.Write((byte)0); nds.Write((byte)0); nds.Write((byte)0);
            nds.Write(i64Position); nds.Write(ai64Children.Length);
            foreach (long i64Child in ai64Children) nds.Write(i64Child);
            return i64Offset;
        }

        private static int[] Hits(SearchType searchType, bool bCaseInsensitive, byte[] abySearchData, byte[] abyPayload)
        {
            // FindHits yields the start offsets of hits in the payload.
            return new PayloadSearch(searchType, bCaseInsensitive, abySearchData).FindHits(abyPayload).Cast<int>().ToArray();
        }

        [Fact]
        public void DoSearch_RunsPayloadSearchAndRecordsEveryHitInTheListedDataPackets()
        {
            using (TempDirectory temp = new TempDirectory())
            {
                // Three data packets: "xab" at the top level, "AB" inside an OUT transaction, and
                // "zA" whose CRC starts with 'b', which is not payload.
                using (BinaryWriter atm = new BinaryWriter(File.Create("Temp.atm")))
                using (BinaryWriter nds = new BinaryWriter(File.Create("Temp.nds")))
                using (BinaryWriter tni = new BinaryWriter(File.Create("Temp.tni")))
                using (BinaryWriter dtp = new BinaryWriter(File.Create("temp.dtp")))
                {
                    // Payload "xab" with CRC 0 0, listed as a top-level node.
                    tni.Write(WriteNode(nds, TreeNodeType.TreeNodeData0Packet, WriteData0Packet(atm, 0x78, 0x61, 0x62, 0, 0)));
                    long i64Packet = WriteData0Packet(atm, 0x41, 0x42, 0, 0);
                    long i64Data0 = WriteNode(nds, TreeNodeType.TreeNodeData0Packet, i64Packet);
                    // The OUT transaction and its DATA0 child point at the same packet, and only
                    // the transaction is listed at the top level.
                    tni.Write(WriteNode(nds, TreeNodeType.TreeNodeOutTransaction, i64Packet, i64Data0));
                    tni.Write(WriteNode(nds, TreeNodeType.TreeNodeData0Packet, WriteData0Packet(atm, 0x7A, 0x41, 0x62, 0)));
                    foreach (int i32 in new[] { 0, -1, -1, -1, 1, 0, -1, -1, 2, -1, -1, -1 }) dtp.Write(i32);
                }

                ApplicationState.InstallDirectory = Path.GetDirectoryName(typeof(SearchResultsItem).Assembly.Location);
                ApplicationState.WorkingDirectory = temp.Path;
                SearchResultsItem item = new SearchResultsItem();
                // For a case-insensitive "aB", "xab" matches at offset 1 and "AB" at offset 0.
                // "zA" would match only if the CRC byte 'b' were counted, so the expected count is
                // 2.
                item.DoSearch(SearchType.Ascii, true, "aB");

                // DoSearch returns once the file exists; give the helper time to finish.
                string strPdm = Directory.GetFiles(temp.Path, "search*.pdm").Single();
                Stopwatch sw = Stopwatch.StartNew();
                while (new FileInfo(strPdm).Length < 24 && sw.ElapsedMilliseconds < 30000) Thread.Sleep(100);
                Thread.Sleep(1000);

                Assert.Equal("2", item.Count);
                using (BinaryReader pdm = new BinaryReader(new FileStream(strPdm, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    int[] ai32Records = Enumerable.Range(0, 6).Select(i => pdm.ReadInt32()).ToArray();
                    // The values 1 and 0 match the hit offsets in "xab" and "AB", and 2 matches
                    // the length of "aB".
                    Assert.Equal(new[] { 0, 1, 2, 1, 0, 2 }, ai32Records);
                }

                // A damaged helper ends without a results file, and the search fails instead of
                // waiting for it.
                string strProgramDirectory = ApplicationState.InstallDirectory;
                // Only the first 512 bytes are kept, so the copied helper cannot run.
                File.WriteAllBytes("PayloadSearch.exe", File.ReadAllBytes(Path.Combine(strProgramDirectory, "PayloadSearch.exe")).Take(512).ToArray());
                // Pointing InstallDirectory at the temp folder makes DoSearch start the damaged
                // copy.
                ApplicationState.InstallDirectory = temp.Path;
                Task search = Task.Run(() => new SearchResultsItem().DoSearch(SearchType.Ascii, true, "aB"));
                // Waiting on the task's handle bounds the wait at 30 seconds, even if DoSearch
                // never returns.
                bool bEnded = ((System.IAsyncResult)search).AsyncWaitHandle.WaitOne(30000);
                // InstallDirectory is restored before the asserts, so a failure does not leave it
                // pointing at the temp folder.
                ApplicationState.InstallDirectory = strProgramDirectory;
                Assert.True(bEnded, "the search waits for ever");
                // The task wraps the failure in an AggregateException; the inner exception must be
                // FileNotFoundException.
                Assert.IsType<FileNotFoundException>(search.Exception.InnerException);
            }
        }

        [Fact]
        public void TextSearch_IgnoresCaseOnlyWhenAsked_HexNever()
        {
            byte[] abyPayload = Encoding.ASCII.GetBytes("AB ab");
            // In "AB ab", "ab" is found case-sensitively only at 3 and case-insensitively at 0 and
            // 3. Hex bytes 0x41 0x42 match only "AB" at 0, even with the flag set.
            Assert.Equal(new[] { 3 }, Hits(SearchType.Ascii, false, Encoding.ASCII.GetBytes("ab"), abyPayload));
            Assert.Equal(new[] { 0, 3 }, Hits(SearchType.Ascii, true, Encoding.ASCII.GetBytes("ab"), abyPayload));
            Assert.Equal(new[] { 0 }, Hits(SearchType.Hex, true, new byte[] { 0x41, 0x42 }, abyPayload));
        }

        [Fact]
        public void UnicodeSearch_MatchesUtf16Text()
        {
            byte[] abyPayload = new byte[] { 0x01 }.Concat(Encoding.Unicode.GetBytes("xAb")).ToArray();
            // The payload is 01 78 00 41 00 62 00, so the case-insensitive UTF-16 "ab" (61 00 62
            // 00) matches 41 00 62 00 at the odd offset 3.
            Assert.Equal(new[] { 3 }, Hits(SearchType.Unicode, true, Encoding.Unicode.GetBytes("ab"), abyPayload));
            Assert.Empty(Hits(SearchType.Unicode, false, Encoding.Unicode.GetBytes("ab"), abyPayload));
        }

        [Fact]
        public void Hit_MustLieWhollyInsideThePayload()
        {
            // Overlapping hits at 0 and 1 are both reported; none is at 2, where only one byte
            // remains.
            Assert.Equal(new[] { 0, 1 }, Hits(SearchType.Hex, false, new byte[] { 0x41, 0x41 }, new byte[] { 0x41, 0x41, 0x41 }));
        }
    }
}
