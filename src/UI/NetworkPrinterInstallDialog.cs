/*
 * A modal WinForms dialog that gathers the settings for adding a discovered network printer as a
 * Windows print queue. The constructor shows the printer's IP and detected protocol as read-only
 * values, proposes a port name and a queue name, lists the given driver names and tries to
 * preselect one that matches the printer name. The install button checks the three editable
 * fields, stores them in Value with port number 9100 and closes with DialogResult.OK. The cancel
 * button closes with DialogResult.Cancel and does not set Value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WebPrintAgent.Models;
using WebPrintAgent.Services;

namespace WebPrintAgent.UI
{
    internal class NetworkPrinterInstallDialog : Form
    {
        private readonly TextBox _ip;
        private readonly TextBox _port;
        private readonly TextBox _printerName;
        private readonly ComboBox _driver;
        private readonly Label _protocolValue;

        /// <summary>
        /// Stays null until InstallClick passes all of its checks, so it holds data only after an
        /// OK result.
        /// </summary>
        public NetworkPrinterInstallOptions Value { get; private set; }

        public NetworkPrinterInstallDialog(PrinterInfo printer, List<string> drivers)
        {
            Text = "Cài máy in mạng vào Windows";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(650, 435);
            BackColor = Theme.Background;
            Font = new Font("Segoe UI", 9F);
            // If the icon cannot be extracted, the exception is swallowed and the form keeps its
            // default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            Panel card = new Panel { Left = 18, Top = 18, Width = 614, Height = 399, BackColor = Color.White };
            Controls.Add(card);

            card.Controls.Add(new Label { Text = "Cài printer queue bằng TCP/IP", Left = 24, Top = 20, AutoSize = true, Font = new Font("Segoe UI Semibold", 15F), ForeColor = Theme.Text });
            card.Controls.Add(new Label { Text = "Agent sẽ tạo Standard TCP/IP Port RAW 9100 và gắn với driver đã có trong Windows.", Left = 26, Top = 53, AutoSize = true, ForeColor = Theme.Muted });

            // y is the top of the current row. Each row moves down 42 pixels, and labels sit 6
            // pixels lower so they line up with the text in the box beside them.
            int y = 92;
            AddLabel(card, "IP Address", y + 6);
            _ip = new TextBox { Left = 185, Top = y, Width = 360, ReadOnly = true, BackColor = Color.FromArgb(248, 250, 252), BorderStyle = BorderStyle.FixedSingle };
            _ip.Text = printer.IpAddress ?? string.Empty;
            card.Controls.Add(_ip);

            y += 42;
            AddLabel(card, "Protocol phát hiện", y + 6);
            _protocolValue = new Label { Left = 185, Top = y + 5, Width = 360, Height = 24, Text = printer.Protocols ?? "RAW 9100", ForeColor = Color.FromArgb(15, 118, 110), Font = new Font("Segoe UI Semibold", 9F) };
            card.Controls.Add(_protocolValue);

            y += 42;
            AddLabel(card, "TCP/IP Port Name", y + 6);
            _port = new TextBox { Left = 185, Top = y, Width = 360, BorderStyle = BorderStyle.FixedSingle };
            _port.Text = "IP_" + (printer.IpAddress ?? string.Empty);
            card.Controls.Add(_port);

            y += 42;
            AddLabel(card, "Tên máy in Windows", y + 6);
            _printerName = new TextBox { Left = 185, Top = y, Width = 360, BorderStyle = BorderStyle.FixedSingle };
            _printerName.Text = BuildDefaultPrinterName(printer);
            card.Controls.Add(_printerName);

            y += 42;
            AddLabel(card, "Windows Driver", y + 6);
            _driver = new ComboBox { Left = 185, Top = y, Width = 360, DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Segoe UI", 9F) };
            foreach (string item in drivers) _driver.Items.Add(item);
            card.Controls.Add(_driver);

            y += 42;
            // This must run after the combo box is filled, because setting SelectedItem only
            // selects a value that is already in Items.
            TryPreselectDriver(printer, drivers);
            Label note = new Label
            {
                Left = 26,
                Top = y + 2,
                Width = 525,
                Height = 42,
                ForeColor = Theme.Muted,
                Text = "Lưu ý: driver hãng phải được cài sẵn. Windows có thể yêu cầu quyền Administrator để tạo port/queue."
            };
            card.Controls.Add(note);

            Button install = Theme.Button("Cài vào Windows", true);
            install.Left = 355; install.Top = 342; install.Width = 125;
            Button cancel = Theme.Button("Hủy", false);
            cancel.Left = 490; cancel.Top = 342; cancel.Width = 86;
            install.Click += InstallClick;
            cancel.Click += (a, b) => { DialogResult = DialogResult.Cancel; Close(); };
            card.Controls.Add(install);
            card.Controls.Add(cancel);
        }

        private static string BuildDefaultPrinterName(PrinterInfo printer)
        {
            string raw = (printer.Name ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(raw) || string.Equals(raw, printer.IpAddress, StringComparison.OrdinalIgnoreCase))
                return "Network Printer " + (printer.IpAddress ?? string.Empty);
            return raw;
        }

        /// <summary>
        /// A match works in either direction: the driver name contains the hint, or the hint
        /// contains the driver name. For example, hint "HP LaserJet Pro M404" matches a driver
        /// named "HP LaserJet Pro". The first match in list order wins. With no usable hint or no
        /// match, the selection is cleared, so the user must pick a driver, which InstallClick
        /// requires.
        /// </summary>
        private void TryPreselectDriver(PrinterInfo printer, List<string> drivers)
        {
            if (drivers == null || drivers.Count == 0) return;
            string hint = (printer.Name ?? string.Empty).Trim();
            if (!string.IsNullOrWhiteSpace(hint) && !string.Equals(hint, printer.IpAddress, StringComparison.OrdinalIgnoreCase))
            {
                string found = drivers.FirstOrDefault(x => x.IndexOf(hint, StringComparison.OrdinalIgnoreCase) >= 0 || hint.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0);
                if (!string.IsNullOrWhiteSpace(found))
                {
                    _driver.SelectedItem = found;
                    return;
                }
            }
            _driver.SelectedIndex = -1;
        }

        private static void AddLabel(Control parent, string text, int y)
        {
            parent.Controls.Add(new Label { Text = text, Left = 26, Top = y, Width = 145, Font = new Font("Segoe UI Semibold", 9F), ForeColor = Theme.Text });
        }

        /// <summary>
        /// Checks the name, then the port, then the driver. The first empty field shows a warning
        /// and returns, so the dialog stays open and Value is unchanged.
        /// </summary>
        private void InstallClick(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_printerName.Text))
            {
                MessageBox.Show("Tên máy in Windows không được để trống.", "Cài máy in", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(_port.Text))
            {
                MessageBox.Show("TCP/IP Port Name không được để trống.", "Cài máy in", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (_driver.SelectedItem == null)
            {
                MessageBox.Show("Hãy chọn đúng Windows driver của máy in.", "Cài máy in", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Text fields are trimmed, while the driver name is used as listed. The port number is
            // fixed at 9100, the same port as the RAW 9100 default shown for the protocol.
            Value = new NetworkPrinterInstallOptions
            {
                IpAddress = _ip.Text.Trim(),
                PrinterName = _printerName.Text.Trim(),
                DriverName = Convert.ToString(_driver.SelectedItem),
                PortName = _port.Text.Trim(),
                PortNumber = 9100
            };
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
