using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBLARIA.MellaLix
{
    /**
     * Shows the progress of a run (software, entitlement, reboot): one row per unit
     */
    public class UploadLog : Form
    {
        /// <summary>
        /// One progress report for the row whose Name equals Serial.
        /// </summary>
        public class StateUpdatedEvtArgs : EventArgs
        {
            public enum ItemStatus
            {
                Normal,
                Error
            }

            private string serial;
            private string state;
            private ItemStatus status;

            public StateUpdatedEvtArgs(string serial, string state, ItemStatus status)
            {
                this.serial = serial;
                this.state = state;
                this.status = status;
            }

            public string Serial
            {
                get { return serial; }
            }

            public string State
            {
                get { return state; }
            }

            public ItemStatus Status
            {
                get { return status; }
            }
        }

        public delegate void abortDelegate(object sender);

        public event abortDelegate AbortRequested;

        /// <summary>
        /// Third column, in the order the columns are added in InitializeComponent (Serial, IP
        /// address, State). Reordering the columns means changing this.
        /// </summary>
        private const int STATE_INDEX = 2;

        private ListView listLog = new ListView();
        private Button btnCancel = new Button();
        private Button btnClose = new Button();

        public UploadLog()
        {
            InitializeComponent();

            // workers report through BeginInvoke, which needs the handle even before ShowDialog
            CreateHandle();
        }

        private void InitializeComponent()
        {
            this.listLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listLog.Columns.Add("Serial", 130);
            this.listLog.Columns.Add("IP address", 100);
            this.listLog.Columns.Add("State", 300);
            this.listLog.FullRowSelect = true;
            this.listLog.Location = new Point(12, 12);
            this.listLog.Size = new Size(560, 250);
            this.listLog.View = View.Details;
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new Point(416, 272);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(btnCancel_Click);
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Enabled = false;
            this.btnClose.Location = new Point(497, 272);
            this.btnClose.Text = "Close";
            this.ClientSize = new Size(584, 307);
            this.Controls.Add(this.listLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnClose);
            this.FormClosing += new FormClosingEventHandler(UploadLog_FormClosing);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Progress";
        }

        public void AddItem(string serial, string ip)
        {
            ListViewItem item = new ListViewItem(new string[] { serial, ip, "Waiting..." });
            // UpdateState finds rows by this name. A serial added twice gets both rows updated.
            item.Name = serial;
            listLog.Items.Add(item);
        }

        public void UpdateState(object sender, StateUpdatedEvtArgs e)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the update and returns, so the worker never waits for the UI
                // thread.
                BeginInvoke(new Action<object, StateUpdatedEvtArgs>(UpdateState), sender, e);
                return;
            }

            // A serial with no row is ignored.
            foreach (ListViewItem item in listLog.Items.Find(e.Serial, false))
            {
                item.SubItems[STATE_INDEX].Text = e.State;
                item.ForeColor = (e.Status == StateUpdatedEvtArgs.ItemStatus.Error) ? Color.Red : Color.Black;
            }
        }

        public void ProgressDone(object sender)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object>(ProgressDone), sender);
                return;
            }

            // Enabling Close is what lets FormClosing allow the dialog to close.
            btnCancel.Enabled = false;
            btnClose.Enabled = true;
        }

        public void SetCancelVisible(bool visible)
        {
            btnCancel.Visible = visible;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (AbortRequested != null)
            {
                // Only raises the event. The dialog stays open until ProgressDone is called.
                AbortRequested(this);
            }
        }

        private void UploadLog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the dialog stays until the run has ended
            e.Cancel = !btnClose.Enabled;
        }
    }
}
