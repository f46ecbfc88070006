using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBLARIA.MellaLix
{
    /**
     * Input of an IPv4 address: four octet fields with dots between them
     */
    public class IPAddressControl : UserControl
    {
        public delegate void IPAddressChangedHandler(object sender, EventArgs e);

        public event IPAddressChangedHandler IPAddressChanged;

        private TextBox[] octets = new TextBox[4];
        private short octetValueMax = 255;

        public IPAddressControl()
        {
            for (int i = 0; i < octets.Length; i++)
            {
                if (i > 0)
                {
                    Label dot = new Label();
                    dot.Text = ".";
                    dot.AutoSize = true;
                    dot.Location = new Point(i * 29 - 6, 1);
                    Controls.Add(dot);
                }
                octets[i] = new TextBox();
                octets[i].BorderStyle = BorderStyle.None;
                octets[i].Location = new Point(i * 29 + 2, 2);
                octets[i].MaxLength = 3;
                octets[i].Size = new Size(22, 14);
                octets[i].TextAlign = HorizontalAlignment.Center;
                octets[i].KeyPress += new KeyPressEventHandler(octet_KeyPress);
                octets[i].TextChanged += new EventHandler(octet_TextChanged);
                Controls.Add(octets[i]);
            }
        }

        public string IP
        {
            get
            {
                string[] parts = new string[octets.Length];
                for (int i = 0; i < octets.Length; i++)
                {
                    parts[i] = octets[i].Text.Trim();
                }
                return string.Join(".", parts);
            }
            set
            {
                string[] parts = (value == null ? "" : value).Split('.');
                for (int i = 0; i < octets.Length; i++)
                {
                    octets[i].Text = i < parts.Length ? parts[i].Trim() : "";
                }
            }
        }

        // MainForm fills the control through Text
        public override string Text
        {
            get { return IP; }
            set { IP = value; }
        }

        public short OctetValueMAX
        {
            get { return octetValueMax; }
            set { octetValueMax = value; }
        }

        private void octet_KeyPress(object sender, KeyPressEventArgs e)
        {
            int index = Array.IndexOf(octets, sender);
            if (e.KeyChar == '.')
            {
                if (index < octets.Length - 1)
                {
                    octets[index + 1].Focus();
                    octets[index + 1].SelectAll();
                }
                e.Handled = true;
            }
            else if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void octet_TextChanged(object sender, EventArgs e)
        {
            TextBox octet = (TextBox)sender;
            int value;
            if (int.TryParse(octet.Text, out value) && value > octetValueMax)
            {
                octet.Text = octetValueMax.ToString();
                return;
            }

            if (IPAddressChanged != null)
            {
                IPAddressChanged(this, EventArgs.Empty);
            }
        }
    }
}
