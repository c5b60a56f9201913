/*
 * These tests build a MainForm and check that the main tree and every view it shows are registered
 * in ApplicationState. They also load a one-packet capture from temp files and check the details
 * and hex panes, and resolve vendor and language names from lookup files. ApplicationState is
 * static and shared by all tests, so any test that changes InstallDirectory restores it in a
 * finally block. Capture and lookup files are written by relative name while a TempDirectory or
 * ParsedCapture is open.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;
using Xunit;

namespace BRIVIREN.UsbAnalyzer.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Walks the control tree depth-first, yielding each control before its children, so views
        /// nested inside panels or splitters are found too.
        /// </summary>
        internal static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c)) yield return child;
            }
        }

        [Fact]
        public void Start_RegistersMainTreeAndCreatesEveryView()
        {
            using (new TempDirectory())
            using (MainForm mainForm = new MainForm())
            {
                VirtualTree mainTree = ApplicationState.MainTreeControl;
                Assert.IsType<VirtualTreeEx>(mainTree);
                Assert.False(mainTree.ShowRootRow);
                Assert.Equal(8, mainTree.Columns.Count);
                Assert.NotNull(ApplicationState.MarkersViewTreeControl);
                Assert.NotNull(ApplicationState.MessageViewTreeControl);
                // The message shows which install directory was checked when the lookup file is
                // missing.
                Assert.True(File.Exists(Path.Combine(ApplicationState.InstallDirectory, "usb.if")), ApplicationState.InstallDirectory);

                List<Control> controls = AllControls(mainForm).ToList();
                Assert.Contains(mainTree, controls);
                Assert.Contains(controls, c => c is MessageViewForm);
                Assert.Contains(controls, c => c is NodeFinderForm);
                Assert.Contains(controls, c => c is DiscoveredDevicesForm);
                Assert.Contains(controls, c => c is SearchResultsForm);
                Assert.Contains(ApplicationState.MarkersViewTreeControl, controls);
            }
        }

        [Fact]
        public void SelectedNode_ShowsDetailsAndHexPanes()
        {
            using (new TempDirectory())
            {
                // A DATA0 packet: PID, two payload bytes and the CRC-16, ended by an RxCmd.
                using (BinaryWriter atm = new BinaryWriter(File.Create("Temp.atm")))
                {
                    byte[] abyData = { 0xC3, 0x41, 0x42, 0x12, 0x34 };
                    for (int i = 0; i < abyData.Length; i++)
                    {
                        // Each message record is a long position, a type byte and a data byte; the
                        // five bytes get positions 100 to 104.
                        atm.Write((long)(100 + i)); atm.Write((byte)PayLoadType.Data); atm.Write(abyData[i]);
                    }
                    // The RxCmd after the last data byte ends the packet.
                    atm.Write(105L); atm.Write((byte)PayLoadType.RxCmd); atm.Write((byte)0x00);
                }
                using (BinaryWriter nds = new BinaryWriter(File.Create("Temp.nds")))
                {
                    // A node record is type, link speed, three zero bytes, a long offset into
                    // Temp.atm and an int child count. Here the offset is 0, the first record, and
                    // the count is 0.
                    nds.Write((byte)TreeNodeType.TreeNodeData0Packet);
                    nds.Write((byte)LinkSpeed.FullSpeed); nds.Write((byte)0); nds.Write((byte)0); nds.Write((byte)0);
                    nds.Write(0L); nds.Write(0);
                }
                using (BinaryWriter tni = new BinaryWriter(File.Create("Temp.tni")))
                {
                    // Temp.tni lists top-level node offsets into Temp.nds; the only node starts at
                    // offset 0.
                    tni.Write(0L);
                }

                ProtocolViewRootNode root = new ProtocolViewRootNode();
                // Start reads the three files; Stop in the finally block releases them even when
                // an assertion fails.
                root.Start();
                try
                {
                    TreeNodeObject node = (TreeNodeObject)root[0];
                    using (Panel details = new Panel())
                    using (Panel hex = new Panel())
                    {
                        node.DisplayDetailsPane(details);
                        node.DisplayHexViewerPane(hex);

                        // Each pane must get exactly one control, and Single fails on zero or more
                        // than one.
                        PacketDetailsForm detailsForm = Assert.IsType<PacketDetailsForm>(Assert.Single(details.Controls.Cast<Control>()));
                        ListView grid = (ListView)detailsForm.Controls[0];
                        Assert.NotEmpty(grid.Items);
                        HexViewerForm hexForm = Assert.IsType<HexViewerForm>(Assert.Single(hex.Controls.Cast<Control>()));
                        // Payload bytes 0x41 0x42 must appear in the hex text of the first line.
                        Assert.Contains("41 42", hexForm.Lines[0]);
                    }
                }
                finally
                {
                    root.Stop();
                }
            }
        }

        /// <summary>
        /// The value of a field in the node's details grid.
        /// </summary>
        private static string DetailsValue(TreeNodeObject node, string strField)
        {
            using (Panel details = new Panel())
            {
                node.DisplayDetailsPane(details);
                // Reaches the same grid as the other test: the details form is the panel's only
                // control and the grid is the form's first.
                ListView grid = (ListView)details.Controls[0].Controls[0];
                // Single throws when the field is missing or appears twice; the value is in the
                // second column.
                return grid.Items.Cast<ListViewItem>().Single(i => i.Text == strField).SubItems[1].Text;
            }
        }

        [Fact]
        public void DetailsPane_NamesVendorAndLanguage_AlsoWhenTheFilesLastLineHasNoLineEnd()
        {
            string strProgramDirectory = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            using (ParsedCapture capture = new ParsedCapture(RawCapture.Sample()))
            {
                // 4660 is the sample device's vendor ID 0x1234.
                File.WriteAllText("usb.if", "4660|Example Corp");
                // Without a final line end, the last entry is read only if the reader handles end
                // of file. Sample string descriptor 0 holds bytes 0x09 0x04, little-endian 0x0409,
                // which matches only this last line.
                File.WriteAllText("usb_langids.txt", "0x0407 German (Standard)\r\n0x0409 English (United States)");
                // The lookup files were written by relative name, so the current directory is
                // where they are found.
                ApplicationState.InstallDirectory = System.Environment.CurrentDirectory;
                try
                {
                    // Running on another task with a 10-second wait makes a lookup read that never
                    // ends fail the test instead of hanging it.
                    Task<string[]> values = Task.Run(() => new[] { DetailsValue(capture.Node(6), "idVendor"), DetailsValue(capture.Node(8), "wLANGID[0]") });
                    Assert.True(values.Wait(10000), "reading the vendor or language file does not end");
                    Assert.Equal(new[] { "Example Corp", "English (United States)" }, values.Result);
                }
                finally
                {
                    ApplicationState.InstallDirectory = strProgramDirectory;
                }
            }
        }
    }
}
