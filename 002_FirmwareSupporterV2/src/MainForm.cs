/*
 * Runs the main window that lists network modules and drives per-module operations on them. A
 * BroadcastDiscovery instance, started in the constructor and stopped when the form closes, raises
 * discover, disappear and extended-info events. These are marshalled onto the UI thread and merged
 * into listItems, keyed by serial number; rows can also come from an import file or the add
 * dialog, and those rows are flagged static. Each row carries nine string sub-items addressed by
 * the index constants, and every selection change runs handleListSelectionChanged to enable and
 * fill the IP, entitlement, software and maintenance tabs. The upload, reboot and IP actions read
 * serial and IP from the selected rows and hand them to SoftwareUpload, EntitlementUpload,
 * Maintenance or UnitConfig. Progress is shown in a modal UploadLog, and the selection is then
 * cleared so the tabs reset.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using DALRIVIO.LibCom;

namespace OBLARIA.MellaLix
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Created and started by InitializeDiscover; the form closing handler checks it for null
        /// before calling Stop.
        /// </summary>
        private BroadcastDiscovery discover;

        /// <summary>
        /// Compared in InitializeUI with the developKey application setting; when the two differ,
        /// the Dynamic IP checkbox is hidden and the static IP panel is moved up into its place.
        /// </summary>
        private string develKey = "YOUR_DEVELOPER_KEY";

        /// <summary>
        /// Resolved against the process's current directory, not the executable's folder, when Help
        /// &gt; Contents is chosen.
        /// </summary>
        private const string HELP_FILE_NAME = "MellaLixHelp.chm";

        // Indexes for the different values in the listItems
        private const int SERIAL_INDEX = 0;
        private const int IP_INDEX = 1;
        private const int NAME_INDEX = 2;
        private const int LOCATION_INDEX = 3;
        private const int DESCR_INDEX = 4;
        /// <summary>
        /// Indexes 0 to 4 match the five column headers built in the designer; indexes 5 to 8 are
        /// extra sub-items with no column header. They are not shown in the Details view, but they
        /// are stored on each row, used by the tabs and written out on export.
        /// </summary>
        private const int NETMASK_INDEX = 5;
        private const int GATEWAY_INDEX = 6;
        private const int DHCP_INDEX = 7;
        /// <summary>
        /// Holds "true" for rows that came from import or the add dialog and "false" for rows
        /// written by discovery. DisappearEventHandler leaves "true" rows in place, and only "true"
        /// rows can be removed by the user.
        /// </summary>
        private const int STATIC_ENTRY_INDEX = 8;
        /// <summary>
        /// Every row must be created with this many strings, because the code reads SubItems up to
        /// STATIC_ENTRY_INDEX and a shorter row would throw on those reads.
        /// </summary>
        private const int NUM_VALUES = 9;

        /// <summary>
        /// EnableEntitlementTab swaps these into the file label. The folder label is used when more
        /// than one row is selected, because each unit's file is then looked up by serial inside a
        /// folder; the file label is used otherwise.
        /// </summary>
        private const string ENTITLEMENTS_FOLDER_LABEL = "Entitlement files folder";
        private const string ENTITLEMENT_FILE_LABEL = "Entitlement file";

        public MainForm()
        {
            // Designer controls must exist before InitializeUI touches them, and the sorter,
            // hidden options and disabled tabs are set up before discovery starts adding rows
            // through its events.
            InitializeComponent();
            InitializeUI();
            InitializeDiscover();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops discovery while the form and its list still exist, so later events have no
            // list to update.
            if (discover != null)
            {
                // Stop the discover
                discover.Stop();
            }
        }

        private void InitializeUI()
        {
            // The sorter field initializer runs before the constructor body, so the sorter is
            // ready here; column clicks later change its column and the list's Sorting order.
            listItems.ListViewItemSorter = sorter;

            if (MellaLix.Properties.Settings.Default.developKey != develKey)
            {
                chkDynamicIP.Visible = false;
                // Shrinks the tab by the vertical gap between checkbox and panel, then moves the
                // panel up to the checkbox's position. With the designer values (checkbox Y 54,
                // panel Y 77) the gap is 23, the tab height goes from 248 to 225 and the panel
                // lands at Y 54. The size must be computed before the move, or the gap would read
                // as zero.
                ipSettingsTab.Size = new Size(ipSettingsTab.Size.Width, ipSettingsTab.Size.Height - (staticIPPanel.Location.Y - chkDynamicIP.Location.Y));
                staticIPPanel.Location = new Point(staticIPPanel.Location.X, chkDynamicIP.Location.Y);
            }

            // When the OS reports version 5.1, the server entitlement option is unchecked as well
            // as hidden. CheckDownloadEntitlement then keeps the file inputs enabled, so an
            // entitlement upload always needs a local file or folder.
            if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1) // Skip WIN XP
            {
                chkDownloadEnt.Checked = false;
                chkDownloadEnt.Visible = false;
            }

            // Runs once with nothing selected, leaving every tab's action controls disabled until
            // a row is picked.
            handleListSelectionChanged();
        }

        private void InitializeDiscover()
        {
            discover = new BroadcastDiscovery();
            discover.DiscoverEvent += new EventHandler<BroadcastDiscovery.DeviceDiscoveredEventArgs>(DiscoverEventHandler);
            discover.DisappearEvent += new EventHandler<BroadcastDiscovery.DeviceDisappearedEventArgs>(DisappearEventHandler);
            discover.ExtendedInfoEvent += new EventHandler<BroadcastDiscovery.DeviceExtendedInfoEventArgs>(ExtendedInfoEventHandler);
            // The three handlers are attached before Start, so events raised right after starting
            // reach the form.
            discover.Start();
        }

        private void DiscoverEventHandler(object src, BroadcastDiscovery.DeviceDiscoveredEventArgs args)
        {
            // Discovery events can arrive on a thread other than the UI thread. InvokeRequired
            // detects that case, and the handler then runs itself again through Invoke on the UI
            // thread, where the ListView may be changed.
            if (listItems.InvokeRequired)
            {
                EventHandler<BroadcastDiscovery.DeviceDiscoveredEventArgs> d = DiscoverEventHandler;
                try
                {
                    // Any exception from Invoke, such as ObjectDisposedException once the form is
                    // gone, is discarded here and does not propagate back to the discovery caller.
                    this.Invoke(d, new object[] { src, args });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // The map is keyed by serial number and holds the address entries reported for
                // each unit; one broadcast may update several rows.
                Dictionary<string, List<BroadcastDiscovery.DeviceEntry>> theMap = args.EntryMap;

                // Verify data received
                if (theMap == null) return;

                // Update the list of units
                foreach (KeyValuePair<string, List<BroadcastDiscovery.DeviceEntry>> kvp in theMap)
                {
                    string serial = kvp.Key;
                    List<BroadcastDiscovery.DeviceEntry> entries = kvp.Value;

                    ListViewItem item = null;
                    BroadcastDiscovery.DeviceEntry chosenEntry = null;

                    // First check if there's a list item with the same serial number
                    foreach (ListViewItem lvItem in listItems.Items)
                    {
                        // Rows are matched by serial alone, and the first match is taken.
                        if (lvItem.SubItems[SERIAL_INDEX].Text == serial)
                        {
                            item = lvItem;
                            string selectedIPAddr = lvItem.SubItems[IP_INDEX].Text;

                            // Check if the IP addr of the selected item is in the list
                            if (entries != null)
                            {
                                foreach (BroadcastDiscovery.DeviceEntry entry in entries)
                                {
                                    // Keeping the row's current address while the unit still
                                    // reports it as a non-link-local entry stops the shown IP from
                                    // switching between a unit's addresses on each broadcast.
                                    if (!entry.isLinkLocalAddr && entry.addr.ToString().Equals(selectedIPAddr))
                                    {
                                        chosenEntry = entry;
                                        break;
                                    }
                                }
                            }
                            if (chosenEntry == null && entries != null)
                            {
                                // Otherwise the first entry that is not link-local is taken. If
                                // every entry is link-local, the loop runs to the end and the last
                                // entry is kept: [link-local A, B, C] gives B, and [link-local A,
                                // link-local D] gives D.
                                foreach (BroadcastDiscovery.DeviceEntry entry in entries)
                                {
                                    chosenEntry = entry;
                                    if (!entry.isLinkLocalAddr) break;
                                }
                            }
                            break;
                        }
                    }

                    // Check if there's a DHCP address - No entry founds matching selected unit
                    if (item == null && entries != null)
                    {
                        // Applies the same first-non-link-local rule to a serial that has no row
                        // yet.
                        foreach (BroadcastDiscovery.DeviceEntry entry in entries)
                        {
                            chosenEntry = entry;
                            if (!entry.isLinkLocalAddr) break;
                        }
                    }

                    // If an entry still isn't found, this is a new unit - add to list
                    if (item == null)
                    {
                        // Sized to NUM_VALUES so every index constant is valid on the new row.
                        item = new ListViewItem(new string[NUM_VALUES]);
                        listItems.Items.Add(item);
                    }

                    // Passing false writes only serial and address and sets the static flag to
                    // "false"; name, netmask, gateway and DHCP wait for the extended-info reply. A
                    // static row whose serial is discovered is therefore treated as a discovered
                    // row from here on.
                    updateListItem(item, chosenEntry, false);

                    // Ask for extended info for the unit
                    if (chosenEntry != null)
                    {
                        // The reply comes back through ExtendedInfoEventHandler, which matches on
                        // both this serial and this address.
                        discover.GetExtendedInfo(serial, chosenEntry.addr);
                    }
                }
            }
        }

        private void  DisappearEventHandler(object src, BroadcastDiscovery.DeviceDisappearedEventArgs args)
        {
            if (listItems.InvokeRequired)
            {
                EventHandler<BroadcastDiscovery.DeviceDisappearedEventArgs> d = DisappearEventHandler;
                this.Invoke(d, new object[] { src, args });
            }
            else
            {
                // Unit disappeared, remove it from the list
                string serial = args.Serial;

                foreach (ListViewItem lvItem in listItems.Items)
                {
                    // Only discovered rows are dropped, so static rows stay even when their unit
                    // goes silent. At most one row is removed per event.
                    if (lvItem.SubItems[SERIAL_INDEX].Text == serial && lvItem.SubItems[STATIC_ENTRY_INDEX].Text != "true")
                    {
                        // The break right after Remove stops the foreach from continuing over the
                        // collection it just changed.
                        listItems.Items.Remove(lvItem);
                        break; // Found in the list. No need to continue searching.
                    }
                }
            }
        }

        private void ExtendedInfoEventHandler(object src, BroadcastDiscovery.DeviceExtendedInfoEventArgs args)
        {
            if (listItems.InvokeRequired)
            {
                EventHandler<BroadcastDiscovery.DeviceExtendedInfoEventArgs> d = ExtendedInfoEventHandler;
                try
                {
                    this.Invoke(d, new object[] { src, args });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                BroadcastDiscovery.DeviceEntry entry = args.Entry;

                // Verify data received
                if (entry == null) return;

                string serial = entry.serial;
                string ipaddr = entry.addr.ToString();

                // Search for the list item corresponding to this serial number
                foreach (ListViewItem lvItem in listItems.Items)
                {
                    // Both serial and IP must match, so a reply for an address that the row no
                    // longer shows is ignored, for example after a later broadcast chose another
                    // entry.
                    if (lvItem.SubItems[SERIAL_INDEX].Text == serial && lvItem.SubItems[IP_INDEX].Text == ipaddr)
                    {
                        // With updateExtended set to true, the six extended fields are filled;
                        // serial and IP are rewritten with the same values, and the static flag is
                        // set to "false".
                        updateListItem(lvItem, entry, true);
                        break; // Found it. No need to continue searching.
                    }
                }
            }
        }

        private void updateListItem(ListViewItem item, BroadcastDiscovery.DeviceEntry entry, bool updateExtended)
        {
            // A null entry or null field becomes an empty string, so no sub-item text is set to
            // null here.
            string serial = (entry != null && entry.serial != null ? entry.serial : "");
            string address = (entry != null && entry.addr != null ? entry.addr.ToString() : "");
            // Always passes false for the static flag, so any row refreshed from discovery is
            // marked as discovered.
            updateListItem(item, serial, address, false);

            if (updateExtended)
            {
                string name = (entry != null && entry.name != null ? entry.name : "");
                string location = (entry != null && entry.loc != null ? entry.loc : "");
                string description = (entry != null && entry.desc != null ? entry.desc : "");
                string netmask = (entry != null && entry.netmask != null ? entry.netmask.ToString() : "");
                string gateway = (entry != null && entry.gateway != null ? entry.gateway.ToString() : "");
                // bool.ToString yields "True" or "False"; EnableIPTab and
                // EnableDisableSaveIpSettings compare against exactly these spellings.
                string dhcp = (entry != null ? entry.dhcp.ToString() : "");

                updateListItemExtendedInfo(item, name, location, description, netmask, gateway, dhcp);
            }
        }

        private void updateListItem(ListViewItem item, string serial, string address, bool staticEntry)
        {
            item.SubItems[SERIAL_INDEX].Text = serial;
            item.SubItems[IP_INDEX].Text = address;
            // The flag is stored as lower-case "true"/"false" text, unlike the DHCP field, and
            // every other check compares it as text.
            item.SubItems[STATIC_ENTRY_INDEX].Text = staticEntry ? "true" : "false";
        }

        /// <summary>
        /// Used both for discovery replies and for rows entered through the add dialog; it writes
        /// only the six extended fields and leaves serial, IP and the static flag unchanged.
        /// </summary>
        private void updateListItemExtendedInfo(ListViewItem item, string name, string location, string description,
            string netmask, string gateway, string dhcp)
        {
            item.SubItems[NAME_INDEX].Text = name;
            item.SubItems[LOCATION_INDEX].Text = location;
            item.SubItems[DESCR_INDEX].Text = description;
            item.SubItems[NETMASK_INDEX].Text = netmask;
            item.SubItems[GATEWAY_INDEX].Text = gateway;
            item.SubItems[DHCP_INDEX].Text = dhcp;
        }

        /// <summary>
        /// Runs at startup, on every selection change and after each action, recomputing all tab
        /// states from the current selection.
        /// </summary>
        private void handleListSelectionChanged()
        {
            // CheckSelectedIndex fills the IP fields from the selected row before
            // EnableDisableSaveIpSettings parses them, so the Save button reflects the newly shown
            // values.
            CheckSelectedIndex();
            EnableDisableSaveIpSettings();
            updateRemoveModuleButtons();
        }

        // Returns true if all selected items in the list view have unique IP addresses
        private bool uniqueIpAddresses()
        {
            // Check for multiple units with the same IP address
            foreach (ListViewItem selectedItem in listItems.SelectedItems)
            {
                // Each selected row is compared with every other row in the whole list, not only
                // with the selection, and empty IP texts also count as equal. For example, if
                // unselected row B shows the same address as row A, selecting only A already
                // returns false.
                string selectedAddress = selectedItem.SubItems[IP_INDEX].Text;

                foreach (ListViewItem item in listItems.Items)
                {
                    if (item == selectedItem) continue;

                    string address = item.SubItems[IP_INDEX].Text;

                    if (selectedAddress == address)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void listItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            handleListSelectionChanged();
        }

        private void listItems_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // A click on the column the sorter last used flips between ascending and descending,
            // while a click on another column points the sorter at it and starts ascending. For
            // example, Name then Name gives descending by name, and a following click on Serial
            // gives ascending by serial.
            if (sorter.LastSort == e.Column)
            {
                if (listItems.Sorting == SortOrder.Ascending)
                {
                    listItems.Sorting = SortOrder.Descending;
                }
                else
                {
                    listItems.Sorting = SortOrder.Ascending;
                }
            }
            else
            {
                sorter.ByColumn = e.Column;
                listItems.Sorting = SortOrder.Ascending;
            }

            listItems.Sort();
        }

        private void CheckSelectedIndex()
        {
            // With no selection, every tab is disabled. With exactly one row, the IP tab and the
            // copy items are enabled too. With several rows, only entitlement, upload and
            // maintenance are enabled, and the count is passed on so the entitlement tab switches
            // to folder mode.
            if (listItems.SelectedItems.Count < 1)
            {
                copySerialContextMenuItem.Visible = false;
                copyIpContextMenuItem.Visible = false;

                EnableIPTab(null, false);
                EnableEntitlementTab(false, 0);
                EnableUploadTab(false);
                EnableMaintenanceTab(false);
            }
            else if (listItems.SelectedItems.Count == 1)
            {
                ListViewItem row = listItems.SelectedItems[0];

                copySerialContextMenuItem.Visible = true;
                copyIpContextMenuItem.Visible = true;

                EnableIPTab(row, true);
                EnableEntitlementTab(true, 1);
                EnableUploadTab(true);
                EnableMaintenanceTab(true);
            }
            else
            {
                copySerialContextMenuItem.Visible = false;
                copyIpContextMenuItem.Visible = false;

                EnableIPTab(null, false);
                EnableEntitlementTab(true, listItems.SelectedItems.Count);
                EnableUploadTab(true);
                EnableMaintenanceTab(true);
            }
        }

        private void updateRemoveModuleButtons()
        {
            // Starts true only when something is selected, then turns false if any selected row is
            // not static. Selecting one imported row and one discovered row therefore blocks
            // removal; the context item is hidden and the menu bar item is disabled.
            bool enable = listItems.SelectedItems.Count > 0;

            foreach (ListViewItem item in listItems.SelectedItems)
            {
                if (item.SubItems[STATIC_ENTRY_INDEX].Text != "true")
                {
                    enable = false;
                    break;
                }
            }

            removeModuleContextMenuItem.Visible = enable;
            removeModuleMenuBarMenuItem.Enabled = enable;
        }

        /// <summary>
        /// Reads a ';'-separated text file in the layout written by showExportDialog and adds one
        /// static row per accepted line.
        /// </summary>
        private void showImportDialog()
        {
            if (importListDialog.ShowDialog() == DialogResult.OK)
            {
                StreamReader sr = null;
                try
                {
                    Stream importStream = importListDialog.OpenFile();
                    String line;

                    sr = new StreamReader(importStream);
                    while ((line = sr.ReadLine()) != null)
                    {
                        // serial; IP address; nname; location; desc
                        String[] str = line.Split(new char[] { ';' });

                        // A line needs at least serial and IP fields and a serial of exactly 16
                        // characters; any other line is skipped without a message.
                        if (str != null && str.Length >= (IP_INDEX + 1) && str[SERIAL_INDEX].Length == 16)
                        {
                            // Verify serialnumber is unique
                            bool found = false;
                            foreach (ListViewItem item in listItems.Items)
                            {
                                // Serials already in the list are skipped, so importing the same
                                // file twice adds nothing the second time.
                                if (item.SubItems[SERIAL_INDEX].Text == str[SERIAL_INDEX])
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                string[] sub = new string[NUM_VALUES];
                                // Fields beyond NUM_VALUES are ignored and missing ones stay null
                                // in the nine-slot array; for example, "serial;ip;name" fills
                                // three slots.
                                int len = Math.Min(NUM_VALUES, str.Length);

                                for (int l = 0; l < len; ++l)
                                {
                                    sub[l] = str[l];
                                }

                                // Force entry as static
                                if (STATIC_ENTRY_INDEX < NUM_VALUES)
                                {
                                    // Overwrites any static flag read from the file, so a row
                                    // exported as discovered comes back as static. The surrounding
                                    // check always holds with the current constants (8 < 9) and
                                    // only matters if they change.
                                    sub[STATIC_ENTRY_INDEX] = "true";
                                }

                                listItems.Items.Add(new ListViewItem(sub));
                            }
                        }
                    }

                    sr.Close();
                    importStream.Close();
                }
                catch (Exception)
                {
                    // An open or read error ends the import, but rows added before the failing
                    // line stay in the list; the finally block closes the reader in both cases.
                    MessageBox.Show("Failed to import the list", "Import failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }
            }
        }

        /// <summary>
        /// Writes every row as one UTF-8 line; GetBytes on each line adds no byte-order mark, so
        /// the file starts with the first serial.
        /// </summary>
        private void showExportDialog()
        {
            Stream exportStream;
            UTF8Encoding encoding = new UTF8Encoding();

            if (exportListDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (exportStream = exportListDialog.OpenFile())
                    {
                        foreach (ListViewItem item in listItems.Items)
                        {
                            bool firstItem = true;
                            String line = "";
                            // Every sub-item is written, hidden ones included, so each line holds
                            // all nine fields in index order, for example
                            // serial;ip;name;loc;desc;netmask;gateway;True;false followed by CRLF.
                            foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                            {
                                if (firstItem)
                                {
                                    line += subItem.Text;
                                    firstItem = false;
                                }
                                else
                                {
                                    line += ";" + subItem.Text;
                                }
                            }
                            line += "\r\n";
                            byte[] wrBuf = encoding.GetBytes(line);
                            exportStream.Write(wrBuf, 0, wrBuf.Length);
                        }

                        exportStream.Flush();
                        exportStream.Close();
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Failed to export the list", "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void showAddModuleDialog()
        {
            AddItemForm addForm = new AddItemForm();

            if (addForm.ShowDialog() == DialogResult.OK)
            {
                // Only a 16-character serial is accepted; any other serial closes the dialog with
                // no row added and no message.
                if (addForm.Serial.Length == 16)
                {
                    // Verify serialnumber is unique
                    bool found = false;
                    foreach (ListViewItem item in listItems.Items)
                    {
                        if (item.SubItems[SERIAL_INDEX].Text == addForm.Serial)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        string serial = addForm.Serial;
                        string ip = addForm.IP;
                        string name = addForm.ModuleName;
                        string loc = addForm.Loc;
                        string desc = addForm.Descr;

                        ListViewItem item = new ListViewItem(new string[NUM_VALUES]);
                        listItems.Items.Add(item);
                        // Marked static, so disappear events leave the row in place and Remove
                        // module(s) applies to it.
                        updateListItem(item, serial, ip, true);
                        // Netmask and gateway start empty, and DHCP is "False", the value
                        // EnableDisableSaveIpSettings requires before it enables Save.
                        updateListItemExtendedInfo(item, name, loc, desc, "", "", "False");
                    }
                }
            }
        }

        private void removeSelectedModules()
        {
            // Rows are first collected into a separate list, because removing them while
            // enumerating SelectedItems would alter the collection being enumerated.
            List<ListViewItem> removeList = new List<ListViewItem>();
            foreach (ListViewItem item in listItems.SelectedItems)
            {
                if (item.SubItems[STATIC_ENTRY_INDEX].Text == "true")
                {
                    removeList.Add(item);
                }
            }

            foreach (ListViewItem item in removeList)
            {
                // Only static rows are removed; any discovered rows in the selection stay,
                // although updateRemoveModuleButtons normally blocks a mixed selection.
                listItems.Items.Remove(item);
            }
        }

        private void exportContextMenuItem_Click(object sender, EventArgs e)
        {
            showExportDialog();
        }

        private void importContextMenuItem_Click(object sender, EventArgs e)
        {
            showImportDialog();
        }

        private void addModuleContextMenuItem_Click(object sender, EventArgs e)
        {
            showAddModuleDialog();
        }

        private void removeModuleContextMenuItem_Click(object sender, EventArgs e)
        {
            removeSelectedModules();

        }

        private void copySerialContextMenuItem_Click(object sender, EventArgs e)
        {
            if (listItems.SelectedItems.Count > 0)
            {
                // The copy items are hidden unless exactly one row is selected; when invoked, the
                // first selected row is used.
                Clipboard.SetText(listItems.SelectedItems[0].SubItems[SERIAL_INDEX].Text);
            }
        }

        private void copyIpContextMenuItem_Click(object sender, EventArgs e)
        {
            if (listItems.SelectedItems.Count > 0)
            {
                Clipboard.SetText(listItems.SelectedItems[0].SubItems[IP_INDEX].Text);
            }
        }

        private void helpContentsMenuBarMenuItem_Click(object sender, EventArgs e)
        {
            String helpFile = Path.Combine(Directory.GetCurrentDirectory(), HELP_FILE_NAME);
            try
            {
                // A missing file only produces a warning; ShowHelp below is still attempted, and
                // its exceptions are discarded.
                if (!File.Exists(helpFile))
                {
                    MessageBox.Show("Unable to display help file. File is missing.", "Unable to display help!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch //no file or destination was found
            {
                MessageBox.Show("Unable to display help file. File is missing.", "Unable to display help!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            try
            {
                Help.ShowHelp(this, helpFile);
            }
            catch (Exception)
            {
            }
        }

        private void aboutMenuBarMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox about = new AboutBox();
            // Shown modelessly with Show, so the main window stays usable while the box is open.
            about.Show();
        }

        private void exportMenuBarMenuItem_Click(object sender, EventArgs e)
        {
            showExportDialog();
        }

        private void importMenuBarMenuItem_Click(object sender, EventArgs e)
        {
            showImportDialog();
        }

        private void addModuleMenuBarMenuItem_Click(object sender, EventArgs e)
        {
            showAddModuleDialog();
        }

        private void removeModuleMenuBarMenuItem_Click(object sender, EventArgs e)
        {
            removeSelectedModules();

        }

        private void EnableUploadTab(bool enable)
        {
            if (enable)
            {
                txtSoftwareFiles.Enabled = true;
                btnSoftwareFiles.Enabled = true;
                chkUploadReboot.Enabled = true;
                // Enabling the inputs does not enable Upload on its own;
                // updateUploadSoftwareButton decides that from the selection and the file checks.
                updateUploadSoftwareButton();
            }
            else
            {
                txtSoftwareFiles.Enabled = false;
                btnSoftwareFiles.Enabled = false;
                chkUploadReboot.Enabled = false;
                btnUploadSoftware.Enabled = false;
            }
        }

        private void btnSoftwareFiles_Click(object sender, EventArgs e)
        {
            if (softwareFileDialog.ShowDialog() == DialogResult.OK)
            {
                string tmp = "";
                // A single file is kept as is. Several names are joined with ';' and the trailing
                // separator is trimmed, so a.bin and b.bin give "a.bin;b.bin;" and then
                // "a.bin;b.bin".
                if (softwareFileDialog.FileNames.Length == 1)
                {
                    tmp = softwareFileDialog.FileNames[0];
                }
                else
                {
                    foreach (string fn in softwareFileDialog.FileNames)
                    {
                        tmp += fn + ";";
                    }

                    tmp = tmp.Substring(0, tmp.Length - 1);
                }
                txtSoftwareFiles.Text = tmp;
                updateUploadSoftwareButton();
            }
        }

        private void btnUploadSoftware_Click(object sender, EventArgs e)
        {
            // These controls are disabled before the modal log opens, so the selection and options
            // cannot change while units are collected and the upload runs.
            this.btnUploadSoftware.Enabled = false;
            this.chkUploadReboot.Enabled = false;
            this.listItems.Enabled = false;

            if (listItems.SelectedItems.Count > 0)
            {
                List<SoftwareUpload.Unit> unitList = new List<SoftwareUpload.Unit>();
                UploadLog log = new UploadLog();
                List<string> fileList = new List<string>();
                // Empty pieces from leading, trailing or doubled ';' are dropped, so
                // "a.bin;;b.bin" yields two files.
                string[] fileNames = txtSoftwareFiles.Text.Split(';');
                foreach (string fileName in fileNames)
                {
                    if (fileName != null && fileName.Equals("") == false)
                    {
                        fileList.Add(fileName);
                    }
                }

                foreach (ListViewItem item in listItems.SelectedItems)
                {
                    // Every unit gets the same fileList instance and the state of the reboot
                    // checkbox at the moment of the click.
                    SoftwareUpload.Unit unit = new SoftwareUpload.Unit(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text, chkUploadReboot.Checked, fileList);
                    unitList.Add(unit);
                    log.AddItem(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text);
                }


                SoftwareUpload upload = new SoftwareUpload(unitList);
                // Abort requests from the log go to the upload, and RunEnded and StateUpdated go
                // to the log; all three are wired before StartUpload, so early state changes reach
                // the log.
                log.AbortRequested += new UploadLog.abortDelegate(upload.Abort);
                upload.RunEnded += new SoftwareUpload.RunEndedEventHandler(log.ProgressDone);
                upload.StateUpdated += new SoftwareUpload.StateUpdatedEventHandler(log.UpdateState);
                upload.StartUpload();
                log.SetCancelVisible(false);
                // ShowDialog blocks this handler until the user closes the log; only then are the
                // selection and tabs reset.
                log.ShowDialog();
            }
            // Clearing raises SelectedIndexChanged, and the explicit call then refreshes the tabs
            // again for the empty selection, which leaves every action disabled.
            listItems.SelectedItems.Clear();
            handleListSelectionChanged();
            this.listItems.Enabled = true;
        }

        /// <summary>
        /// Upload is enabled only when at least one row is selected, no IP address is shared with
        /// another row, the text is non-empty and every named path is an existing non-directory.
        /// </summary>
        private void updateUploadSoftwareButton()
        {
            bool buttonState = false;

            if (listItems.SelectedItems.Count >= 1 && uniqueIpAddresses())
            {
                buttonState = true;
                string[] fileNames = txtSoftwareFiles.Text.Split(';');

                buttonState &= (txtSoftwareFiles.Text != "" && (fileNames.Length > 0));

                // Verify file exists and isn't a directory
                foreach (string fileName in fileNames)
                {
                    if (fileName != null && fileName.Equals("") == false)
                    {
                        try
                        {
                            // GetAttributes throws for a missing path, and the catch turns that
                            // into a disabled button; a directory disables it too. For example,
                            // "a.bin;missing.bin" keeps Upload disabled even when a.bin exists.
                            FileAttributes attr = File.GetAttributes(fileName);

                            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                            {
                                buttonState = false;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            buttonState = false;
                            break;
                        }
                    }
                }
            }

            btnUploadSoftware.Enabled = buttonState;
        }

        private void txtSoftwareFiles_TextChanged(object sender, EventArgs e)
        {
            updateUploadSoftwareButton();
        }

        /// <summary>
        /// Loads the row's IP, netmask, gateway and DHCP values into the IP tab, or clears and
        /// disables it when no single row is given.
        /// </summary>
        private void EnableIPTab(ListViewItem item, bool enable)
        {
            if (enable && item != null)
            {
                chkDynamicIP.Enabled = true;
                txtIPAddress.Text = item.SubItems[IP_INDEX].Text;
                txtNetmask.Text = item.SubItems[NETMASK_INDEX].Text;
                txtGateway.Text = item.SubItems[GATEWAY_INDEX].Text;
                // Compares with "True", the bool.ToString spelling written by discovery; any other
                // text, including an empty field, leaves the box unticked.
                if (item.SubItems[DHCP_INDEX].Text == "True") chkDynamicIP.Checked = true;
                else chkDynamicIP.Checked = false;

                // Setting Checked raises CheckedChanged only when the value actually changes, so
                // this explicit call applies the field states when the value stays the same.
                CheckDynamicIP();
            }
            else
            {
                chkDynamicIP.Enabled = false;
                txtIPAddress.Enabled = false;
                txtNetmask.Enabled = false;
                txtGateway.Enabled = false;
                // Clearing the fields when zero or several rows are selected prevents the previous
                // row's address from lingering.
                txtIPAddress.Text = "";
                txtNetmask.Text = "";
                txtGateway.Text = "";
            }
        }

        /// <summary>
        /// A ticked box disables all three address fields, and an unticked box enables them.
        /// </summary>
        private void CheckDynamicIP()
        {
            if (chkDynamicIP.Checked)
            {
                txtIPAddress.Enabled = false;
                txtNetmask.Enabled = false;
                txtGateway.Enabled = false;
            }
            else
            {
                txtIPAddress.Enabled = true;
                txtNetmask.Enabled = true;
                txtGateway.Enabled = true;
            }
        }

        private void EnableDisableSaveIpSettings()
        {
            System.Net.IPAddress addr = null;
            // addr is reused for all three parses because only their success matters. Save needs
            // exactly one row, three parseable fields and DHCP text "False"; a newly discovered
            // row lacks that text until its extended-info reply arrives, so Save stays disabled
            // until then.
            if (listItems.SelectedItems.Count == 1 && System.Net.IPAddress.TryParse(txtIPAddress.IP, out addr) && System.Net.IPAddress.TryParse(txtNetmask.IP, out addr) && System.Net.IPAddress.TryParse(txtGateway.IP, out addr) && listItems.SelectedItems[0].SubItems[DHCP_INDEX].Text == "False")
            {
                btnSetIP.Enabled = true;
            }
            else
            {
                btnSetIP.Enabled = false;
            }
        }

        private void txtIPAddress_IPAddressChanged(object sender, EventArgs e)
        {
            EnableDisableSaveIpSettings();
        }

        private void txtNetmask_IPAddressChanged(object sender, EventArgs e)
        {
            EnableDisableSaveIpSettings();
        }

        private void txtGateway_IPAddressChanged(object sender, EventArgs e)
        {
            EnableDisableSaveIpSettings();
        }

        private void btnSetIP_Click(object sender, EventArgs e)
        {
            // The checkbox picks the branch. When it is ticked, only the serial is sent to
            // SetDynamicIP; when it is unticked, all three fields must parse before SetStaticIP is
            // called.
            if (listItems.SelectedItems.Count == 1 && chkDynamicIP.Checked)
            {
                // Set DHCP
                try
                {
                    UnitConfig.SetDynamicIP(listItems.SelectedItems[0].SubItems[SERIAL_INDEX].Text);
                    // On success, the selection is cleared, which raises SelectedIndexChanged, and
                    // the fields are reset; this handler does not change the row's sub-items.
                    listItems.SelectedItems.Clear();
                    chkDynamicIP.Checked = false;
                    txtIPAddress.IP = "";
                    txtNetmask.IP = "";
                    txtGateway.IP = "";
                }
                catch (Exception)
                {
                    // On failure, the selection stays in place, so the user can correct the values
                    // and try again.
                    MessageBox.Show("Failed to set new IP configuration", "IP configuration failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // Set IP
                System.Net.IPAddress ipAddr = null;
                System.Net.IPAddress nmAddr = null;
                System.Net.IPAddress gwAddr = null;
                if (listItems.SelectedItems.Count == 1 && System.Net.IPAddress.TryParse(txtIPAddress.IP, out ipAddr) && System.Net.IPAddress.TryParse(txtNetmask.IP, out nmAddr) && System.Net.IPAddress.TryParse(txtGateway.IP, out gwAddr))
                {
                    try
                    {
                        UnitConfig.SetStaticIP(listItems.SelectedItems[0].SubItems[SERIAL_INDEX].Text, ipAddr, nmAddr, gwAddr);
                        listItems.SelectedItems.Clear();
                        chkDynamicIP.Checked = false;
                        txtIPAddress.IP = "";
                        txtNetmask.IP = "";
                        txtGateway.IP = "";
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Failed to set new IP configuration", "IP configuration failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            // Runs after both branches, whether they succeed or fail, and recomputes tab and
            // button states for whatever is now selected.
            handleListSelectionChanged();
        }

        private void chkDynamicIP_CheckedChanged(object sender, EventArgs e)
        {
            CheckDynamicIP();
        }

        /// <summary>
        /// Sets the file label from the selection count, then leaves the input and Upload states to
        /// CheckDownloadEntitlement and updateUploadEntitlementButton.
        /// </summary>
        private void EnableEntitlementTab(bool enable, int count)
        {
            if (enable)
            {
                chkDownloadEnt.Enabled = true;
                if (count > 1)
                {
                    lblEntitlementFile.Text = ENTITLEMENTS_FOLDER_LABEL;
                }
                else
                {
                    lblEntitlementFile.Text = ENTITLEMENT_FILE_LABEL;
                }
                CheckDownloadEntitlement();
                updateUploadEntitlementButton();
            }
            else
            {
                chkDownloadEnt.Enabled = false;
                txtEntitlementFile.Enabled = false;
                btnEntitlementFile.Enabled = false;
                btnUploadEntitlement.Enabled = false;
            }
        }

        private void CheckDownloadEntitlement()
        {
            // A server download needs no local file, so the path box and browse button are
            // disabled while the box is ticked; the typed path is kept for when it is unticked.
            if (chkDownloadEnt.Checked)
            {
                txtEntitlementFile.Enabled = false;
                btnEntitlementFile.Enabled = false;
            }
            else
            {
                txtEntitlementFile.Enabled = true;
                btnEntitlementFile.Enabled = true;
            }
        }

        private void btnEntitlementFile_Click(object sender, EventArgs e)
        {
            // The selection size decides between a file dialog and a folder dialog. The chosen
            // path lands in the text box, whose TextChanged event also reruns the Upload check.
            if (listItems.SelectedItems.Count == 1)
            {
                if (entitlementFileDialog.ShowDialog() == DialogResult.OK)
                {
                    txtEntitlementFile.Text = entitlementFileDialog.FileName;
                }
            }
            else if (listItems.SelectedItems.Count > 1)
            {
                if (entitlementFolderDialog.ShowDialog() == DialogResult.OK)
                {
                    txtEntitlementFile.Text = entitlementFolderDialog.SelectedPath;
                }
            }

            CheckDownloadEntitlement();
            updateUploadEntitlementButton();
        }

        private void chkDownloadEnt_CheckedChanged(object sender, EventArgs e)
        {
            CheckDownloadEntitlement();
            updateUploadEntitlementButton();
        }

        private void btnUploadEntitlement_Click(object sender, EventArgs e)
        {
            this.btnUploadEntitlement.Enabled = false;
            this.chkDownloadEnt.Enabled = false;
            this.listItems.Enabled = false;

            if (listItems.SelectedItems.Count > 0)
            {
                List<EntitlementUpload.Unit> unitList = new List<EntitlementUpload.Unit>();
                UploadLog log = new UploadLog();

                if (listItems.SelectedItems.Count == 1)
                {
                    List<string> fileList = new List<string>();
                    // With server download ticked, the list stays empty and the unit carries the
                    // download flag instead.
                    if (!chkDownloadEnt.Checked)
                    {
                        fileList.Add(txtEntitlementFile.Text);
                    }

                    ListViewItem item = listItems.SelectedItems[0];
                    EntitlementUpload.Unit unit = new EntitlementUpload.Unit(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text, chkDownloadEnt.Checked, fileList);
                    unitList.Add(unit);
                    log.AddItem(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text);
                }
                else if (listItems.SelectedItems.Count > 1)
                { // Multuple items selected. Download for specific serials in selected folder.
                    foreach (ListViewItem item in listItems.SelectedItems)
                    {
                        List<string> fileList = new List<string>();
                        if (!chkDownloadEnt.Checked)
                        {
                            // For folder F and serial S, the list first gets F\S.ent, added
                            // whether or not that file exists, and then any files in F matching
                            // S_*.ent. For example, F with S.ent and S_2.ent gives both.
                            fileList.Add(Path.Combine(txtEntitlementFile.Text, item.SubItems[SERIAL_INDEX].Text + ".ent"));

                            FileAttributes attr = File.GetAttributes(txtEntitlementFile.Text);

                            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                            {
                                string[] wildcardEntFiles = Directory.GetFiles(txtEntitlementFile.Text, item.SubItems[SERIAL_INDEX].Text + "_*.ent");
                                foreach (string file in wildcardEntFiles)
                                {
                                    fileList.Add(file);
                                }
                            }
                        }

                        EntitlementUpload.Unit unit = new EntitlementUpload.Unit(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text, chkDownloadEnt.Checked, fileList);
                        unitList.Add(unit);
                        log.AddItem(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text);
                    }
                }


                // The events are wired before StartUpload, as in the software upload, so the log
                // receives every state change and the end of the run.
                EntitlementUpload upload = new EntitlementUpload(unitList);
                log.AbortRequested += new UploadLog.abortDelegate(upload.Abort);
                upload.RunEnded += new EntitlementUpload.RunEndedEventHandler(log.ProgressDone);
                upload.StateUpdated += new EntitlementUpload.StateUpdatedEventHandler(log.UpdateState);
                upload.StartUpload();
                log.SetCancelVisible(false);
                log.ShowDialog();
            }
            listItems.SelectedItems.Clear();
            handleListSelectionChanged();
            this.listItems.Enabled = true;
        }

        private void updateUploadEntitlementButton()
        {
            // Server download needs only a selection and no IP address shared with another row.
            // Without it, the path must exist: a single row needs a file, and several rows need a
            // directory and no shared IP address. A ticked box with no selection or with a shared
            // address falls through to the final else branch.
            if (chkDownloadEnt.Checked && listItems.SelectedItems.Count >= 1 && uniqueIpAddresses())
            {
                btnUploadEntitlement.Enabled = true;
            }
            else if (!chkDownloadEnt.Checked)
            {
                FileAttributes attributes;
                try
                {
                    // GetAttributes throws for an empty or missing path, which disables Upload
                    // before the selection is considered.
                    attributes = File.GetAttributes(txtEntitlementFile.Text);
                }
                catch (Exception)
                {
                    btnUploadEntitlement.Enabled = false;
                    return;
                }

                if (listItems.SelectedItems.Count == 1)
                {
                    if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        btnUploadEntitlement.Enabled = false;
                    }
                    else
                    {
                        btnUploadEntitlement.Enabled = true;
                    }
                }
                else if (listItems.SelectedItems.Count > 1 && uniqueIpAddresses())
                {
                    if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        btnUploadEntitlement.Enabled = true;
                    }
                    else
                    {
                        btnUploadEntitlement.Enabled = false;
                    }
                }
                else
                {
                    btnUploadEntitlement.Enabled = false;
                }
            }
            else
            {
                btnUploadEntitlement.Enabled = false;
            }
        }

        private void txtEntitlementFile_TextChanged(object sender, EventArgs e)
        {
            updateUploadEntitlementButton();
        }

        private void EnableMaintenanceTab(bool enable)
        {
            // Reboot availability depends only on the current selection, so it is recomputed here.
            updateRebootButton();
        }

        private void rebootBtn_Click(object sender, EventArgs e)
        {
            if (listItems.SelectedItems.Count > 0)
            {
                List<Maintenance.Unit> unitList = new List<Maintenance.Unit>();
                UploadLog log = new UploadLog();

                foreach (ListViewItem item in listItems.SelectedItems)
                {
                    Maintenance.Unit unit = new Maintenance.Unit(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text);
                    unitList.Add(unit);
                    log.AddItem(item.SubItems[SERIAL_INDEX].Text, item.SubItems[IP_INDEX].Text);
                }


                // No abort handler is attached here, unlike the two upload actions; the state and
                // end events are wired before StartReboot so the log sees the whole run.
                Maintenance maintenance = new Maintenance(unitList);
                maintenance.RunEnded += new Maintenance.RunEndedEventHandler(log.ProgressDone);
                maintenance.StateUpdated += new Maintenance.StateUpdatedEventHandler(log.UpdateState);
                maintenance.StartReboot();
                log.SetCancelVisible(false);
                log.ShowDialog();
            }
            // The selection reset and tab refresh run whether or not a reboot was started.
            listItems.SelectedItems.Clear();
            handleListSelectionChanged();
            this.listItems.Enabled = true;
        }

        private void updateRebootButton()
        {
            // Needs at least one selected row and no selected address shared with any other row in
            // the list.
            rebootBtn.Enabled = listItems.SelectedItems.Count > 0 && uniqueIpAddresses();
        }

        /// <summary>
        /// Assigned to listItems.ListViewItemSorter in InitializeUI and adjusted on each column
        /// click.
        /// </summary>
        private DeviceListSorter sorter = new DeviceListSorter();
    }
}
