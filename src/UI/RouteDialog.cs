/*
 * A modal Windows Forms dialog that creates or edits one PrinterRoute: its identity (route code,
 * name, printer type, Windows printer, copies, default and enabled flags) and its print profile
 * (paper size and dimensions, margins, scale, orientation, HTML engine and print flags). The
 * constructor builds every control, wires the event handlers, then fills the fields either from
 * the given route after NormalizeRoute or from the A4_PORTRAIT preset, with _loading set so the
 * handlers make no changes meanwhile. Picking a preset reads the on-screen profile into a
 * temporary route, lets PrintProfilePresetService apply the preset to it, and loads the result
 * back. The restore button applies the preset to a fresh route instead. Saving validates the
 * fields, builds a new route from the controls, normalizes it and exposes it through Value with
 * DialogResult.OK.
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
    internal class RouteDialog : Form
    {
        private readonly TextBox _routeCode;
        private readonly TextBox _displayName;
        private readonly ComboBox _type;
        private readonly ComboBox _printer;
        private readonly ComboBox _preset;
        private readonly TextBox _paper;
        private readonly NumericUpDown _paperWidth;
        private readonly NumericUpDown _contentWidth;
        private readonly NumericUpDown _paperHeight;
        private readonly NumericUpDown _marginTop;
        private readonly NumericUpDown _marginRight;
        private readonly NumericUpDown _marginBottom;
        private readonly NumericUpDown _marginLeft;
        private readonly NumericUpDown _scale;
        private readonly ComboBox _orientation;
        private readonly ComboBox _htmlEngine;
        private readonly NumericUpDown _tail;
        private readonly NumericUpDown _copies;
        private readonly CheckBox _autoHeight;
        private readonly CheckBox _headerFooter;
        private readonly CheckBox _background;
        private readonly CheckBox _fitToPage;
        private readonly CheckBox _isDefault;
        private readonly CheckBox _enabled;
        /// <summary>
        /// True only while the constructor fills the controls. The preset and type handlers return
        /// early while it is set, so loading a saved route does not overwrite its profile with
        /// preset values.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Stays null until SaveClick passes validation. It is then a newly built route, not the
        /// object passed to the constructor.
        /// </summary>
        public PrinterRoute Value { get; private set; }

        /// <summary>
        /// A null value means create mode: the title changes, the type change handler guesses a
        /// preset, and A4_PORTRAIT defaults are loaded. Only installed printers from the list are
        /// offered.
        /// </summary>
        public RouteDialog(PrinterRoute value, List<PrinterInfo> printers)
        {
            Text = value == null ? "Thêm định tuyến in" : "Sửa định tuyến in";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            ClientSize = new Size(820, 770);
            BackColor = Theme.Background; Font = new Font("Segoe UI", 9f);
            // If the icon cannot be extracted, the exception is swallowed and the form keeps its
            // default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            Panel content = new Panel { Left = 18, Top = 18, Width = 784, Height = 733, BackColor = Color.White };
            Controls.Add(content);
            content.Controls.Add(new Label { Text = Text, Left = 24, Top = 18, AutoSize = true, Font = new Font("Segoe UI Semibold", 15f), ForeColor = Theme.Text });
            content.Controls.Add(new Label { Text = "Mỗi Route Code có printer và Print Profile riêng. Web chỉ cần gửi RouteCode.", Left = 26, Top = 51, AutoSize = true, ForeColor = Theme.Muted });

            GroupBox route = new GroupBox { Text = "Thông tin định tuyến", Left = 24, Top = 78, Width = 736, Height = 230, ForeColor = Theme.Text };
            content.Controls.Add(route);
            // Running top position shared by the route rows. AddTextField adds 40 per row through
            // ref, so the route code row is at 30, the name row at 70 and the type row at 110.
            int y = 30;
            _routeCode = AddTextField(route, "Route Code", 22, 145, 390, ref y);
            _displayName = AddTextField(route, "Tên nghiệp vụ", 22, 145, 390, ref y);
            AddLabel(route, "Printer Type", 22, y + 5, 120);
            // DropDown style lets the user type a printer type that is not in the list. SaveClick
            // later trims and uppercases whatever was entered.
            _type = new ComboBox { Left = 145, Top = y, Width = 240, DropDownStyle = ComboBoxStyle.DropDown, Font = new Font("Segoe UI", 9f) };
            _type.Items.AddRange(new object[] { "A4", "A5", "RECEIPT", "LABEL", "CARD", "REPORT" });
            route.Controls.Add(_type);
            AddLabel(route, "Số bản", 410, y + 5, 70);
            // No decimals, so the step is 1. The range is 1 to 99 copies and the default is 1.
            _copies = Numeric(route, 480, y, 72, 1, 99, 1, 0);
            _isDefault = new CheckBox { Text = "Default cho Type", Left = 575, Top = y + 2, Width = 140, Height = 24, ForeColor = Theme.Text };
            route.Controls.Add(_isDefault);
            y += 40;
            AddLabel(route, "Máy in Windows", 22, y + 5, 120);
            _printer = new ComboBox { Left = 145, Top = y, Width = 570, DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Segoe UI", 9f) };
            // DropDownList allows only listed names. Only printers marked as installed are offered
            // here; the load block below may append a saved name.
            foreach (PrinterInfo p in printers.Where(x => x.IsInstalled)) _printer.Items.Add(p.Name);
            route.Controls.Add(_printer);
            y += 40;
            _enabled = new CheckBox { Text = "Enabled", Left = 145, Top = y, Width = 100, Height = 24, Checked = true, ForeColor = Theme.Text };
            route.Controls.Add(_enabled);

            GroupBox profile = new GroupBox { Text = "Cấu hình in theo Route Code", Left = 24, Top = 322, Width = 736, Height = 345, ForeColor = Theme.Text };
            content.Controls.Add(profile);
            AddLabel(profile, "Preset", 22, 31, 120);
            _preset = new ComboBox { Left = 145, Top = 26, Width = 155, DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Segoe UI", 9f) };
            foreach (string item in PrintProfilePresetService.GetPresetNames()) _preset.Items.Add(item);
            profile.Controls.Add(_preset);
            Button restore = Theme.Button("Mặc định", false);
            restore.Left = 308; restore.Top = 25; restore.Width = 72; restore.Height = 28;
            restore.Cursor = Cursors.Hand;
            restore.Click += delegate { ResetSelectedPreset(); };
            profile.Controls.Add(restore);
            AddLabel(profile, "Windows Paper", 410, 31, 105);
            _paper = new TextBox { Left = 520, Top = 26, Width = 185, BorderStyle = BorderStyle.FixedSingle };
            profile.Controls.Add(_paper);

            AddLabel(profile, "Paper Width", 22, 73, 120);
            // One decimal place gives a step of 0.5 mm. The width controls accept 0, but SaveClick
            // rejects a zero paper or content width.
            _paperWidth = Numeric(profile, 145, 68, 86, 0, 1000, 80, 1); AddMm(profile, 235, 73);
            AddLabel(profile, "Content Width", 275, 73, 105);
            _contentWidth = Numeric(profile, 385, 68, 86, 0, 1000, 72, 1); AddMm(profile, 475, 73);
            AddLabel(profile, "Paper Height", 515, 73, 95);
            _paperHeight = Numeric(profile, 615, 68, 86, 0, 3000, 297, 1); AddMm(profile, 704, 73);

            AddLabel(profile, "Margin T", 22, 113, 70);
            _marginTop = Numeric(profile, 92, 108, 70, 0, 100, 0, 1);
            AddLabel(profile, "R", 178, 113, 18);
            _marginRight = Numeric(profile, 198, 108, 70, 0, 100, 0, 1);
            AddLabel(profile, "B", 284, 113, 18);
            _marginBottom = Numeric(profile, 304, 108, 70, 0, 100, 0, 1);
            AddLabel(profile, "L", 390, 113, 18);
            _marginLeft = Numeric(profile, 410, 108, 70, 0, 100, 0, 1);
            AddLabel(profile, "Scale", 515, 113, 50);
            // Integer percent from 10 to 200, defaulting to 100.
            _scale = Numeric(profile, 570, 108, 70, 10, 200, 100, 0);
            profile.Controls.Add(new Label { Text = "%", Left = 645, Top = 113, AutoSize = true, ForeColor = Theme.Muted });

            AddLabel(profile, "Orientation", 22, 153, 120);
            _orientation = new ComboBox { Left = 145, Top = 148, Width = 125, DropDownStyle = ComboBoxStyle.DropDownList };
            _orientation.Items.AddRange(new object[] { "PORTRAIT", "LANDSCAPE" });
            profile.Controls.Add(_orientation);
            AddLabel(profile, "HTML Engine", 290, 153, 88);
            _htmlEngine = new ComboBox { Left = 385, Top = 148, Width = 155, DropDownStyle = ComboBoxStyle.DropDownList };
            _htmlEngine.Items.AddRange(new object[] { "EDGE_NATIVE", "RASTER_HQ" });
            profile.Controls.Add(_htmlEngine);
            AddLabel(profile, "Tail", 558, 153, 42);
            // Extra length in mm, from 0 to 100 and defaulting to 5. It is editable only while
            // Auto Height is checked.
            _tail = Numeric(profile, 602, 148, 70, 0, 100, 5, 1);
            AddMm(profile, 677, 153);

            _autoHeight = new CheckBox { Text = "Auto Height (bill liên tục)", Left = 22, Top = 194, Width = 190, Height = 24, ForeColor = Theme.Text };
            // Checked means header and footer are turned off. The box maps to DisableHeaderFooter,
            // not to a show flag.
            _headerFooter = new CheckBox { Text = "Tắt Header / Footer", Left = 225, Top = 194, Width = 150, Height = 24, Checked = true, ForeColor = Theme.Text };
            _background = new CheckBox { Text = "In background", Left = 390, Top = 194, Width = 125, Height = 24, Checked = true, ForeColor = Theme.Text };
            _fitToPage = new CheckBox { Text = "Fit to Page (PDF)", Left = 535, Top = 194, Width = 150, Height = 24, ForeColor = Theme.Text };
            profile.Controls.Add(_autoHeight); profile.Controls.Add(_headerFooter); profile.Controls.Add(_background); profile.Controls.Add(_fitToPage);
            Label note = new Label { Left = 22, Top = 235, Width = 680, Height = 82, ForeColor = Theme.Muted, Text = "EDGE_NATIVE (khuyến nghị): giữ nguyên CSS/kích thước logo, QR và hình ảnh do Web quy định; Agent chỉ áp khổ giấy/lề khi bước vào print media. Với HTML 80mm nên dùng Scale 100%, Header/Footer OFF; Fit to Page chỉ có ý nghĩa thực tế với PDF. Auto Height là tùy chọn theo driver." };
            profile.Controls.Add(note);

            Button save = Theme.Button("Lưu Route", true); save.Left = 568; save.Top = 681; save.Width = 94;
            Button cancel = Theme.Button("Hủy", false); cancel.Left = 672; cancel.Top = 681; cancel.Width = 86;
            save.Click += SaveClick;
            // Cancel leaves Value as it was, so callers see null for a dialog that was never
            // saved.
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            content.Controls.Add(save); content.Controls.Add(cancel);
            // After loading, choosing a preset rewrites the profile fields from that preset. The
            // route identity fields are left as they are.
            _preset.SelectedIndexChanged += delegate { if (!_loading) ApplySelectedPreset(); };
            _type.SelectedIndexChanged += delegate
            {
                // value is captured by the lambda, so editing an existing route never re-guesses
                // its preset from its type.
                if (_loading || value != null) return;
                string candidate = PrintProfilePresetService.GuessPreset(_type.Text);
                // A guessed name that is not among the preset items is ignored. Otherwise, setting
                // SelectedItem raises the preset handler, so a type choice chains into a full
                // profile reload.
                if (_preset.Items.Contains(candidate)) _preset.SelectedItem = candidate;
            };
            // With Auto Height on, the fixed paper height is disabled and the tail length is
            // enabled, and the reverse when it is off.
            _autoHeight.CheckedChanged += delegate { _paperHeight.Enabled = !_autoHeight.Checked; _tail.Enabled = _autoHeight.Checked; };

            _loading = true;
            if (value != null)
            {
                // The route goes through NormalizeRoute before any of its fields are copied into
                // the controls.
                PrintProfilePresetService.NormalizeRoute(value);
                _routeCode.Text = value.RouteCode; _displayName.Text = value.DisplayName;
                _type.Text = value.PrinterType;
                if (!string.IsNullOrWhiteSpace(value.WindowsPrinterName))
                {
                    // A saved printer that is not in the installed list is appended. Otherwise,
                    // setting SelectedItem to a missing item leaves nothing selected, and
                    // SaveClick would reject the route for having no printer.
                    int index = _printer.Items.IndexOf(value.WindowsPrinterName);
                    if (index < 0) _printer.Items.Add(value.WindowsPrinterName);
                    _printer.SelectedItem = value.WindowsPrinterName;
                }
                // A saved preset name that is not among the items falls back to "CUSTOM". Because
                // _loading is set, no preset is applied over the saved profile.
                _preset.SelectedItem = _preset.Items.Contains(value.PrintPreset) ? value.PrintPreset : "CUSTOM";
                LoadProfile(value);
                // Copies are clamped into 1 to 99, so a stored 0 shows as 1 and a stored 150 shows
                // as 99.
                _copies.Value = Clamp(_copies, value.DefaultCopies); _isDefault.Checked = value.IsDefault; _enabled.Checked = value.IsEnabled;
            }
            else
            {
                // Setting the preset here fires no handler because _loading is set. The profile is
                // therefore built explicitly from a new route with A4_PORTRAIT applied.
                _type.Text = "A4"; _preset.SelectedItem = "A4_PORTRAIT";
                PrinterRoute defaults = new PrinterRoute(); PrintProfilePresetService.ApplyPreset(defaults, "A4_PORTRAIT");
                LoadProfile(defaults);
            }
            _loading = false;
            // CheckedChanged runs only when the box actually changes. If Auto Height stays
            // unchecked during loading, the enabled states would never be set, so they are synced
            // once here.
            _paperHeight.Enabled = !_autoHeight.Checked; _tail.Enabled = _autoHeight.Checked;
        }

        /// <summary>
        /// Starts from the current on-screen values, so any field that ApplyPreset does not set
        /// keeps what the user entered.
        /// </summary>
        private void ApplySelectedPreset()
        {
            string preset = Convert.ToString(_preset.SelectedItem);
            if (string.IsNullOrWhiteSpace(preset)) return;
            PrinterRoute temp = ReadProfileOnly();
            PrintProfilePresetService.ApplyPreset(temp, preset);
            LoadProfile(temp);
        }

        /// <summary>
        /// Unlike ApplySelectedPreset, this starts from a new PrinterRoute. Fields the preset does
        /// not set therefore return to PrinterRoute defaults, after the user confirms.
        /// </summary>
        private void ResetSelectedPreset()
        {
            string preset = Convert.ToString(_preset.SelectedItem);
            if (string.IsNullOrWhiteSpace(preset)) return;
            // CUSTOM is compared case-insensitively and has nothing to restore, so the user is
            // told and nothing changes.
            if (string.Equals(preset, "CUSTOM", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("Preset CUSTOM không có cấu hình mặc định để khôi phục.", "Khôi phục cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DialogResult result = MessageBox.Show("Khôi phục toàn bộ cấu hình in của preset '" + preset + "' về giá trị mặc định?", "Khôi phục cấu hình", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result != DialogResult.Yes) return;
            PrinterRoute temp = new PrinterRoute();
            PrintProfilePresetService.ApplyPreset(temp, preset);
            LoadProfile(temp);
            // Keeps the height and tail enabled states in line with the Auto Height value just
            // loaded.
            _paperHeight.Enabled = !_autoHeight.Checked;
            _tail.Enabled = _autoHeight.Checked;
        }

        /// <summary>
        /// Copies only the profile controls into a new route and leaves the identity fields at
        /// their defaults. Decimal values become double (or int for scale), and an empty combo
        /// selection becomes an empty string through Convert.ToString.
        /// </summary>
        private PrinterRoute ReadProfileOnly()
        {
            return new PrinterRoute
            {
                PaperSize = _paper.Text.Trim(),
                PrintPreset = Convert.ToString(_preset.SelectedItem),
                PaperWidthMm = (double)_paperWidth.Value,
                ContentWidthMm = (double)_contentWidth.Value,
                PaperHeightMm = (double)_paperHeight.Value,
                MarginTopMm = (double)_marginTop.Value,
                MarginRightMm = (double)_marginRight.Value,
                MarginBottomMm = (double)_marginBottom.Value,
                MarginLeftMm = (double)_marginLeft.Value,
                ScalePercent = (int)_scale.Value,
                Orientation = Convert.ToString(_orientation.SelectedItem),
                AutoHeight = _autoHeight.Checked,
                AutoHeightTailMm = (double)_tail.Value,
                DisableHeaderFooter = _headerFooter.Checked,
                PrintBackground = _background.Checked,
                FitToPage = _fitToPage.Checked,
                HtmlPrintEngine = Convert.ToString(_htmlEngine.SelectedItem)
            };
        }

        /// <summary>
        /// Each number is clamped to its control's range, because setting NumericUpDown.Value
        /// outside Minimum or Maximum throws; for example, a 5000 mm height loads as 3000. Any
        /// orientation other than LANDSCAPE, including null, becomes PORTRAIT, and any engine other
        /// than RASTER_HQ becomes EDGE_NATIVE.
        /// </summary>
        private void LoadProfile(PrinterRoute route)
        {
            _paper.Text = route.PaperSize ?? string.Empty;
            _paperWidth.Value = Clamp(_paperWidth, route.PaperWidthMm);
            _contentWidth.Value = Clamp(_contentWidth, route.ContentWidthMm);
            _paperHeight.Value = Clamp(_paperHeight, route.PaperHeightMm);
            _marginTop.Value = Clamp(_marginTop, route.MarginTopMm);
            _marginRight.Value = Clamp(_marginRight, route.MarginRightMm);
            _marginBottom.Value = Clamp(_marginBottom, route.MarginBottomMm);
            _marginLeft.Value = Clamp(_marginLeft, route.MarginLeftMm);
            _scale.Value = Clamp(_scale, route.ScalePercent);
            _orientation.SelectedItem = string.Equals(route.Orientation, "LANDSCAPE", StringComparison.OrdinalIgnoreCase) ? "LANDSCAPE" : "PORTRAIT";
            // If this changes the box, it raises CheckedChanged, which updates the height and tail
            // enabled states even during loading.
            _autoHeight.Checked = route.AutoHeight;
            _tail.Value = Clamp(_tail, route.AutoHeightTailMm);
            _headerFooter.Checked = route.DisableHeaderFooter;
            _background.Checked = route.PrintBackground;
            _fitToPage.Checked = route.FitToPage;
            _htmlEngine.SelectedItem = string.Equals(route.HtmlPrintEngine, "RASTER_HQ", StringComparison.OrdinalIgnoreCase) ? "RASTER_HQ" : "EDGE_NATIVE";
        }

        /// <summary>
        /// The label fills the gap before the field minus 8 px; for example, 145 - 22 - 8 gives
        /// 115. y moves down 40 so the next row sits below this one.
        /// </summary>
        private static TextBox AddTextField(Control parent, string label, int labelLeft, int fieldLeft, int fieldWidth, ref int y)
        {
            AddLabel(parent, label, labelLeft, y + 5, fieldLeft - labelLeft - 8);
            TextBox box = new TextBox { Left = fieldLeft, Top = y, Width = fieldWidth, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 9f) };
            parent.Controls.Add(box); y += 40; return box;
        }

        private static NumericUpDown Numeric(Control parent, int left, int top, int width, decimal min, decimal max, decimal value, int decimals)
        {
            // Object initializer assignments run in the written order, so Minimum and Maximum are
            // set before Value. Setting a default such as 297 before raising the default maximum
            // of 100 would throw.
            NumericUpDown n = new NumericUpDown
            {
                Left = left, Top = top, Width = width, Minimum = min, Maximum = max, Value = value,
                DecimalPlaces = decimals,
                Increment = decimals > 0 ? 0.5m : 1
            };
            parent.Controls.Add(n);
            return n;
        }

        /// <summary>
        /// Converts to decimal and pins the result to the control's bounds; for example, a scale of
        /// 0 becomes the minimum of 10. Converting NaN, an infinity or a double beyond decimal's
        /// range throws OverflowException.
        /// </summary>
        private static decimal Clamp(NumericUpDown control, double value)
        {
            decimal d = (decimal)value;
            if (d < control.Minimum) return control.Minimum;
            if (d > control.Maximum) return control.Maximum;
            return d;
        }

        private static void AddMm(Control parent, int left, int top)
        {
            parent.Controls.Add(new Label { Text = "mm", Left = left, Top = top, AutoSize = true, ForeColor = Theme.Muted });
        }

        private static void AddLabel(Control parent, string label, int left, int y, int width)
        {
            parent.Controls.Add(new Label { Text = label, Left = left, Top = y, Width = width, Font = new Font("Segoe UI Semibold", 9f), ForeColor = Theme.Text });
        }

        private void SaveClick(object sender, EventArgs e)
        {
            // The checks run in order, and each failure shows a warning and returns. The dialog
            // stays open and Value is unchanged.
            if (string.IsNullOrWhiteSpace(_routeCode.Text) || string.IsNullOrWhiteSpace(_type.Text) || _printer.SelectedItem == null)
            { MessageBox.Show("Route Code, Printer Type và Máy in Windows là bắt buộc.", "Định tuyến", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            if (_paperWidth.Value <= 0 || _contentWidth.Value <= 0)
            { MessageBox.Show("Paper Width và Content Width phải lớn hơn 0.", "Cấu hình in", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // For example, a content width of 80 on 72 mm paper is rejected. Equal widths pass.
            if (_contentWidth.Value > _paperWidth.Value)
            { MessageBox.Show("Content Width không được lớn hơn Paper Width.", "Cấu hình in", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // A zero paper height is accepted only when Auto Height is on.
            if (!_autoHeight.Checked && _paperHeight.Value <= 0)
            { MessageBox.Show("Paper Height phải lớn hơn 0 khi không dùng Auto Height.", "Cấu hình in", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            PrinterRoute profile = ReadProfileOnly();
            // The route code and printer type are trimmed and uppercased, so " bill80 " becomes
            // "BILL80". The display name is only trimmed. Profile fields come from
            // ReadProfileOnly, so the saved values match what the preset handlers work with.
            Value = new PrinterRoute
            {
                RouteCode = _routeCode.Text.Trim().ToUpperInvariant(),
                DisplayName = _displayName.Text.Trim(),
                PrinterType = _type.Text.Trim().ToUpperInvariant(),
                WindowsPrinterName = Convert.ToString(_printer.SelectedItem),
                PaperSize = profile.PaperSize,
                PrintPreset = profile.PrintPreset,
                PaperWidthMm = profile.PaperWidthMm,
                ContentWidthMm = profile.ContentWidthMm,
                PaperHeightMm = profile.PaperHeightMm,
                MarginTopMm = profile.MarginTopMm,
                MarginRightMm = profile.MarginRightMm,
                MarginBottomMm = profile.MarginBottomMm,
                MarginLeftMm = profile.MarginLeftMm,
                ScalePercent = profile.ScalePercent,
                Orientation = profile.Orientation,
                AutoHeight = profile.AutoHeight,
                AutoHeightTailMm = profile.AutoHeightTailMm,
                DisableHeaderFooter = profile.DisableHeaderFooter,
                PrintBackground = profile.PrintBackground,
                FitToPage = profile.FitToPage,
                HtmlPrintEngine = profile.HtmlPrintEngine,
                DefaultCopies = (int)_copies.Value,
                IsDefault = _isDefault.Checked,
                IsEnabled = _enabled.Checked
            };
            // The new route is normalized before callers read Value.
            PrintProfilePresetService.NormalizeRoute(Value);
            DialogResult = DialogResult.OK; Close();
        }
    }
}
