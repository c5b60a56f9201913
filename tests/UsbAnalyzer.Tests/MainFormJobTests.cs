/*
 * Runs the main window's commands as the menus do, over captures built with RawCapture and saved
 * into the fresh working directory that TempDirectory gives each test, then checks what the trees
 * and panes show. Opening and live capture finish later, on the window's message loop, so the
 * tests poll: WaitFor pumps messages until a condition holds, and TopLevelItems reads the main
 * tree only once its last top-level row is the end marker. Rows are reached by FindRowByIndex
 * paths, and cell edits are ended through the editor's non-public RaiseGetControlValue, called by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;
using Xunit;

namespace BRIVIREN.UsbAnalyzer.Tests
{
    /// <summary>
    /// The main window's commands, run as the menus run them, over a capture in a fresh working
    /// directory.
    /// </summary>
    public class MainFormJobTests
    {
        /// <summary>
        /// Lets the window's timer run until the condition holds.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string strWhat)
        {
            // The stopwatch bounds the wait: once 30 seconds pass without the condition holding,
            // the assertion fails the test with strWhat as its message.
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.ElapsedMilliseconds < 30000, strWhat);
                // DoEvents runs the queued window messages, such as timer ticks, on this thread,
                // so work posted to the window can go on; the sleep keeps the loop from spinning.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The Item texts of the main tree's top-level rows once the capture's last node, the
        /// end marker, is shown.
        /// </summary>
        private static List<string> TopLevelItems()
        {
            VirtualTree mainTree = ApplicationState.MainTreeControl;
            List<string> items = new List<string>();
            WaitFor(delegate
            {
                // Each poll starts from an empty list, so rows read by an earlier try that did not
                // end in the marker are not counted twice.
                items.Clear();
                // UpdateRows re-reads the child counts, so rows added since the last poll can be
                // reached by FindRowByIndex.
                mainTree.UpdateRows();
                // The index asked for is always the next one, items.Count; FindRowByIndex returns
                // null past the last child and ends the loop. With three rows read it asks for
                // {3}, gets null and stops.
                for (Row row; (row = mainTree.FindRowByIndex(new int[] { items.Count })) != null; )
                {
                    items.Add(((TreeNodeObject)row.Item)._Item);
                }
                return items.Count > 0 && items[items.Count - 1] == "Capture Stopped";
            }, "the capture's end marker is not shown");
            return items;
        }

        /// <summary>
        /// Types the text into the Current cell of the view's tree and ends the edit as the tree
        /// does, which raises the editor's GetControlValue; returns the text the cell then shows.
        /// </summary>
        private static string EditCurrentCell(Control view, string strText)
        {
            // Single throws unless the view holds exactly one VirtualTree, so the lookup fails at
            // once if the layout has more or none.
            VirtualTree tree = MainFormTests.AllControls(view).OfType<VirtualTree>().Single();
            CellEditor editor = tree.Columns.Cast<Column>().Single(c => c.Name == "colCurrent").CellEditor;
            // The typed text is put into the editor's control before the edit ends, as a user's
            // typing would leave it.
            editor.Control.Text = strText;
            try
            {
                // RaiseGetControlValue is not public, so it is found and invoked through
                // reflection with the control and the typed text.
                typeof(CellEditor).GetMethod("RaiseGetControlValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { editor.Control, strText });
            }
            catch (TargetInvocationException e)
            {
                // Reflection wraps what the handler throws in TargetInvocationException;
                // rethrowing the inner exception lets the test report the handler's own error.
                throw e.InnerException;
            }
            // The control's text after the handler ran, which may differ from what was typed: the
            // node finder test expects "2" back after typing "" or "abc".
            return editor.Control.Text;
        }

        [Fact]
        public void OpenCapture_ShowsItInTheTreeAndTheSelectedNodesPanes()
        {
            using (new TempDirectory())
            using (MainForm mainForm = new MainForm())
            {
                RawCapture.Sample().Save("sample.usb");
                mainForm.OpenCapture("sample.usb");

                List<string> items = TopLevelItems();
                Assert.Equal("Capture Started", items[0]);
                Assert.Contains("Device Request (Get Descriptor: Device)", items);

                VirtualTree mainTree = ApplicationState.MainTreeControl;
                // Selecting the request's row is what fills the selected-node panes checked below.
                mainTree.SelectedRow = mainTree.FindRowByIndex(new int[] { items.IndexOf("Device Request (Get Descriptor: Device)") });
                List<Control> controls = MainFormTests.AllControls(mainForm).ToList();
                Assert.Contains(controls, c => c is PacketDetailsForm);
                // Single requires exactly one HexViewerForm; its first line must hold the bytes
                // shown.
                Assert.Contains("12 01 00 02", controls.OfType<HexViewerForm>().Single().Lines[0]);
            }
        }

        /// <summary>
        /// Device 5's configuration puts bulk endpoints 0x01 and 0x81 on interface 0 and an
        /// isochronous IN 0x82 on interface 1; after SET_CONFIGURATION 1 the tree shows each
        /// transaction's interface, and the isochronous IN without a handshake as OK.
        /// </summary>
        [Fact]
        public void OpenCapture_ShowsTheInterfaceAndIsochronousStatusFromTheDescriptors()
        {
            byte[] abyConfiguration = {
                0x09, 0x02, 0x30, 0x00, 0x02, 0x01, 0x00, 0x80, 0x32,
                0x09, 0x04, 0x00, 0x00, 0x02, 0xFF, 0x00, 0x00, 0x00,
                0x07, 0x05, 0x01, 0x02, 0x40, 0x00, 0x00,
                0x07, 0x05, 0x81, 0x02, 0x40, 0x00, 0x00,
                0x09, 0x04, 0x01, 0x00, 0x01, 0xFF, 0x00, 0x00, 0x00,
                0x07, 0x05, 0x82, 0x01, 0x40, 0x00, 0x01 };
            RawCapture raw = new RawCapture().Event(224).Wait(100).RxCmd(0x0D).Event(15);
            raw.ControlRead(5, new byte[] { 0x80, 0x06, 0x00, 0x02, 0x00, 0x00, 0x30, 0x00 }, abyConfiguration);
            raw.Setup(5, 0x00, 0x09, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00).In(5, 0, RawCapture.DATA1, new byte[0], RawCapture.ACK);
            raw.Out(5, 1, RawCapture.DATA0, new byte[] { 1, 2 }, RawCapture.ACK).In(5, 1, 0, null, RawCapture.NAK);
            raw.Token(RawCapture.IN, 5, 2).DataPacket(RawCapture.DATA0, new byte[] { 3, 4 });
            using (new TempDirectory())
            using (MainForm mainForm = new MainForm())
            {
                raw.Wait(100).Event(241).Save("iso.usb");
                mainForm.OpenCapture("iso.usb");

                List<string> items = TopLevelItems();
                // Index 3 is the fourth top-level row, the request that sets configuration 1.
                Assert.Equal("Device Request (Set Configuration 1)", items[3]);
                // Rows 4 to 6 are the transactions after it; each is joined as
                // "Item|Endpoint|Interface|Status", so "OUT Transaction |1|0|ACK" means endpoint
                // 1, interface 0, status ACK, and one Equal checks all fields of all three rows.
                Assert.Equal(new[] { "OUT Transaction |1|0|ACK", "IN Transaction |1|0|NAK", "IN Transaction |2|1|OK" }, new[] { 4, 5, 6 }.Select(i =>
                {
                    TreeNodeObject node = (TreeNodeObject)ApplicationState.MainTreeControl.FindRowByIndex(new int[] { i }).Item;
                    return string.Join("|", node._Item, node.Endpoint, node.Interface, node.Status);
                }));
            }
        }

        [Fact]
        public void LiveCapture_StartPauseResumeStop_ThenSaveAndOpenGivesTheSameTree()
        {
            using (TempDirectory tempDirectory = new TempDirectory())
            {
                // The playback file lives in the system temp folder under a GUID name, outside the
                // working directory that is later saved into, and is removed in the finally block.
                string strPlayback = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid().ToString("N") + ".usb");
                RawCapture.Sample().Save(strPlayback);
                // With this variable naming the playback file StartCapture returns true;
                // StartCapture_WithoutAnalyzer_ChangesNothing shows it returns false while the
                // variable is unset.
                Environment.SetEnvironmentVariable(CyUSB.CyUSBDevice.CaptureFileVariable, strPlayback);
                try
                {
                    using (MainForm mainForm = new MainForm())
                    {
                        Assert.True(mainForm.StartCapture());
                        Assert.True(ApplicationState.LiveCapture);
                        // Waiting for top-level row 17 ensures rows have arrived before the pause,
                        // so the pause and resume markers fall inside the capture.
                        WaitFor(() => ApplicationState.MainTreeControl.FindRowByIndex(new int[] { 17 }) != null, "the capture does not grow");
                        mainForm.PauseResumeCapture(true);
                        mainForm.PauseResumeCapture(false);
                        mainForm.StopCapture();
                        // Stopping ends the capture later; the items are read only after
                        // LiveCapture turns false.
                        WaitFor(() => !ApplicationState.LiveCapture, "the capture does not end");

                        List<string> items = TopLevelItems();
                        // The last three rows must be the pause, resume and stop markers in this
                        // order.
                        Assert.Equal(new[] { "Packet Capture Paused", "Packet Capture Resumed", "Capture Stopped" }, items.Skip(items.Count - 3));
                        Assert.Contains("Device Request (Get Descriptor: Device)", items);

                        mainForm.SaveCapture("saved.usb");
                        // Saving records the folder of the saved file as the settings' open/save
                        // directory.
                        Assert.Equal(tempDirectory.Path, ApplicationState.AppSettings.OpenSaveDirectory);
                        // Only what the analyzer sent is kept: the capture less its own end marker
                        // (two words), and the paused, resumed and stopped words.
                        Assert.Equal(new FileInfo(strPlayback).Length - 4 + 6, new FileInfo("saved.usb").Length);
                        mainForm.OpenCapture(Path.GetFullPath("saved.usb"));
                        // Reopening the saved file must give the same top-level rows as the live
                        // run.
                        Assert.Equal(items, TopLevelItems());
                    }
                }
                finally
                {
                    // The finally block clears the variable and deletes the playback file even
                    // when an assertion fails, so later tests start without a playback source.
                    Environment.SetEnvironmentVariable(CyUSB.CyUSBDevice.CaptureFileVariable, null);
                    File.Delete(strPlayback);
                }
            }
        }

        [Fact]
        public void StartCapture_WithoutAnalyzer_ChangesNothing()
        {
            using (new TempDirectory())
            using (MainForm mainForm = new MainForm())
            {
                Assert.False(mainForm.StartCapture());
                Assert.False(ApplicationState.LiveCapture);
                // A failed start must not leave a temp.usb in the working directory.
                Assert.False(File.Exists("temp.usb"));
            }
        }

        [Fact]
        public void Search_FindsTheHitAndGotoHighlightsItInTheTree()
        {
            using (new TempDirectory())
            using (MainForm mainForm = new MainForm())
            {
                RawCapture.Sample().Save("sample.usb");
                mainForm.OpenCapture("sample.usb");
                TopLevelItems();

                // "Example Corp" and "Sample Device" hold "ple" in their second 8-byte data packet,
                // at bytes 2 and 0.
                SearchResultsItem searchResultsItem = mainForm.Search(SearchType.Unicode, true, "PLE");
                // Count is a string, so it is compared with "2"; the wait covers the search
                // finishing later.
                WaitFor(() => searchResultsItem.Count == "2", "the search does not find both hits");
                searchResultsItem.SelectCurrentTreeNode();

                TreeNodeObject selected = (TreeNodeObject)ApplicationState.MainTreeControl.SelectedItem;
                Assert.IsAssignableFrom<TreeNodeDataPacket>(selected);
                // The highlight starts at byte 2 of the data packet; 6 is the length of the
                // three-character match at two bytes per character.
                Assert.Equal(2, selected.HighlightRange.i32Offset);
                Assert.Equal(6, selected.HighlightRange.i32Length);

                // Clearing the first result, which Current goes to, leaves Current to the second.
                SearchResultsItem second = mainForm.Search(SearchType.Hex, false, "CA FE");
                WaitFor(() => second.Count == "1", "the second search does not find its hit");
                SearchResultsForm searchResultsForm = MainFormTests.AllControls(mainForm).OfType<SearchResultsForm>().Single();
                // Single requires exactly one menu item with this text; clicking it clears the
                // first search result, the one Current points at.
                MainFormTests.AllControls(searchResultsForm).OfType<VirtualTree>().Single().ContextMenuStrip.Items
                    .Cast<ToolStripItem>().Single(i => i.Text == "Clear this search result").PerformClick();
                // Typing 1 into the Current cell goes to the remaining result's hit, whose node
                // carries the checked payload.
                EditCurrentCell(searchResultsForm, "1");
                Assert.Equal("4 bytes (CA FE BA BE)", ((TreeNodeObject)ApplicationState.MainTreeControl.SelectedItem).Payload);
            }
        }

        [Fact]
        public void NodeFinder_CurrentCellGoesToTheTypedNode_AndKeepsItsPlaceOnTextThatIsNoNumber()
        {
            using (new TempDirectory())
            using (MainForm mainForm = new MainForm())
            {
                RawCapture.Sample().Save("sample.usb");
                mainForm.OpenCapture("sample.usb");
                TopLevelItems();

                NodeFinderForm nodeFinderForm = MainFormTests.AllControls(mainForm).OfType<NodeFinderForm>().Single();
                VirtualTree finderTree = MainFormTests.AllControls(nodeFinderForm).OfType<VirtualTree>().Single();
                // UpdateRows re-reads the finder's rows, which the capture just opened may have
                // changed.
                finderTree.UpdateRows();
                finderTree.SelectedRow = finderTree.FindRowByIndex(new int[] { 5 });
                Assert.Equal("Device Requests", ((NodeFinderTreeObject)finderTree.SelectedItem).Item);

                // A number in the Current cell selects that node in the main tree and stays in the
                // cell.
                Assert.Equal("2", EditCurrentCell(nodeFinderForm, "2"));
                Assert.Equal("Device Request (Get Descriptor: Device)", ((TreeNodeObject)ApplicationState.MainTreeControl.SelectedItem)._Item);
                // Empty text and text that is no number leave the cell at the last number, 2.
                Assert.Equal("2", EditCurrentCell(nodeFinderForm, ""));
                Assert.Equal("2", EditCurrentCell(nodeFinderForm, "abc"));
            }
        }

        [Fact]
        public void Markers_AreAddedSortedAndCleared_AndExportWritesEveryMessage()
        {
            using (new TempDirectory())
            using (MainForm mainForm = new MainForm())
            {
                RawCapture.Sample().Save("sample.usb");
                mainForm.OpenCapture("sample.usb");
                List<string> items = TopLevelItems();
                VirtualTree mainTree = ApplicationState.MainTreeControl;
                TreeNodeObject first = (TreeNodeObject)mainTree.FindRowByIndex(new int[] { 0 }).Item;
                TreeNodeObject last = (TreeNodeObject)mainTree.FindRowByIndex(new int[] { items.Count - 1 }).Item;
                // Path {4, 0} is the first child of top-level row 4, a marker target below the top
                // level.
                TreeNodeObject child = (TreeNodeObject)mainTree.FindRowByIndex(new int[] { 4, 0 }).Item;

                mainForm.AddMarker(last, "b");
                mainForm.AddMarker(child, "c");
                mainForm.AddMarker(first, "a");
                // A second marker on the same node replaces the first, so only three markers
                // exist, sorted by time as first, child, last.
                mainForm.AddMarker(first, "a again");
                VirtualTree markersTree = ApplicationState.MarkersViewTreeControl;
                Func<string[]> comments = () =>
                    Enumerable.Range(0, 3).Select(i => ((Marker)markersTree.FindRowByIndex(new int[] { i }).Item).Comment).ToArray();
                Assert.Equal(new[] { "a again", "c", "b" }, comments());
                // Index 3 being null shows there are exactly three marker rows.
                Assert.Null(markersTree.FindRowByIndex(new int[] { 3 }));

                // SortType is static, so it is set back to TimeAsc after the check to leave later
                // tests the default order.
                Marker.SortType = MarkerSortType.CommentDesc;
                mainForm.SortMarkers();
                Assert.Equal(new[] { "c", "b", "a again" }, comments());
                Marker.SortType = MarkerSortType.TimeAsc;

                // Selecting a marker selects its node, also below the top level.
                markersTree.SelectedRow = markersTree.FindRowByIndex(new int[] { 0 });
                TreeNodeObject selected = (TreeNodeObject)mainTree.SelectedItem;
                Assert.Equal(0, selected.ChildNodeIndex);
                // The selected node is child 0 of top-level node 4, the child marked with "c".
                Assert.Equal(4, ((TreeNodeObject)selected.ParentNode).ChildNodeIndex);

                mainForm.ClearMarker((TreeNodeObject)mainTree.FindRowByIndex(new int[] { 4, 0 }).Item);
                // After clearing the child's marker only two rows remain.
                Assert.Null(markersTree.FindRowByIndex(new int[] { 2 }));
                mainForm.ClearAllMarkers();
                Assert.Null(markersTree.FindRowByIndex(new int[] { 0 }));

                MainForm.ExportMessages("messages.csv");
                string[] lines = File.ReadAllLines("messages.csv");
                // The export must write one line per 10 bytes of Temp.atm.
                Assert.Equal(new FileInfo("Temp.atm").Length / 10, lines.Length);
                Assert.Equal("\"0000000000000001\",\"1\",\"E0\"", lines[0]);
            }
        }

        [Fact]
        public void Settings_SavedOnOk_AreReadAtTheNextStart()
        {
            using (new TempDirectory())
            {
                using (SettingsForm settingsForm = new SettingsForm())
                {
                    settingsForm.Show();
                    // The dialog's one NumericUpDown and its first CheckBox are set before OK
                    // saves them.
                    settingsForm.Controls.OfType<NumericUpDown>().Single().Value = 3;
                    settingsForm.Controls.OfType<CheckBox>().First().Checked = true;
                    settingsForm.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                }
                // A fresh AppSettings drops the values held in memory, so the asserts below pass
                // only if MainForm reads the saved settings at start.
                ApplicationState.AppSettings = new AppSettings();
                using (MainForm mainForm = new MainForm())
                {
                    Assert.Equal(3u, ApplicationState.AppSettings.NumAsyncIos);
                    Assert.True(ApplicationState.AppSettings.DisableMessageView);
                }
                // The settings are reset again so later tests start from defaults.
                ApplicationState.AppSettings = new AppSettings();
            }
        }
    }
}
