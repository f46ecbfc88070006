using System;
using System.Collections.Generic;

namespace OBLARIA.MellaLix
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.listItems = new System.Windows.Forms.ListView();
            this.columnHeaderSerial = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderIP = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLocation = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
            this.listViewContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addModuleContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeModuleContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.importContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.copySerialContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyIpContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chkDynamicIP = new System.Windows.Forms.CheckBox();
            this.staticIPPanel = new System.Windows.Forms.Panel();
            this.btnSetIP = new System.Windows.Forms.Button();
            this.lblDefaultGW = new System.Windows.Forms.Label();
            this.lblNetmask = new System.Windows.Forms.Label();
            this.lblIPaddress = new System.Windows.Forms.Label();
            this.txtGateway = new OBLARIA.MellaLix.IPAddressControl();
            this.txtNetmask = new OBLARIA.MellaLix.IPAddressControl();
            this.txtIPAddress = new OBLARIA.MellaLix.IPAddressControl();
            this.settingsTabControl = new System.Windows.Forms.TabControl();
            this.ipSettingsTab = new System.Windows.Forms.TabPage();
            this.lblIpSettingsDescr = new System.Windows.Forms.Label();
            this.entitlementTab = new System.Windows.Forms.TabPage();
            this.lblEntitlementDescr = new System.Windows.Forms.Label();
            this.lblEntitlementLog = new System.Windows.Forms.Label();
            this.btnUploadEntitlement = new System.Windows.Forms.Button();
            this.btnEntitlementFile = new System.Windows.Forms.Button();
            this.txtEntitlementFile = new System.Windows.Forms.TextBox();
            this.lblEntitlementFile = new System.Windows.Forms.Label();
            this.chkDownloadEnt = new System.Windows.Forms.CheckBox();
            this.softwareUploadTab = new System.Windows.Forms.TabPage();
            this.lblSoftwareDescr = new System.Windows.Forms.Label();
            this.chkUploadReboot = new System.Windows.Forms.CheckBox();
            this.lblUploadNote = new System.Windows.Forms.Label();
            this.lblSoftwareFiles = new System.Windows.Forms.Label();
            this.btnUploadSoftware = new System.Windows.Forms.Button();
            this.btnSoftwareFiles = new System.Windows.Forms.Button();
            this.txtSoftwareFiles = new System.Windows.Forms.TextBox();
            this.maintenanceTab = new System.Windows.Forms.TabPage();
            this.lblMaintenanceDescr = new System.Windows.Forms.Label();
            this.rebootBtn = new System.Windows.Forms.Button();
            this.entitlementFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.exportListDialog = new System.Windows.Forms.SaveFileDialog();
            this.entitlementFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.importListDialog = new System.Windows.Forms.OpenFileDialog();
            this.softwareFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.unitListMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addModuleMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeModuleMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpContentsMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutMenuBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.listViewContextMenu.SuspendLayout();
            this.staticIPPanel.SuspendLayout();
            this.settingsTabControl.SuspendLayout();
            this.ipSettingsTab.SuspendLayout();
            this.entitlementTab.SuspendLayout();
            this.softwareUploadTab.SuspendLayout();
            this.maintenanceTab.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // listItems
            // 
            this.listItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSerial,
            this.columnHeaderIP,
            this.columnHeaderName,
            this.columnHeaderLocation,
            this.columnHeaderDescription});
            this.listItems.ContextMenuStrip = this.listViewContextMenu;
            this.listItems.FullRowSelect = true;
            this.listItems.HideSelection = false;
            this.listItems.Location = new System.Drawing.Point(12, 27);
            this.listItems.Name = "listItems";
            this.listItems.ShowGroups = false;
            this.listItems.Size = new System.Drawing.Size(752, 401);
            this.listItems.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listItems.TabIndex = 0;
            this.listItems.UseCompatibleStateImageBehavior = false;
            this.listItems.View = System.Windows.Forms.View.Details;
            this.listItems.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listItems_ColumnClick);
            this.listItems.SelectedIndexChanged += new System.EventHandler(this.listItems_SelectedIndexChanged);
            // 
            // columnHeaderSerial
            // 
            this.columnHeaderSerial.Text = "Serial";
            this.columnHeaderSerial.Width = 148;
            // 
            // columnHeaderIP
            // 
            this.columnHeaderIP.Text = "IP address";
            this.columnHeaderIP.Width = 106;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 116;
            // 
            // columnHeaderLocation
            // 
            this.columnHeaderLocation.Text = "Location";
            this.columnHeaderLocation.Width = 116;
            // 
            // columnHeaderDescription
            // 
            this.columnHeaderDescription.Text = "Description";
            this.columnHeaderDescription.Width = 161;
            // 
            // listViewContextMenu
            // 
            this.listViewContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addModuleContextMenuItem,
            this.removeModuleContextMenuItem,
            this.contextMenuSeparator1,
            this.importContextMenuItem,
            this.exportContextMenuItem,
            this.contextMenuSeparator2,
            this.copySerialContextMenuItem,
            this.copyIpContextMenuItem});
            this.listViewContextMenu.Name = "contextMenuStrip1";
            this.listViewContextMenu.Size = new System.Drawing.Size(175, 148);
            // 
            // addModuleContextMenuItem
            // 
            this.addModuleContextMenuItem.Name = "addModuleContextMenuItem";
            this.addModuleContextMenuItem.Size = new System.Drawing.Size(174, 22);
            this.addModuleContextMenuItem.Text = "Add module";
            this.addModuleContextMenuItem.Click += new System.EventHandler(this.addModuleContextMenuItem_Click);
            // 
            // removeModuleContextMenuItem
            // 
            this.removeModuleContextMenuItem.Name = "removeModuleContextMenuItem";
            this.removeModuleContextMenuItem.Size = new System.Drawing.Size(174, 22);
            this.removeModuleContextMenuItem.Text = "Remove module(s)";
            this.removeModuleContextMenuItem.Click += new System.EventHandler(this.removeModuleContextMenuItem_Click);
            // 
            // contextMenuSeparator1
            // 
            this.contextMenuSeparator1.Name = "contextMenuSeparator1";
            this.contextMenuSeparator1.Size = new System.Drawing.Size(171, 6);
            // 
            // importContextMenuItem
            // 
            this.importContextMenuItem.Name = "importContextMenuItem";
            this.importContextMenuItem.Size = new System.Drawing.Size(174, 22);
            this.importContextMenuItem.Text = "Import";
            this.importContextMenuItem.Click += new System.EventHandler(this.importContextMenuItem_Click);
            // 
            // exportContextMenuItem
            // 
            this.exportContextMenuItem.Name = "exportContextMenuItem";
            this.exportContextMenuItem.Size = new System.Drawing.Size(174, 22);
            this.exportContextMenuItem.Text = "Export";
            this.exportContextMenuItem.Click += new System.EventHandler(this.exportContextMenuItem_Click);
            // 
            // contextMenuSeparator2
            // 
            this.contextMenuSeparator2.Name = "contextMenuSeparator2";
            this.contextMenuSeparator2.Size = new System.Drawing.Size(171, 6);
            // 
            // copySerialContextMenuItem
            // 
            this.copySerialContextMenuItem.Name = "copySerialContextMenuItem";
            this.copySerialContextMenuItem.Size = new System.Drawing.Size(174, 22);
            this.copySerialContextMenuItem.Text = "Copy serial";
            this.copySerialContextMenuItem.Click += new System.EventHandler(this.copySerialContextMenuItem_Click);
            // 
            // copyIpContextMenuItem
            // 
            this.copyIpContextMenuItem.Name = "copyIpContextMenuItem";
            this.copyIpContextMenuItem.Size = new System.Drawing.Size(174, 22);
            this.copyIpContextMenuItem.Text = "Copy IP address";
            this.copyIpContextMenuItem.Click += new System.EventHandler(this.copyIpContextMenuItem_Click);
            // 
            // chkDynamicIP
            // 
            this.chkDynamicIP.AutoSize = true;
            this.chkDynamicIP.Location = new System.Drawing.Point(10, 54);
            this.chkDynamicIP.Name = "chkDynamicIP";
            this.chkDynamicIP.Size = new System.Drawing.Size(80, 17);
            this.chkDynamicIP.TabIndex = 7;
            this.chkDynamicIP.Text = "Dynamic IP";
            this.chkDynamicIP.UseVisualStyleBackColor = true;
            this.chkDynamicIP.CheckedChanged += new System.EventHandler(this.chkDynamicIP_CheckedChanged);
            // 
            // staticIPPanel
            // 
            this.staticIPPanel.Controls.Add(this.btnSetIP);
            this.staticIPPanel.Controls.Add(this.lblDefaultGW);
            this.staticIPPanel.Controls.Add(this.lblNetmask);
            this.staticIPPanel.Controls.Add(this.lblIPaddress);
            this.staticIPPanel.Controls.Add(this.txtGateway);
            this.staticIPPanel.Controls.Add(this.txtNetmask);
            this.staticIPPanel.Controls.Add(this.txtIPAddress);
            this.staticIPPanel.Location = new System.Drawing.Point(5, 77);
            this.staticIPPanel.Name = "staticIPPanel";
            this.staticIPPanel.Size = new System.Drawing.Size(128, 142);
            this.staticIPPanel.TabIndex = 8;
            // 
            // btnSetIP
            // 
            this.btnSetIP.Location = new System.Drawing.Point(50, 114);
            this.btnSetIP.Name = "btnSetIP";
            this.btnSetIP.Size = new System.Drawing.Size(75, 23);
            this.btnSetIP.TabIndex = 6;
            this.btnSetIP.Text = "Save";
            this.btnSetIP.UseVisualStyleBackColor = true;
            this.btnSetIP.Click += new System.EventHandler(this.btnSetIP_Click);
            // 
            // lblDefaultGW
            // 
            this.lblDefaultGW.AutoSize = true;
            this.lblDefaultGW.Location = new System.Drawing.Point(4, 74);
            this.lblDefaultGW.Name = "lblDefaultGW";
            this.lblDefaultGW.Size = new System.Drawing.Size(84, 13);
            this.lblDefaultGW.TabIndex = 5;
            this.lblDefaultGW.Text = "Default gateway";
            // 
            // lblNetmask
            // 
            this.lblNetmask.AutoSize = true;
            this.lblNetmask.Location = new System.Drawing.Point(4, 37);
            this.lblNetmask.Name = "lblNetmask";
            this.lblNetmask.Size = new System.Drawing.Size(49, 13);
            this.lblNetmask.TabIndex = 4;
            this.lblNetmask.Text = "Netmask";
            // 
            // lblIPaddress
            // 
            this.lblIPaddress.AutoSize = true;
            this.lblIPaddress.Location = new System.Drawing.Point(4, 0);
            this.lblIPaddress.Name = "lblIPaddress";
            this.lblIPaddress.Size = new System.Drawing.Size(57, 13);
            this.lblIPaddress.TabIndex = 3;
            this.lblIPaddress.Text = "IP address";
            // 
            // txtGateway
            // 
            this.txtGateway.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.txtGateway.BackColor = System.Drawing.Color.White;
            this.txtGateway.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtGateway.ForeColor = System.Drawing.Color.Black;
            this.txtGateway.IP = "   .   .   .   ";
            this.txtGateway.Location = new System.Drawing.Point(5, 89);
            this.txtGateway.Margin = new System.Windows.Forms.Padding(2);
            this.txtGateway.Name = "txtGateway";
            this.txtGateway.OctetValueMAX = ((short)(254));
            this.txtGateway.Size = new System.Drawing.Size(120, 20);
            this.txtGateway.TabIndex = 2;
            this.txtGateway.IPAddressChanged += new OBLARIA.MellaLix.IPAddressControl.IPAddressChangedHandler(this.txtGateway_IPAddressChanged);
            // 
            // txtNetmask
            // 
            this.txtNetmask.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.txtNetmask.BackColor = System.Drawing.Color.White;
            this.txtNetmask.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtNetmask.ForeColor = System.Drawing.Color.Black;
            this.txtNetmask.IP = "   .   .   .   ";
            this.txtNetmask.Location = new System.Drawing.Point(5, 52);
            this.txtNetmask.Margin = new System.Windows.Forms.Padding(2);
            this.txtNetmask.Name = "txtNetmask";
            this.txtNetmask.Size = new System.Drawing.Size(120, 20);
            this.txtNetmask.TabIndex = 1;
            this.txtNetmask.IPAddressChanged += new OBLARIA.MellaLix.IPAddressControl.IPAddressChangedHandler(this.txtNetmask_IPAddressChanged);
            // 
            // txtIPAddress
            // 
            this.txtIPAddress.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.txtIPAddress.BackColor = System.Drawing.Color.White;
            this.txtIPAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtIPAddress.ForeColor = System.Drawing.Color.Black;
            this.txtIPAddress.IP = "   .   .   .   ";
            this.txtIPAddress.Location = new System.Drawing.Point(5, 15);
            this.txtIPAddress.Margin = new System.Windows.Forms.Padding(2);
            this.txtIPAddress.Name = "txtIPAddress";
            this.txtIPAddress.OctetValueMAX = ((short)(254));
            this.txtIPAddress.Size = new System.Drawing.Size(120, 20);
            this.txtIPAddress.TabIndex = 0;
            this.txtIPAddress.IPAddressChanged += new OBLARIA.MellaLix.IPAddressControl.IPAddressChangedHandler(this.txtIPAddress_IPAddressChanged);
            // 
            // settingsTabControl
            // 
            this.settingsTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.settingsTabControl.Controls.Add(this.ipSettingsTab);
            this.settingsTabControl.Controls.Add(this.entitlementTab);
            this.settingsTabControl.Controls.Add(this.softwareUploadTab);
            this.settingsTabControl.Controls.Add(this.maintenanceTab);
            this.settingsTabControl.Location = new System.Drawing.Point(790, 27);
            this.settingsTabControl.Name = "settingsTabControl";
            this.settingsTabControl.SelectedIndex = 0;
            this.settingsTabControl.Size = new System.Drawing.Size(351, 274);
            this.settingsTabControl.TabIndex = 2;
            // 
            // ipSettingsTab
            // 
            this.ipSettingsTab.Controls.Add(this.lblIpSettingsDescr);
            this.ipSettingsTab.Controls.Add(this.chkDynamicIP);
            this.ipSettingsTab.Controls.Add(this.staticIPPanel);
            this.ipSettingsTab.Location = new System.Drawing.Point(4, 22);
            this.ipSettingsTab.Name = "ipSettingsTab";
            this.ipSettingsTab.Padding = new System.Windows.Forms.Padding(3);
            this.ipSettingsTab.Size = new System.Drawing.Size(343, 248);
            this.ipSettingsTab.TabIndex = 0;
            this.ipSettingsTab.Text = "IP settings";
            this.ipSettingsTab.UseVisualStyleBackColor = true;
            // 
            // lblIpSettingsDescr
            // 
            this.lblIpSettingsDescr.AutoSize = true;
            this.lblIpSettingsDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIpSettingsDescr.Location = new System.Drawing.Point(-3, 0);
            this.lblIpSettingsDescr.MaximumSize = new System.Drawing.Size(300, 0);
            this.lblIpSettingsDescr.Name = "lblIpSettingsDescr";
            this.lblIpSettingsDescr.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.lblIpSettingsDescr.Size = new System.Drawing.Size(264, 36);
            this.lblIpSettingsDescr.TabIndex = 9;
            this.lblIpSettingsDescr.Text = "Configure the IP settings of the default management interface for the selected mo" +
    "dule:";
            // 
            // entitlementTab
            // 
            this.entitlementTab.Controls.Add(this.lblEntitlementDescr);
            this.entitlementTab.Controls.Add(this.lblEntitlementLog);
            this.entitlementTab.Controls.Add(this.btnUploadEntitlement);
            this.entitlementTab.Controls.Add(this.btnEntitlementFile);
            this.entitlementTab.Controls.Add(this.txtEntitlementFile);
            this.entitlementTab.Controls.Add(this.lblEntitlementFile);
            this.entitlementTab.Controls.Add(this.chkDownloadEnt);
            this.entitlementTab.Location = new System.Drawing.Point(4, 22);
            this.entitlementTab.Name = "entitlementTab";
            this.entitlementTab.Padding = new System.Windows.Forms.Padding(3);
            this.entitlementTab.Size = new System.Drawing.Size(343, 248);
            this.entitlementTab.TabIndex = 1;
            this.entitlementTab.Text = "Entitlement upgrade";
            this.entitlementTab.UseVisualStyleBackColor = true;
            // 
            // lblEntitlementDescr
            // 
            this.lblEntitlementDescr.AutoSize = true;
            this.lblEntitlementDescr.Location = new System.Drawing.Point(-3, 0);
            this.lblEntitlementDescr.MaximumSize = new System.Drawing.Size(300, 0);
            this.lblEntitlementDescr.Name = "lblEntitlementDescr";
            this.lblEntitlementDescr.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.lblEntitlementDescr.Size = new System.Drawing.Size(288, 36);
            this.lblEntitlementDescr.TabIndex = 7;
            this.lblEntitlementDescr.Text = "Update the software options of the selected module(s) by uploading new entitlemen" +
    "t files:";
            // 
            // lblEntitlementLog
            // 
            this.lblEntitlementLog.AutoSize = true;
            this.lblEntitlementLog.Location = new System.Drawing.Point(4, 105);
            this.lblEntitlementLog.Name = "lblEntitlementLog";
            this.lblEntitlementLog.Size = new System.Drawing.Size(0, 13);
            this.lblEntitlementLog.TabIndex = 5;
            // 
            // btnUploadEntitlement
            // 
            this.btnUploadEntitlement.Location = new System.Drawing.Point(10, 112);
            this.btnUploadEntitlement.Name = "btnUploadEntitlement";
            this.btnUploadEntitlement.Size = new System.Drawing.Size(75, 23);
            this.btnUploadEntitlement.TabIndex = 4;
            this.btnUploadEntitlement.Text = "Upload";
            this.btnUploadEntitlement.UseVisualStyleBackColor = true;
            this.btnUploadEntitlement.Click += new System.EventHandler(this.btnUploadEntitlement_Click);
            // 
            // btnEntitlementFile
            // 
            this.btnEntitlementFile.AutoSize = true;
            this.btnEntitlementFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnEntitlementFile.Image = ((System.Drawing.Image)(resources.GetObject("btnEntitlementFile.Image")));
            this.btnEntitlementFile.Location = new System.Drawing.Point(195, 82);
            this.btnEntitlementFile.Name = "btnEntitlementFile";
            this.btnEntitlementFile.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.btnEntitlementFile.Size = new System.Drawing.Size(24, 22);
            this.btnEntitlementFile.TabIndex = 3;
            this.btnEntitlementFile.UseVisualStyleBackColor = true;
            this.btnEntitlementFile.Click += new System.EventHandler(this.btnEntitlementFile_Click);
            // 
            // txtEntitlementFile
            // 
            this.txtEntitlementFile.Location = new System.Drawing.Point(11, 84);
            this.txtEntitlementFile.Name = "txtEntitlementFile";
            this.txtEntitlementFile.Size = new System.Drawing.Size(180, 20);
            this.txtEntitlementFile.TabIndex = 2;
            this.txtEntitlementFile.TextChanged += new System.EventHandler(this.txtEntitlementFile_TextChanged);
            // 
            // lblEntitlementFile
            // 
            this.lblEntitlementFile.AutoSize = true;
            this.lblEntitlementFile.Location = new System.Drawing.Point(7, 69);
            this.lblEntitlementFile.Name = "lblEntitlementFile";
            this.lblEntitlementFile.Size = new System.Drawing.Size(75, 13);
            this.lblEntitlementFile.TabIndex = 1;
            this.lblEntitlementFile.Text = "Entitlement file";
            // 
            // chkDownloadEnt
            // 
            this.chkDownloadEnt.AutoSize = true;
            this.chkDownloadEnt.Location = new System.Drawing.Point(11, 49);
            this.chkDownloadEnt.Name = "chkDownloadEnt";
            this.chkDownloadEnt.Size = new System.Drawing.Size(202, 17);
            this.chkDownloadEnt.TabIndex = 0;
            this.chkDownloadEnt.Text = "Entitlement upgrade from OBLARIA server";
            this.chkDownloadEnt.UseVisualStyleBackColor = true;
            this.chkDownloadEnt.CheckedChanged += new System.EventHandler(this.chkDownloadEnt_CheckedChanged);
            // 
            // softwareUploadTab
            // 
            this.softwareUploadTab.Controls.Add(this.lblSoftwareDescr);
            this.softwareUploadTab.Controls.Add(this.chkUploadReboot);
            this.softwareUploadTab.Controls.Add(this.lblUploadNote);
            this.softwareUploadTab.Controls.Add(this.lblSoftwareFiles);
            this.softwareUploadTab.Controls.Add(this.btnUploadSoftware);
            this.softwareUploadTab.Controls.Add(this.btnSoftwareFiles);
            this.softwareUploadTab.Controls.Add(this.txtSoftwareFiles);
            this.softwareUploadTab.Location = new System.Drawing.Point(4, 22);
            this.softwareUploadTab.Name = "softwareUploadTab";
            this.softwareUploadTab.Padding = new System.Windows.Forms.Padding(3);
            this.softwareUploadTab.Size = new System.Drawing.Size(343, 248);
            this.softwareUploadTab.TabIndex = 2;
            this.softwareUploadTab.Text = "Software upgrade";
            this.softwareUploadTab.UseVisualStyleBackColor = true;
            // 
            // lblSoftwareDescr
            // 
            this.lblSoftwareDescr.AutoSize = true;
            this.lblSoftwareDescr.Location = new System.Drawing.Point(-3, 0);
            this.lblSoftwareDescr.Name = "lblSoftwareDescr";
            this.lblSoftwareDescr.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.lblSoftwareDescr.Size = new System.Drawing.Size(243, 23);
            this.lblSoftwareDescr.TabIndex = 13;
            this.lblSoftwareDescr.Text = "Upgrade the software of the selected module(s):";
            // 
            // chkUploadReboot
            // 
            this.chkUploadReboot.AutoSize = true;
            this.chkUploadReboot.Location = new System.Drawing.Point(11, 112);
            this.chkUploadReboot.Name = "chkUploadReboot";
            this.chkUploadReboot.Size = new System.Drawing.Size(173, 17);
            this.chkUploadReboot.TabIndex = 12;
            this.chkUploadReboot.Text = "Reboot after successful upload";
            this.chkUploadReboot.UseVisualStyleBackColor = true;
            // 
            // lblUploadNote
            // 
            this.lblUploadNote.AutoSize = true;
            this.lblUploadNote.Location = new System.Drawing.Point(-2, 33);
            this.lblUploadNote.MaximumSize = new System.Drawing.Size(300, 0);
            this.lblUploadNote.Name = "lblUploadNote";
            this.lblUploadNote.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.lblUploadNote.Size = new System.Drawing.Size(282, 26);
            this.lblUploadNote.TabIndex = 11;
            this.lblUploadNote.Text = "NOTE! Software upload is not available in the EXM and MyM products.";
            // 
            // lblSoftwareFiles
            // 
            this.lblSoftwareFiles.AutoSize = true;
            this.lblSoftwareFiles.Location = new System.Drawing.Point(-2, 68);
            this.lblSoftwareFiles.Name = "lblSoftwareFiles";
            this.lblSoftwareFiles.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.lblSoftwareFiles.Size = new System.Drawing.Size(156, 13);
            this.lblSoftwareFiles.TabIndex = 10;
            this.lblSoftwareFiles.Text = "Software packages to upload";
            // 
            // btnUploadSoftware
            // 
            this.btnUploadSoftware.Location = new System.Drawing.Point(11, 135);
            this.btnUploadSoftware.Name = "btnUploadSoftware";
            this.btnUploadSoftware.Size = new System.Drawing.Size(75, 23);
            this.btnUploadSoftware.TabIndex = 9;
            this.btnUploadSoftware.Text = "Upload";
            this.btnUploadSoftware.UseVisualStyleBackColor = true;
            this.btnUploadSoftware.Click += new System.EventHandler(this.btnUploadSoftware_Click);
            // 
            // btnSoftwareFiles
            // 
            this.btnSoftwareFiles.AutoSize = true;
            this.btnSoftwareFiles.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnSoftwareFiles.Image = ((System.Drawing.Image)(resources.GetObject("btnSoftwareFiles.Image")));
            this.btnSoftwareFiles.Location = new System.Drawing.Point(194, 82);
            this.btnSoftwareFiles.Name = "btnSoftwareFiles";
            this.btnSoftwareFiles.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.btnSoftwareFiles.Size = new System.Drawing.Size(24, 22);
            this.btnSoftwareFiles.TabIndex = 8;
            this.btnSoftwareFiles.UseVisualStyleBackColor = true;
            this.btnSoftwareFiles.Click += new System.EventHandler(this.btnSoftwareFiles_Click);
            // 
            // txtSoftwareFiles
            // 
            this.txtSoftwareFiles.Location = new System.Drawing.Point(12, 83);
            this.txtSoftwareFiles.Name = "txtSoftwareFiles";
            this.txtSoftwareFiles.Size = new System.Drawing.Size(178, 20);
            this.txtSoftwareFiles.TabIndex = 7;
            this.txtSoftwareFiles.TextChanged += new System.EventHandler(this.txtSoftwareFiles_TextChanged);
            // 
            // maintenanceTab
            // 
            this.maintenanceTab.Controls.Add(this.lblMaintenanceDescr);
            this.maintenanceTab.Controls.Add(this.rebootBtn);
            this.maintenanceTab.Location = new System.Drawing.Point(4, 22);
            this.maintenanceTab.Name = "maintenanceTab";
            this.maintenanceTab.Size = new System.Drawing.Size(343, 248);
            this.maintenanceTab.TabIndex = 3;
            this.maintenanceTab.Text = "Maintenance";
            this.maintenanceTab.UseVisualStyleBackColor = true;
            // 
            // lblMaintenanceDescr
            // 
            this.lblMaintenanceDescr.AutoSize = true;
            this.lblMaintenanceDescr.Location = new System.Drawing.Point(-3, 0);
            this.lblMaintenanceDescr.Name = "lblMaintenanceDescr";
            this.lblMaintenanceDescr.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.lblMaintenanceDescr.Size = new System.Drawing.Size(164, 23);
            this.lblMaintenanceDescr.TabIndex = 1;
            this.lblMaintenanceDescr.Text = "Reboot the selected module(s):";
            // 
            // rebootBtn
            // 
            this.rebootBtn.Location = new System.Drawing.Point(9, 34);
            this.rebootBtn.Name = "rebootBtn";
            this.rebootBtn.Size = new System.Drawing.Size(75, 23);
            this.rebootBtn.TabIndex = 0;
            this.rebootBtn.Text = "Reboot";
            this.rebootBtn.UseVisualStyleBackColor = true;
            this.rebootBtn.Click += new System.EventHandler(this.rebootBtn_Click);
            // 
            // entitlementFileDialog
            // 
            this.entitlementFileDialog.Filter = "Entitlement files (*.ent)|*.ent|All files (*.*)|*.*";
            // 
            // softwareFileDialog
            // 
            this.softwareFileDialog.Filter = "Software files (*.bin)|*.bin|All files (*.*)|*.*";
            this.softwareFileDialog.Multiselect = true;
            // 
            // menuStrip
            // 
            this.menuStrip.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.unitListMenuBarMenuItem,
            this.helpMenuBarMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1153, 24);
            this.menuStrip.TabIndex = 4;
            this.menuStrip.Text = "menuStrip1";
            // 
            // unitListMenuBarMenuItem
            // 
            this.unitListMenuBarMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportMenuBarMenuItem,
            this.importMenuBarMenuItem,
            this.addModuleMenuBarMenuItem,
            this.removeModuleMenuBarMenuItem});
            this.unitListMenuBarMenuItem.Name = "unitListMenuBarMenuItem";
            this.unitListMenuBarMenuItem.Size = new System.Drawing.Size(37, 20);
            this.unitListMenuBarMenuItem.Text = "List";
            // 
            // exportMenuBarMenuItem
            // 
            this.exportMenuBarMenuItem.Name = "exportMenuBarMenuItem";
            this.exportMenuBarMenuItem.Size = new System.Drawing.Size(174, 22);
            this.exportMenuBarMenuItem.Text = "Export";
            this.exportMenuBarMenuItem.Click += new System.EventHandler(this.exportMenuBarMenuItem_Click);
            // 
            // importMenuBarMenuItem
            // 
            this.importMenuBarMenuItem.Name = "importMenuBarMenuItem";
            this.importMenuBarMenuItem.Size = new System.Drawing.Size(174, 22);
            this.importMenuBarMenuItem.Text = "Import";
            this.importMenuBarMenuItem.Click += new System.EventHandler(this.importMenuBarMenuItem_Click);
            // 
            // addModuleMenuBarMenuItem
            // 
            this.addModuleMenuBarMenuItem.Name = "addModuleMenuBarMenuItem";
            this.addModuleMenuBarMenuItem.Size = new System.Drawing.Size(174, 22);
            this.addModuleMenuBarMenuItem.Text = "Add module";
            this.addModuleMenuBarMenuItem.Click += new System.EventHandler(this.addModuleMenuBarMenuItem_Click);
            // 
            // removeModuleMenuBarMenuItem
            // 
            this.removeModuleMenuBarMenuItem.Name = "removeModuleMenuBarMenuItem";
            this.removeModuleMenuBarMenuItem.Size = new System.Drawing.Size(174, 22);
            this.removeModuleMenuBarMenuItem.Text = "Remove module(s)";
            this.removeModuleMenuBarMenuItem.Click += new System.EventHandler(this.removeModuleMenuBarMenuItem_Click);
            // 
            // helpMenuBarMenuItem
            // 
            this.helpMenuBarMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpContentsMenuBarMenuItem,
            this.aboutMenuBarMenuItem});
            this.helpMenuBarMenuItem.Name = "helpMenuBarMenuItem";
            this.helpMenuBarMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpMenuBarMenuItem.Text = "Help";
            // 
            // helpContentsMenuBarMenuItem
            // 
            this.helpContentsMenuBarMenuItem.Name = "helpContentsMenuBarMenuItem";
            this.helpContentsMenuBarMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.helpContentsMenuBarMenuItem.Size = new System.Drawing.Size(141, 22);
            this.helpContentsMenuBarMenuItem.Text = "Contents";
            this.helpContentsMenuBarMenuItem.Click += new System.EventHandler(this.helpContentsMenuBarMenuItem_Click);
            // 
            // aboutMenuBarMenuItem
            // 
            this.aboutMenuBarMenuItem.Name = "aboutMenuBarMenuItem";
            this.aboutMenuBarMenuItem.Size = new System.Drawing.Size(141, 22);
            this.aboutMenuBarMenuItem.Text = "About";
            this.aboutMenuBarMenuItem.Click += new System.EventHandler(this.aboutMenuBarMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1153, 486);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.settingsTabControl);
            this.Controls.Add(this.listItems);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.Text = "OBLARIA IP Supporter";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.listViewContextMenu.ResumeLayout(false);
            this.staticIPPanel.ResumeLayout(false);
            this.staticIPPanel.PerformLayout();
            this.settingsTabControl.ResumeLayout(false);
            this.ipSettingsTab.ResumeLayout(false);
            this.ipSettingsTab.PerformLayout();
            this.entitlementTab.ResumeLayout(false);
            this.entitlementTab.PerformLayout();
            this.softwareUploadTab.ResumeLayout(false);
            this.softwareUploadTab.PerformLayout();
            this.maintenanceTab.ResumeLayout(false);
            this.maintenanceTab.PerformLayout();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView listItems;
        private System.Windows.Forms.ColumnHeader columnHeaderSerial;
        private System.Windows.Forms.ColumnHeader columnHeaderIP;
        private System.Windows.Forms.Panel staticIPPanel;
        private IPAddressControl txtIPAddress;
        private IPAddressControl txtNetmask;
        private IPAddressControl txtGateway;
        private System.Windows.Forms.Button btnSetIP;
        private System.Windows.Forms.Label lblDefaultGW;
        private System.Windows.Forms.Label lblNetmask;
        private System.Windows.Forms.Label lblIPaddress;
        private System.Windows.Forms.CheckBox chkDynamicIP;
        private System.Windows.Forms.TabControl settingsTabControl;
        private System.Windows.Forms.TabPage ipSettingsTab;
        private System.Windows.Forms.TabPage entitlementTab;
        private System.Windows.Forms.CheckBox chkDownloadEnt;
        private System.Windows.Forms.Label lblEntitlementFile;
        private System.Windows.Forms.Button btnEntitlementFile;
        private System.Windows.Forms.TextBox txtEntitlementFile;
        private System.Windows.Forms.OpenFileDialog entitlementFileDialog;
        private System.Windows.Forms.Button btnUploadEntitlement;
        private System.Windows.Forms.Label lblEntitlementLog;
        private System.Windows.Forms.ContextMenuStrip listViewContextMenu;
        private System.Windows.Forms.ToolStripMenuItem exportContextMenuItem;
        private System.Windows.Forms.SaveFileDialog exportListDialog;
        private System.Windows.Forms.FolderBrowserDialog entitlementFolderDialog;
        private System.Windows.Forms.ToolStripMenuItem addModuleContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importContextMenuItem;
        private System.Windows.Forms.OpenFileDialog importListDialog;
        private System.Windows.Forms.TabPage softwareUploadTab;
        private System.Windows.Forms.Label lblUploadNote;
        private System.Windows.Forms.Label lblSoftwareFiles;
        private System.Windows.Forms.Button btnUploadSoftware;
        private System.Windows.Forms.Button btnSoftwareFiles;
        private System.Windows.Forms.TextBox txtSoftwareFiles;
        private System.Windows.Forms.OpenFileDialog softwareFileDialog;
        private System.Windows.Forms.CheckBox chkUploadReboot;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderLocation;
        private System.Windows.Forms.ColumnHeader columnHeaderDescription;
        private System.Windows.Forms.ToolStripMenuItem copySerialContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyIpContextMenuItem;
        private System.Windows.Forms.TabPage maintenanceTab;
        private System.Windows.Forms.Button rebootBtn;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem helpMenuBarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpContentsMenuBarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuBarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem unitListMenuBarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportMenuBarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importMenuBarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addModuleMenuBarMenuItem;
        private System.Windows.Forms.Label lblIpSettingsDescr;
        private System.Windows.Forms.Label lblEntitlementDescr;
        private System.Windows.Forms.Label lblSoftwareDescr;
        private System.Windows.Forms.Label lblMaintenanceDescr;
        private System.Windows.Forms.ToolStripMenuItem removeModuleContextMenuItem;
        private System.Windows.Forms.ToolStripSeparator contextMenuSeparator1;
        private System.Windows.Forms.ToolStripSeparator contextMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem removeModuleMenuBarMenuItem;
    }
}
