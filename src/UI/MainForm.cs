/*
 * Runs the agent's desktop window. On construction it loads the settings, builds the printer
 * discovery, routing, history, print and local API services around one shared settings object, and
 * wires a sidebar that swaps six pages inside one content panel. Each page reloads its data from
 * those services when shown. Events from the job history and the API are marshalled back onto the
 * UI thread before the grids and dashboard counters refresh. Settings and route edits change the
 * shared settings object in place and persist it through the store. Closing from the title bar
 * hides the window to the tray; only the Exit button, the tray menu or a non-user close stops the
 * API and removes the tray icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WebPrintAgent.Infrastructure;
using WebPrintAgent.Models;
using WebPrintAgent.Services;

namespace WebPrintAgent.UI
{
    public class MainForm : Form
    {
        private AppSettingsStore _settingsStore;
        /// <summary>
        /// The logger, routing service and API read this field through lambdas, so they see
        /// whatever object it holds at call time. After loading, this form only mutates that object
        /// in place and never replaces it.
        /// </summary>
        private AppSettings _settings;
        private Logger _logger;
        private PrinterDiscoveryService _printerDiscovery;
        private PrinterRoutingService _routing;
        private JobHistoryService _history;
        private PrintService _printService;
        private LocalApiServer _api;
        /// <summary>
        /// Set by the Exit button and the tray menu just before Close, so OnFormClosing lets that
        /// close through instead of hiding to the tray.
        /// </summary>
        private bool _exitRequested = false;
        /// <summary>
        /// Set at the start of InitializeRuntime and checked by the refresh and action methods. In
        /// the designer the services are never created, so those methods do nothing rather than
        /// touch null services.
        /// </summary>
        private bool _runtimeInitialized = false;

        private Panel _sidebar;
        private Panel _brandPanel;
        private PictureBox _brandLogo;
        private Label _brandFallback;
        private Label _lblBrandName;
        private Label _lblCompany;
        private Button _btnNavDashboard;
        private Button _btnNavPrinters;
        private Button _btnNavRouting;
        private Button _btnNavHistory;
        private Button _btnNavSettings;
        private Button _btnNavAbout;
        private Button _btnExit;
        private Panel _mainPanel;
        private Panel _headerPanel;
        private Label _lblTitle;
        private Label _lblSubTitle;
        private Label _lblApiAddress;
        private Panel _contentHost;
        private Panel _pageDashboard;
        private TableLayoutPanel _dashboardCards;
        private Panel _cardAgent;
        private Panel _cardPrinters;
        private Panel _cardRoutes;
        private Panel _cardSuccess;
        private Label _lblCardAgentCaption;
        private Label _lblAgentStatus;
        private Label _lblCardAgentNote;
        private Label _lblCardPrinterCaption;
        private Label _lblPrinterCount;
        private Label _lblCardPrinterNote;
        private Label _lblCardRouteCaption;
        private Label _lblRouteCount;
        private Label _lblCardRouteNote;
        private Label _lblCardSuccessCaption;
        private Label _lblSuccessCount;
        private Label _lblCardSuccessNote;
        private FlowLayoutPanel _dashboardActions;
        private Button _btnStartAgent;
        private Button _btnStopAgent;
        private Button _btnDashboardScan;
        private Panel _recentSection;
        private Label _lblRecentTitle;
        private Label _lblRecentSub;
        private DataGridView _gridRecent;
        private Panel _pagePrinters;
        private FlowLayoutPanel _printerActions;
        private Button _btnPrinterRefresh;
        private Button _btnPrinterNetworkScan;
        private Button _btnPrinterAddWindows;
        private Button _btnPrinterTest;
        private Panel _printerSection;
        private Label _lblPrinterSectionTitle;
        private Label _lblPrinterSectionSub;
        private DataGridView _gridPrinters;
        private Panel _pageRouting;
        private FlowLayoutPanel _routeActions;
        private Button _btnRouteAdd;
        private Button _btnRouteEdit;
        private Button _btnRouteDelete;
        private Button _btnRouteTest;
        private Panel _routeSection;
        private Label _lblRouteSectionTitle;
        private Label _lblRouteSectionSub;
        private DataGridView _gridRoutes;
        private Panel _pageHistory;
        private FlowLayoutPanel _historyActions;
        private Button _btnHistoryRefresh;
        private Button _btnHistoryClear;
        private Panel _historySection;
        private Label _lblHistorySectionTitle;
        private Label _lblHistorySectionSub;
        private DataGridView _gridJobs;
        private Panel _pageSettings;
        private Panel _settingsCard;
        private Label _lblSettingsTitle;
        private Label _lblSettingsSub;
        private Label _lblAppNameField;
        private Label _lblCompanyField;
        private Label _lblLogoField;
        private Label _lblPortField;
        private Label _lblMaxMbField;
        private Label _lblApiKeyField;
        private Label _lblOriginsField;
        private TextBox _txtAppName;
        private TextBox _txtCompany;
        private TextBox _txtLogo;
        private NumericUpDown _numPort;
        private NumericUpDown _numMaxMb;
        private TextBox _txtApiKey;
        private TextBox _txtOrigins;
        private CheckBox _chkStartup;
        private CheckBox _chkAutoStart;
        private CheckBox _chkLogging;
        private CheckBox _chkVirtual;
        private CheckBox _chkBrowserAccess;
        private Button _btnBrowseLogo;
        private Button _btnGenerateKey;
        private Button _btnSaveSettings;
        private Button _btnRestartAgent;
        private Button _btnOpenConfig;
        private Panel _pageAbout;
        private Panel _aboutCard;
        private Label _lblAboutTitle;
        private Label _lblAboutCompany;
        private Label _lblAboutBody;
        private DataGridViewTextBoxColumn _colRecentCreatedAt;
        private DataGridViewTextBoxColumn _colRecentRequestId;
        private DataGridViewTextBoxColumn _colRecentRouteCode;
        private DataGridViewTextBoxColumn _colRecentPrinterName;
        private DataGridViewTextBoxColumn _colRecentDocumentType;
        private DataGridViewTextBoxColumn _colRecentStatus;
        private DataGridViewTextBoxColumn _colRecentMessage;
        private DataGridViewTextBoxColumn _colJobCreatedAt;
        private DataGridViewTextBoxColumn _colJobRequestId;
        private DataGridViewTextBoxColumn _colJobRouteCode;
        private DataGridViewTextBoxColumn _colJobPrinterName;
        private DataGridViewTextBoxColumn _colJobDocumentType;
        private DataGridViewTextBoxColumn _colJobStatus;
        private DataGridViewTextBoxColumn _colJobMessage;
        private DataGridViewTextBoxColumn _colPrinterName;
        private DataGridViewTextBoxColumn _colPrinterStatus;
        private DataGridViewTextBoxColumn _colPrinterPort;
        private DataGridViewTextBoxColumn _colPrinterDriver;
        private DataGridViewTextBoxColumn _colPrinterIp;
        private DataGridViewTextBoxColumn _colPrinterProtocols;
        private DataGridViewCheckBoxColumn _colPrinterInstalled;
        private DataGridViewCheckBoxColumn _colPrinterNetwork;
        private DataGridViewCheckBoxColumn _colPrinterDefault;
        private DataGridViewTextBoxColumn _colRouteRouteCode;
        private DataGridViewTextBoxColumn _colRouteDisplayName;
        private DataGridViewTextBoxColumn _colRoutePrinterType;
        private DataGridViewTextBoxColumn _colRouteWindowsPrinter;
        private DataGridViewTextBoxColumn _colRoutePaperSize;
        private DataGridViewTextBoxColumn _colRouteCopies;
        private DataGridViewCheckBoxColumn _colRouteDefault;
        private DataGridViewCheckBoxColumn _colRouteEnabled;
        private NotifyIcon _tray;
        /// <summary>
        /// Devices found by the last WiFi/LAN scan. Each scan replaces the list, and
        /// RefreshPrinters merges it with the installed queues on every refresh, so scanned devices
        /// stay in the grid until the next scan or until an install removes them.
        /// </summary>
        private List<PrinterInfo> _networkDiscoveredPrinters = new List<PrinterInfo>();
        /// <summary>
        /// Designer container released in Dispose. The tray icon is not added to it and is disposed
        /// separately in OnFormClosing.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The layout is built first so the designer can render it, and the design-time check then
        /// returns before any service, file or tray icon is created. The icon is applied before
        /// InitializeRuntime because BuildTrayIcon copies the form's Icon into the tray.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            if (IsDesignTime())
                return;

            ApplyApplicationIcon();
            InitializeRuntime();
        }

        /// <summary>
        /// LicenseManager does not report design time in every host, so the process name is checked
        /// as well: the Visual Studio process or a designer server process. If the process can't be
        /// queried, the form assumes it is running normally.
        /// </summary>
        private static bool IsDesignTime()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;

            try
            {
                string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName ?? string.Empty;
                return processName.Equals("devenv", StringComparison.OrdinalIgnoreCase)
                    || processName.IndexOf("DesignToolsServer", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the icon associated with the running executable. If it can't be read, the form
        /// silently keeps its default icon, and that is also what the tray shows.
        /// </summary>
        private void ApplyApplicationIcon()
        {
            try
            {
                Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (icon != null)
                    Icon = icon;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs only once: the flag is set before anything else, so a second call returns and the
        /// methods called during setup already pass their own checks. The services must exist
        /// before WireUiEvents, which subscribes to the history and API events. The logger, routing
        /// service and API get a lambda over _settings rather than the object. Branding and the
        /// settings controls are filled before the first Navigate and RefreshAll. Startup
        /// registration errors are ignored.
        /// </summary>
        private void InitializeRuntime()
        {
            if (_runtimeInitialized)
                return;

            _runtimeInitialized = true;
            _settingsStore = new AppSettingsStore();
            _settings = _settingsStore.Load();
            _logger = new Logger(() => _settings);
            _printerDiscovery = new PrinterDiscoveryService();
            _routing = new PrinterRoutingService(() => _settings);
            _history = new JobHistoryService();
            _printService = new PrintService(_routing, _printerDiscovery, _history, _logger);
            _api = new LocalApiServer(() => _settings, _printerDiscovery, _printService, _logger);

            WireUiEvents();
            BuildTrayIcon();
            ApplyBranding();
            LoadSettingsControls();
            // Reapplies the browser access policy from the loaded settings at every start, without
            // logging; the returned result is discarded here.
            ApplyBrowserAccessPolicy(false);
            Navigate("dashboard");
            RefreshAll();

            try { StartupManager.SetRunAtStartup(_settings.RunAtStartup); } catch { }
            // Runs while the constructor is still executing and the window is not visible, so an
            // auto-start failure is not reported in a message box.
            if (_settings.AutoStartAgent)
                TryStartAgent(false);
        }

        /// <summary>
        /// Connects controls to actions. This must run after the services exist, because the last
        /// handlers subscribe to _history and _api.
        /// </summary>
        private void WireUiEvents()
        {
            _btnNavDashboard.Click += delegate { Navigate("dashboard"); };
            _btnNavPrinters.Click += delegate { Navigate("printers"); };
            _btnNavRouting.Click += delegate { Navigate("routing"); };
            _btnNavHistory.Click += delegate { Navigate("history"); };
            _btnNavSettings.Click += delegate { Navigate("settings"); };
            _btnNavAbout.Click += delegate { Navigate("about"); };
            // The flag must be set before Close; otherwise OnFormClosing treats this as a
            // title-bar close and hides to the tray.
            _btnExit.Click += delegate { _exitRequested = true; Close(); };

            _btnStartAgent.Click += delegate { TryStartAgent(true); };
            _btnStopAgent.Click += delegate { if (_api != null) _api.Stop(); RefreshDashboard(); };
            // RefreshPrinters loads the grid, then Navigate shows the printers page, which
            // refreshes the printers again on entry.
            _btnDashboardScan.Click += delegate { RefreshPrinters(); Navigate("printers"); };
            _btnPrinterRefresh.Click += delegate { RefreshPrinters(); };
            // The async handler keeps the window responsive during the scan.
            // ScanNetworkPrintersAsync catches its own exceptions and disables the button so scans
            // can't overlap.
            _btnPrinterNetworkScan.Click += async delegate { await ScanNetworkPrintersAsync(); };
            _btnPrinterAddWindows.Click += delegate { AddSelectedNetworkPrinterToWindows(); };
            _btnPrinterTest.Click += delegate { TestSelectedPrinter(); };

            _btnRouteAdd.Click += delegate { EditRoute(null); };
            _btnRouteEdit.Click += delegate { EditSelectedRoute(); };
            _btnRouteDelete.Click += delegate { DeleteSelectedRoute(); };
            _btnRouteTest.Click += delegate { TestSelectedRoute(); };
            // A double-click edits whichever row is current, the same as the Edit button.
            _gridRoutes.CellDoubleClick += delegate { EditSelectedRoute(); };

            _btnHistoryRefresh.Click += delegate { RefreshJobs(); };
            _btnHistoryClear.Click += delegate
            {
                if (MessageBox.Show("Xóa toàn bộ lịch sử lệnh in trên máy này?", "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    _history.Clear();
                    RefreshJobs();
                    RefreshDashboard();
                }
            };

            _btnBrowseLogo.Click += delegate { BrowseLogo(); };
            _btnGenerateKey.Click += delegate { _txtApiKey.Text = GenerateApiKey(); };
            _btnSaveSettings.Click += delegate { SaveSettings(false); };
            _btnRestartAgent.Click += delegate { SaveSettings(true); };
            _btnOpenConfig.Click += delegate { OpenSettingsFolder(); };

            // Both events are marshalled with BeginInvoke so the grids are touched only on the UI
            // thread. The handle and disposal checks keep BeginInvoke from throwing before the
            // window has a handle or after it is gone.
            _history.Changed += delegate
            {
                if (!IsDisposed && IsHandleCreated)
                    BeginInvoke(new MethodInvoker(delegate { RefreshJobs(); RefreshDashboard(); }));
            };
            _api.StateChanged += delegate
            {
                if (!IsDisposed && IsHandleCreated)
                    BeginInvoke(new MethodInvoker(RefreshDashboard));
            };
            FormClosing += OnFormClosing;
            // Minimizing hides the window instead of leaving it on the taskbar; ShowFromTray
            // brings it back.
            Resize += delegate { if (WindowState == FormWindowState.Minimized) HideToTray(); };
        }

        /// <summary>
        /// Once the window is hidden, the tray menu is the way back: open it, rescan printers or
        /// exit. Exit sets _exitRequested like the sidebar button, so the close is not turned back
        /// into a hide.
        /// </summary>
        private void BuildTrayIcon()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Mở Print Agent", null, delegate { ShowFromTray(); });
            menu.Items.Add("Quét máy in", null, delegate { ShowFromTray(); RefreshPrinters(); Navigate("printers"); });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Thoát", null, delegate { _exitRequested = true; Close(); });

            _tray = new NotifyIcon();
            _tray.Text = SafeTrayText(_settings.ApplicationName);
            // Falls back to the stock application icon when ApplyApplicationIcon could not set
            // one.
            _tray.Icon = Icon ?? SystemIcons.Application;
            _tray.Visible = true;
            _tray.ContextMenuStrip = menu;
            _tray.DoubleClick += delegate { ShowFromTray(); };
        }

        /// <summary>
        /// In .NET Framework, NotifyIcon text is limited to 63 characters and setting a longer
        /// value throws, so names are cut: an 80-character name keeps its first 63 characters. A
        /// null or blank name gets a fixed label instead.
        /// </summary>
        private static string SafeTrayText(string text)
        {
            string value = string.IsNullOrWhiteSpace(text) ? "Web Print Agent" : text;
            return value.Substring(0, Math.Min(63, value.Length));
        }

        /// <summary>
        /// Hides all six pages and clears the sidebar highlight, then shows the page for the key;
        /// any key not listed here, "dashboard" included, lands on the dashboard. Each page reloads
        /// its data on entry. The settings page reloads its controls from _settings, so unsaved
        /// edits there are discarded when the user comes back to it.
        /// </summary>
        private void Navigate(string key)
        {
            if (!_runtimeInitialized)
                return;

            _pageDashboard.Visible = false;
            _pagePrinters.Visible = false;
            _pageRouting.Visible = false;
            _pageHistory.Visible = false;
            _pageSettings.Visible = false;
            _pageAbout.Visible = false;
            SetNavActive(null);

            switch (key)
            {
                case "printers":
                    _pagePrinters.Visible = true;
                    _pagePrinters.BringToFront();
                    _lblTitle.Text = "Máy in";
                    _lblSubTitle.Text = "Quét printer queue đã cài và dò máy in WiFi/LAN trong mạng nội bộ.";
                    SetNavActive(_btnNavPrinters);
                    RefreshPrinters();
                    break;
                case "routing":
                    _pageRouting.Visible = true;
                    _pageRouting.BringToFront();
                    _lblTitle.Text = "Định tuyến in";
                    _lblSubTitle.Text = "Map nghiệp vụ từ web sang đúng máy in trên máy người dùng.";
                    SetNavActive(_btnNavRouting);
                    RefreshRoutes();
                    break;
                case "history":
                    _pageHistory.Visible = true;
                    _pageHistory.BringToFront();
                    _lblTitle.Text = "Lịch sử in";
                    _lblSubTitle.Text = "Theo dõi SUCCESS/FAILED và tra soát requestId.";
                    SetNavActive(_btnNavHistory);
                    RefreshJobs();
                    break;
                case "settings":
                    _pageSettings.Visible = true;
                    _pageSettings.BringToFront();
                    _lblTitle.Text = "Cấu hình";
                    _lblSubTitle.Text = "Branding, security, local API và startup.";
                    SetNavActive(_btnNavSettings);
                    LoadSettingsControls();
                    break;
                case "about":
                    _pageAbout.Visible = true;
                    _pageAbout.BringToFront();
                    _lblTitle.Text = "Thông tin";
                    _lblSubTitle.Text = "Thông tin phiên bản và kiến trúc local print agent.";
                    SetNavActive(_btnNavAbout);
                    RefreshAbout();
                    break;
                default:
                    _pageDashboard.Visible = true;
                    _pageDashboard.BringToFront();
                    _lblTitle.Text = "Tổng quan";
                    _lblSubTitle.Text = "Trạng thái hoạt động của Web Print Agent trên máy hiện tại.";
                    SetNavActive(_btnNavDashboard);
                    RefreshDashboard();
                    break;
            }
        }

        /// <summary>
        /// Passing null, as Navigate does first, paints every nav button inactive. The button that
        /// equals the argument by reference gets the active colour.
        /// </summary>
        private void SetNavActive(Button active)
        {
            Button[] all = new Button[] { _btnNavDashboard, _btnNavPrinters, _btnNavRouting, _btnNavHistory, _btnNavSettings, _btnNavAbout };
            foreach (Button b in all)
            {
                b.BackColor = (b == active) ? Theme.SidebarActive : Theme.Sidebar;
                b.ForeColor = Color.White;
            }
        }

        /// <summary>
        /// Resets to the initials badge first, so a failure below leaves the initials showing. The
        /// previous image is disposed before it is replaced. Image.FromFile keeps the file locked
        /// while the image lives, so the logo is copied into a new Bitmap and the loaded image
        /// disposed at once, leaving the file free. A missing path or an unreadable file keeps the
        /// badge.
        /// </summary>
        private void ApplyBranding()
        {
            Text = _settings.ApplicationName;
            _lblBrandName.Text = _settings.ApplicationName;
            _lblCompany.Text = _settings.CompanyName;
            _brandFallback.Text = GetInitials(_settings.ApplicationName);
            _brandFallback.Visible = true;
            _brandLogo.Visible = false;

            if (_brandLogo.Image != null)
            {
                Image old = _brandLogo.Image;
                _brandLogo.Image = null;
                old.Dispose();
            }

            if (!string.IsNullOrWhiteSpace(_settings.LogoPath) && System.IO.File.Exists(_settings.LogoPath))
            {
                try
                {
                    using (Image img = Image.FromFile(_settings.LogoPath))
                    {
                        _brandLogo.Image = new Bitmap(img);
                    }
                    _brandLogo.Visible = true;
                    _brandFallback.Visible = false;
                }
                catch
                {
                    // Logo error should not stop the print agent.
                }
            }

            // Keeps the tray tooltip in step with a renamed application after SaveSettings; the
            // null check covers calls made before BuildTrayIcon.
            if (_tray != null)
                _tray.Text = SafeTrayText(_settings.ApplicationName);

            RefreshAbout();
        }

        /// <summary>
        /// Splits on spaces, hyphens and underscores, drops empty pieces, and upper-cases the first
        /// letter of at most two pieces: "web-print agent" gives "WP" and "Printer" gives "P".
        /// Null, empty or separator-only text yields no letters and falls back to "WP".
        /// </summary>
        private static string GetInitials(string text)
        {
            string[] parts = (text ?? "WP").Split(new char[] { ' ', '-', '_' }, StringSplitOptions.RemoveEmptyEntries);
            string result = string.Concat(parts.Take(2).Select(x => char.ToUpperInvariant(x[0])));
            return string.IsNullOrWhiteSpace(result) ? "WP" : result;
        }

        /// <summary>
        /// Rebuilds the About text each time, so the port in the health URL follows the saved
        /// LocalPort.
        /// </summary>
        private void RefreshAbout()
        {
            if (_settings == null)
                return;

            _lblAboutTitle.Text = _settings.ApplicationName;
            _lblAboutCompany.Text = _settings.CompanyName;
            _lblAboutBody.Text =
                "Web Print Agent là ứng dụng Windows trung gian giữa phần mềm chạy trên trình duyệt và hệ thống máy in của người dùng.\r\n\r\n" +
                "• Local API chỉ lắng nghe trên 127.0.0.1, không mở ra LAN.\r\n" +
                "• Web gửi RouteCode/PrinterType thay vì phụ thuộc tên máy in vật lý.\r\n" +
                "• Hỗ trợ TEXT, HTML, IMAGE, PDF và RAW print.\r\n" +
                "• Có quét WiFi/LAN thủ công qua RAW 9100, IPP 631 và LPR 515.\r\n" +
                "• Có Origin allowlist, API key và chống lặp requestId.\r\n" +
                "• Target .NET Framework 4.6.2, không yêu cầu .NET 6/8 runtime.\r\n\r\n" +
                "Local API: http://127.0.0.1:" + _settings.LocalPort + "/api/health";
        }

        /// <summary>
        /// Refreshes the printer, route and job grids and then the dashboard. RefreshPrinters and
        /// RefreshRoutes each refresh the dashboard too, so it is rebuilt several times per call.
        /// </summary>
        private void RefreshAll()
        {
            if (!_runtimeInitialized)
                return;
            RefreshPrinters();
            RefreshRoutes();
            RefreshJobs();
            RefreshDashboard();
        }

        /// <summary>
        /// Needs the API as well as the settings, because the status card reads IsRunning. The
        /// counts are printers whose IsReady is true, enabled routes, and jobs whose Status is
        /// exactly "SUCCESS" and whose CreatedAt date equals DateTime.Today. The recent grid takes
        /// the first ten jobs in the order GetAll returns them. Any exception is swallowed, leaving
        /// the previous values on screen.
        /// </summary>
        private void RefreshDashboard()
        {
            if (!_runtimeInitialized || _settings == null || _api == null)
                return;

            try
            {
                List<PrinterInfo> printers = _printerDiscovery.GetPrinters(_settings.ShowVirtualPrinters);
                List<PrintJob> jobs = _history.GetAll();

                _lblAgentStatus.Text = _api.IsRunning ? "Running" : "Stopped";
                _lblAgentStatus.ForeColor = _api.IsRunning ? Color.FromArgb(22, 163, 74) : Color.FromArgb(220, 38, 38);
                _lblPrinterCount.Text = printers.Count(x => x.IsReady).ToString();
                _lblRouteCount.Text = _settings.Routes.Count(x => x.IsEnabled).ToString();
                _lblSuccessCount.Text = jobs.Count(x => x.CreatedAt.Date == DateTime.Today && x.Status == "SUCCESS").ToString();
                _lblApiAddress.Text = "127.0.0.1:" + _settings.LocalPort + (_api.IsRunning ? "  •  ONLINE" : "  •  OFFLINE");
                // Setting DataSource to null first makes the grid drop its old rows before binding
                // the new list.
                _gridRecent.DataSource = null;
                _gridRecent.DataSource = jobs.Take(10).ToList();
            }
            catch
            {
                // Dashboard refresh must never crash UI.
            }
        }

        private void RefreshPrinters()
        {
            if (!_runtimeInitialized)
                return;

            try
            {
                List<PrinterInfo> printers = _printerDiscovery.GetPrinters(_settings.ShowVirtualPrinters);
                List<PrinterInfo> combined = new List<PrinterInfo>();
                combined.AddRange(printers);
                foreach (PrinterInfo discovered in _networkDiscoveredPrinters)
                {
                    bool alreadyInstalled = printers.Any(x =>
                        (!string.IsNullOrWhiteSpace(discovered.IpAddress) && string.Equals(x.IpAddress, discovered.IpAddress, StringComparison.OrdinalIgnoreCase)) ||
                        string.Equals(x.Name, discovered.Name, StringComparison.OrdinalIgnoreCase));
                    if (!alreadyInstalled)
                        combined.Add(discovered);
                }

                _gridPrinters.DataSource = null;
                _gridPrinters.DataSource = combined;
                RefreshDashboard();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Không thể quét máy in", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Disables the button and shows a wait cursor during the scan; finally restores both even
        /// on error. The await resumes on the UI thread, so the list and grid are updated there.
        /// The scan ranges, per-host timeout and host cap come from settings. The result replaces
        /// the previous scan list, and RefreshPrinters merges it into the grid before the count is
        /// reported.
        /// </summary>
        private async System.Threading.Tasks.Task ScanNetworkPrintersAsync()
        {
            if (!_runtimeInitialized)
                return;

            _btnPrinterNetworkScan.Enabled = false;
            string oldText = _btnPrinterNetworkScan.Text;
            _btnPrinterNetworkScan.Text = "Đang quét...";
            Cursor = Cursors.WaitCursor;

            try
            {
                _networkDiscoveredPrinters = await _printerDiscovery.DiscoverNetworkPrintersAsync(
                    _settings.NetworkScanRanges,
                    _settings.NetworkScanTimeoutMs,
                    _settings.NetworkScanMaxHosts);
                RefreshPrinters();
                if (_networkDiscoveredPrinters.Count == 0)
                {
                    MessageBox.Show(
                        "Không phát hiện printer WiFi/LAN nào qua RAW 9100, IPP 631 hoặc LPR 515.\r\n\r\nNếu máy in ở VLAN/subnet khác, hãy khai báo NetworkScanRanges trong appsettings.json, ví dụ 192.168.10.0/24.\r\nNếu PC và printer cùng WiFi nhưng vẫn không thấy, kiểm tra AP Client Isolation / firewall.",
                        "Quét WiFi / LAN",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(
                        "Phát hiện " + _networkDiscoveredPrinters.Count + " thiết bị có dịch vụ in trên mạng.\r\nThiết bị có Installed = False cần được Add vào Windows trước khi dùng cho routing HTML/PDF/TEXT.",
                        "Quét WiFi / LAN",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Không thể quét WiFi/LAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
                _btnPrinterNetworkScan.Text = oldText;
                _btnPrinterNetworkScan.Enabled = true;
            }
        }

        /// <summary>
        /// Runs its guard checks in order: a row is selected, it has no Windows queue yet, it has
        /// an IP, and its protocol text contains "RAW 9100", because the installer creates RAW port
        /// queues. A device without RAW 9100 is offered the Windows Add Printer wizard instead. At
        /// least one installed driver is needed for the dialog to offer.
        /// </summary>
        private void AddSelectedNetworkPrinterToWindows()
        {
            PrinterInfo printer = SelectedPrinter();
            if (printer == null)
            {
                MessageBox.Show("Hãy chọn một máy in.", "Máy in", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (printer.IsInstalled)
            {
                MessageBox.Show("Máy in này đã có printer queue trong Windows.", "Máy in", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(printer.IpAddress))
            {
                MessageBox.Show("Không xác định được IP của máy in mạng đã chọn.", "Máy in", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Protocols is matched as plain text ignoring case; a null value counts as no RAW
            // support.
            bool supportsRaw = (printer.Protocols ?? string.Empty).IndexOf("RAW 9100", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!supportsRaw)
            {
                DialogResult supportDialog = MessageBox.Show(
                    "Thiết bị này chưa phát hiện RAW/JetDirect 9100. Bản cài tự động hiện tạo Standard TCP/IP Port theo RAW 9100.\r\n\r\nProtocol phát hiện: " + printer.Protocols + "\r\n\r\nMở Windows Add Printer để cài thủ công thiết bị IPP/LPR?",
                    "Protocol chưa hỗ trợ cài tự động",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);
                if (supportDialog == DialogResult.Yes)
                    OpenWindowsAddPrinter();
                return;
            }

            NetworkPrinterInstallService installService = new NetworkPrinterInstallService();
            List<string> drivers = installService.GetInstalledDriverNames();
            if (drivers.Count == 0)
            {
                MessageBox.Show(
                    "Không tìm thấy printer driver nào đã được cài trong Windows.\r\n\r\nHãy cài driver của hãng máy in trước, sau đó quay lại bấm 'Cài vào Windows'.",
                    "Thiếu printer driver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            using (NetworkPrinterInstallDialog dialog = new NetworkPrinterInstallDialog(printer, drivers))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                Cursor = Cursors.WaitCursor;
                try
                {
                    // Cancelled is checked before Success, so a cancelled install shows its
                    // message as information rather than as an error.
                    NetworkPrinterInstallResult result = installService.InstallRawPrinter(dialog.Value);
                    if (result.Cancelled)
                    {
                        MessageBox.Show(result.Message, "Cài máy in", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    if (!result.Success)
                    {
                        MessageBox.Show("Không thể tạo printer queue.\r\n\r\n" + result.Message, "Cài máy in lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Removing by IP drops every scanned entry for that device, even when the new
                    // queue's name differs from the scanned name.
                    _networkDiscoveredPrinters.RemoveAll(x => string.Equals(x.IpAddress, printer.IpAddress, StringComparison.OrdinalIgnoreCase));
                    RefreshPrinters();
                    MessageBox.Show(result.Message + "\r\n\r\nPrinter đã được thêm vào Windows. Bây giờ có thể Test Print và map RouteCode.", "Cài máy in thành công", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Cài máy in lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Opens the Windows printer install wizard through printui. If that can't start, it falls
        /// back to the Printers control panel and reports an error only when both fail.
        /// </summary>
        private static void OpenWindowsAddPrinter()
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "rundll32.exe";
                psi.Arguments = "printui.dll,PrintUIEntry /il";
                psi.UseShellExecute = true;
                System.Diagnostics.Process.Start(psi);
            }
            catch
            {
                try { System.Diagnostics.Process.Start("control.exe", "printers"); }
                catch (Exception ex) { MessageBox.Show(ex.Message, "Không mở được Add Printer", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        /// <summary>
        /// Binds a copy of the list, so adding or removing routes in _settings.Routes doesn't
        /// change the grid's source until the next refresh. The rows still point at the same route
        /// objects, which EditRoute changes in place.
        /// </summary>
        private void RefreshRoutes()
        {
            if (!_runtimeInitialized)
                return;
            _gridRoutes.DataSource = null;
            _gridRoutes.DataSource = _settings.Routes.ToList();
            RefreshDashboard();
        }

        /// <summary>
        /// Fills both the history grid and the dashboard's recent list from one GetAll call so they
        /// match. The dashboard counters are left to RefreshDashboard.
        /// </summary>
        private void RefreshJobs()
        {
            if (!_runtimeInitialized)
                return;
            List<PrintJob> jobs = _history.GetAll();
            _gridJobs.DataSource = null;
            _gridJobs.DataSource = jobs;
            _gridRecent.DataSource = null;
            _gridRecent.DataSource = jobs.Take(10).ToList();
        }

        /// <summary>
        /// Starts the local API and refreshes the dashboard whether it succeeds or not. On failure
        /// the error is shown when asked for or when the window is visible. A restart from the
        /// settings page therefore reports a failure, while the auto-start call made during
        /// construction does not.
        /// </summary>
        private void TryStartAgent(bool showMessage)
        {
            if (!_runtimeInitialized)
                return;

            try
            {
                _api.Start();
                RefreshDashboard();
                if (showMessage)
                    MessageBox.Show("Local Print API đã khởi động tại http://127.0.0.1:" + _settings.LocalPort, "Print Agent", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                RefreshDashboard();
                if (showMessage || Visible)
                    MessageBox.Show("Không thể khởi động Local API.\r\n\r\n" + ex.Message, "Print Agent", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// CurrentRow is null when the grid is empty, and the cast gives null for anything that
        /// isn't a PrinterInfo; callers treat both as no selection.
        /// </summary>
        private PrinterInfo SelectedPrinter()
        {
            return _gridPrinters.CurrentRow == null ? null : _gridPrinters.CurrentRow.DataBoundItem as PrinterInfo;
        }

        /// <summary>
        /// Returns the route object held in _settings.Routes itself, because the grid is bound to a
        /// list of the same references.
        /// </summary>
        private PrinterRoute SelectedRoute()
        {
            return _gridRoutes.CurrentRow == null ? null : _gridRoutes.CurrentRow.DataBoundItem as PrinterRoute;
        }

        /// <summary>
        /// Scanned devices without a Windows queue are rejected first, because the test prints by
        /// queue name. Success is judged only by Status being exactly "SUCCESS".
        /// </summary>
        private void TestSelectedPrinter()
        {
            PrinterInfo printer = SelectedPrinter();
            if (printer == null)
            {
                MessageBox.Show("Hãy chọn một máy in.");
                return;
            }

            if (!printer.IsInstalled)
            {
                MessageBox.Show(
                    "Máy in WiFi/LAN này mới được phát hiện trên mạng nhưng chưa có printer queue trong Windows.\r\n\r\nHãy bấm 'Cài vào Windows', chọn đúng driver, sau đó 'Quét / Làm mới' rồi mới Test Print.",
                    "Máy in chưa được cài",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                PrintJob result = _printService.TestPrintToPrinter(printer.Name);
                MessageBox.Show(
                    result.Message,
                    result.Status == "SUCCESS" ? "Test Print thành công" : "Test Print lỗi",
                    MessageBoxButtons.OK,
                    result.Status == "SUCCESS" ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void EditSelectedRoute()
        {
            PrinterRoute route = SelectedRoute();
            if (route == null)
            {
                MessageBox.Show("Hãy chọn một định tuyến.");
                return;
            }
            EditRoute(route);
        }

        /// <summary>
        /// Handles both adding (null) and editing. The dialog is offered every printer, virtual
        /// ones included, whatever ShowVirtualPrinters says. A new route is rejected if its
        /// RouteCode already exists, ignoring case. An existing route is updated field by field
        /// rather than replaced, so the object held by the grid and _settings.Routes stays the
        /// same. Any new PrinterRoute property must be copied here too, or edits to it are lost.
        /// </summary>
        private void EditRoute(PrinterRoute route)
        {
            List<PrinterInfo> printers = _printerDiscovery.GetPrinters(true);
            using (RouteDialog dialog = new RouteDialog(route, printers))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                PrinterRoute edited = dialog.Value;
                if (route == null)
                {
                    if (_settings.Routes.Any(x => string.Equals(x.RouteCode, edited.RouteCode, StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("RouteCode đã tồn tại.", "Định tuyến", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    _settings.Routes.Add(edited);
                    route = edited;
                }
                else
                {
                    route.RouteCode = edited.RouteCode;
                    route.DisplayName = edited.DisplayName;
                    route.PrinterType = edited.PrinterType;
                    route.WindowsPrinterName = edited.WindowsPrinterName;
                    route.PaperSize = edited.PaperSize;
                    route.PrintPreset = edited.PrintPreset;
                    route.PaperWidthMm = edited.PaperWidthMm;
                    route.ContentWidthMm = edited.ContentWidthMm;
                    route.PaperHeightMm = edited.PaperHeightMm;
                    route.MarginTopMm = edited.MarginTopMm;
                    route.MarginRightMm = edited.MarginRightMm;
                    route.MarginBottomMm = edited.MarginBottomMm;
                    route.MarginLeftMm = edited.MarginLeftMm;
                    route.ScalePercent = edited.ScalePercent;
                    route.Orientation = edited.Orientation;
                    route.AutoHeight = edited.AutoHeight;
                    route.AutoHeightTailMm = edited.AutoHeightTailMm;
                    route.DisableHeaderFooter = edited.DisableHeaderFooter;
                    route.PrintBackground = edited.PrintBackground;
                    route.FitToPage = edited.FitToPage;
                    route.HtmlPrintEngine = edited.HtmlPrintEngine;
                    route.DefaultCopies = edited.DefaultCopies;
                    route.IsDefault = edited.IsDefault;
                    route.IsEnabled = edited.IsEnabled;
                }

                // When the saved route is a default, every other route with the same PrinterType,
                // compared ignoring case, loses its default flag: saving route B as default for
                // "BILL" clears IsDefault on route A of type "bill". A blank type skips this step.
                if (route.IsDefault && !string.IsNullOrWhiteSpace(route.PrinterType))
                {
                    foreach (PrinterRoute r in _settings.Routes.Where(x => x != route && string.Equals(x.PrinterType, route.PrinterType, StringComparison.OrdinalIgnoreCase)))
                        r.IsDefault = false;
                }

                // Saved immediately, so the change survives a restart; the routing service reads
                // the same settings object.
                _settingsStore.Save(_settings);
                RefreshRoutes();
            }
        }

        /// <summary>
        /// Removes every route with the selected RouteCode, ignoring case, not only the selected
        /// row, and then saves.
        /// </summary>
        private void DeleteSelectedRoute()
        {
            PrinterRoute route = SelectedRoute();
            if (route == null)
            {
                MessageBox.Show("Hãy chọn một định tuyến.");
                return;
            }
            if (MessageBox.Show("Xóa route '" + route.RouteCode + "'?", "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            _settings.Routes.RemoveAll(x => string.Equals(x.RouteCode, route.RouteCode, StringComparison.OrdinalIgnoreCase));
            _settingsStore.Save(_settings);
            RefreshRoutes();
        }

        /// <summary>
        /// Any exception from the print service is shown as a failed test instead of escaping the
        /// click handler.
        /// </summary>
        private void TestSelectedRoute()
        {
            PrinterRoute route = SelectedRoute();
            if (route == null)
            {
                MessageBox.Show("Hãy chọn một định tuyến.");
                return;
            }
            Cursor = Cursors.WaitCursor;
            try
            {
                PrintJob result = _printService.TestPrint(route);
                MessageBox.Show(result.Message, result.Status == "SUCCESS" ? "Test Print thành công" : "Test Print lỗi", MessageBoxButtons.OK, result.Status == "SUCCESS" ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Test Print lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// NumericUpDown throws if Value is outside Minimum..Maximum, so stored numbers are
        /// clamped: a saved port of 80 shows as 1024, and a MaxRequestSizeMb of 500 shows as 100.
        /// The next save writes back the clamped value, not the stored one. Origins are shown one
        /// per line.
        /// </summary>
        private void LoadSettingsControls()
        {
            if (!_runtimeInitialized || _settings == null)
                return;
            _txtAppName.Text = _settings.ApplicationName;
            _txtCompany.Text = _settings.CompanyName;
            _txtLogo.Text = _settings.LogoPath;
            _numPort.Value = Math.Max(_numPort.Minimum, Math.Min(_numPort.Maximum, _settings.LocalPort));
            _numMaxMb.Value = Math.Max(_numMaxMb.Minimum, Math.Min(_numMaxMb.Maximum, _settings.MaxRequestSizeMb));
            _txtApiKey.Text = _settings.ApiKey;
            _txtOrigins.Text = string.Join(Environment.NewLine, _settings.AllowedOrigins ?? new List<string>());
            _chkStartup.Checked = _settings.RunAtStartup;
            _chkLogging.Checked = _settings.EnableLogging;
            _chkVirtual.Checked = _settings.ShowVirtualPrinters;
            _chkAutoStart.Checked = _settings.AutoStartAgent;
            _chkBrowserAccess.Checked = _settings.AutoConfigureBrowserAccess;
        }

        /// <summary>
        /// Copies the controls into the shared settings and saves them. It then applies the side
        /// effects in order: startup registration, browser policy, branding, grid refresh and, when
        /// needed, an API restart.
        /// </summary>
        private void SaveSettings(bool restart)
        {
            if (!_runtimeInitialized)
                return;

            // Both checks run on the control values before anything is copied into _settings, so a
            // rejected save leaves the live settings, which the running services read, as they were.
            if (string.IsNullOrWhiteSpace(_txtAppName.Text))
            {
                MessageBox.Show("Tên phần mềm không được để trống.", "Cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(_txtApiKey.Text))
            {
                MessageBox.Show("API Key không được để trống.", "Cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Captured before the overwrite below so a port change can be detected later.
            int oldPort = _settings.LocalPort;
            _settings.ApplicationName = _txtAppName.Text.Trim();
            _settings.CompanyName = _txtCompany.Text.Trim();
            _settings.LogoPath = _txtLogo.Text.Trim();
            _settings.LocalPort = (int)_numPort.Value;
            _settings.MaxRequestSizeMb = (int)_numMaxMb.Value;
            _settings.ApiKey = _txtApiKey.Text.Trim();
            // Each line is trimmed and blank lines are dropped before OriginUtility normalises the
            // list.
            _settings.AllowedOrigins = OriginUtility.NormalizeOriginRules(_txtOrigins.Lines.Select(x => x.Trim()).Where(x => x.Length > 0));
            _settings.RunAtStartup = _chkStartup.Checked;
            _settings.EnableLogging = _chkLogging.Checked;
            _settings.ShowVirtualPrinters = _chkVirtual.Checked;
            _settings.AutoStartAgent = _chkAutoStart.Checked;
            _settings.AutoConfigureBrowserAccess = _chkBrowserAccess.Checked;

            _settingsStore.Save(_settings);
            // Rewrites the box from the normalised list, so the user sees what was actually
            // stored.
            _txtOrigins.Text = string.Join(Environment.NewLine, _settings.AllowedOrigins ?? new List<string>());

            try { StartupManager.SetRunAtStartup(_settings.RunAtStartup); }
            catch { }
            BrowserAccessPolicyResult policyResult = ApplyBrowserAccessPolicy(true);
            ApplyBranding();
            RefreshAll();
            // The API restarts when asked, or when the port changed while it was running; a port
            // change while it is stopped takes effect at the next start. The window is visible
            // here, so TryStartAgent reports a failed restart.
            if (restart || (oldPort != _settings.LocalPort && _api.IsRunning))
            {
                _api.Stop();
                TryStartAgent(false);
            }
            string saveMessage = "Đã lưu cấu hình.";
            // The policy message is added only when the option is on. The icon becomes a warning
            // whenever the policy step failed, even with the option off.
            if (policyResult != null && _settings.AutoConfigureBrowserAccess)
                saveMessage += Environment.NewLine + policyResult.Message;
            MessageBox.Show(
                saveMessage,
                "Print Agent",
                MessageBoxButtons.OK,
                (policyResult == null || policyResult.Success) ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Applies the policy service to the current settings and turns any exception into a failed
        /// result, so callers get a result object unless settings are missing. Logging is optional:
        /// the startup call passes false and SaveSettings passes true.
        /// </summary>
        private BrowserAccessPolicyResult ApplyBrowserAccessPolicy(bool logResult)
        {
            if (_settings == null)
                return null;

            try
            {
                BrowserAccessPolicyResult result = BrowserAccessPolicyService.Apply(_settings);
                if (logResult && _logger != null)
                {
                    if (result.Success)
                        _logger.Info(result.Message);
                    else
                        _logger.Error(result.Message);
                }
                return result;
            }
            catch (Exception ex)
            {
                if (logResult && _logger != null)
                    _logger.Error("Browser policy: " + ex.Message);
                return new BrowserAccessPolicyResult
                {
                    Success = false,
                    Message = "Không thể tự cấu hình quyền trình duyệt: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Only fills the path box; the logo is loaded and shown after the next save, through
        /// ApplyBranding.
        /// </summary>
        private void BrowseLogo()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.ico|All files|*.*";
                dialog.Title = "Chọn logo doanh nghiệp";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _txtLogo.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Asks Explorer to open the folder with the settings file selected; if that can't start,
        /// it opens the containing folder instead.
        /// </summary>
        private void OpenSettingsFolder()
        {
            try
            {
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + _settingsStore.SettingsFilePath + "\"");
            }
            catch
            {
                string dir = System.IO.Path.GetDirectoryName(_settingsStore.SettingsFilePath);
                if (!string.IsNullOrWhiteSpace(dir))
                    System.Diagnostics.Process.Start("explorer.exe", dir);
            }
        }

        /// <summary>
        /// Draws 32 bytes from the cryptographic generator and encodes them as URL-safe Base64. 32
        /// bytes encode to 44 characters ending in one '=', which is trimmed, leaving a
        /// 43-character key of letters, digits, '-' and '_'.
        /// </summary>
        private static string GenerateApiKey()
        {
            byte[] bytes = new byte[32];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Hides rather than closes, so the API and the tray icon keep running; the balloon tells
        /// the user where the window went.
        /// </summary>
        private void HideToTray()
        {
            Hide();
            if (_tray != null)
                _tray.ShowBalloonTip(1500, _settings.ApplicationName, "Print Agent vẫn đang chạy dưới system tray.", ToolTipIcon.Info);
        }

        /// <summary>
        /// Show makes the form visible again, restoring WindowState undoes the minimize that hid
        /// it, and Activate brings it to the front.
        /// </summary>
        private void ShowFromTray()
        {
            base.Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// A title-bar close without an exit request is cancelled and turned into a hide. Requested
        /// exits and closes for other reasons, such as Windows shutting down, go ahead: the API is
        /// disposed, ignoring errors, and the tray icon is hidden and disposed so no stale icon
        /// stays in the notification area. In the designer nothing was created, so it returns at
        /// once.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_runtimeInitialized)
                return;

            if (!_exitRequested && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                HideToTray();
                return;
            }

            try { if (_api != null) _api.Dispose(); } catch { }
            if (_tray != null)
            {
                _tray.Visible = false;
                _tray.Dispose();
                _tray = null;
            }
        }

        /// <summary>
        /// Disposes the designer container; the tray icon and the API are released in
        /// OnFormClosing, not here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the whole layout in code. In WinForms, controls added later are docked first, so
        /// each Fill panel is added before the Top or Left panels around it: _mainPanel before
        /// _sidebar, _contentHost before _headerPanel, and each section before its action bar. The
        /// grids use fixed columns bound by DataPropertyName to model property names, so renaming a
        /// model property needs the matching string changed. A top padding of 76 leaves room for
        /// the titles above each grid. The port box's 1024–65535 range is what LoadSettingsControls
        /// clamps to.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _sidebar = new Panel();
            _brandPanel = new Panel();
            _brandLogo = new PictureBox();
            _brandFallback = new Label();
            _lblBrandName = new Label();
            _lblCompany = new Label();
            _btnNavDashboard = new Button();
            _btnNavPrinters = new Button();
            _btnNavRouting = new Button();
            _btnNavHistory = new Button();
            _btnNavSettings = new Button();
            _btnNavAbout = new Button();
            _btnExit = new Button();
            _mainPanel = new Panel();
            _headerPanel = new Panel();
            _lblTitle = new Label();
            _lblSubTitle = new Label();
            _lblApiAddress = new Label();
            _contentHost = new Panel();
            _pageDashboard = new Panel();
            _dashboardCards = new TableLayoutPanel();
            _cardAgent = new Panel();
            _cardPrinters = new Panel();
            _cardRoutes = new Panel();
            _cardSuccess = new Panel();
            _lblCardAgentCaption = new Label();
            _lblAgentStatus = new Label();
            _lblCardAgentNote = new Label();
            _lblCardPrinterCaption = new Label();
            _lblPrinterCount = new Label();
            _lblCardPrinterNote = new Label();
            _lblCardRouteCaption = new Label();
            _lblRouteCount = new Label();
            _lblCardRouteNote = new Label();
            _lblCardSuccessCaption = new Label();
            _lblSuccessCount = new Label();
            _lblCardSuccessNote = new Label();
            _dashboardActions = new FlowLayoutPanel();
            _btnStartAgent = new Button();
            _btnStopAgent = new Button();
            _btnDashboardScan = new Button();
            _recentSection = new Panel();
            _lblRecentTitle = new Label();
            _lblRecentSub = new Label();
            _gridRecent = new DataGridView();
            _pagePrinters = new Panel();
            _printerActions = new FlowLayoutPanel();
            _btnPrinterRefresh = new Button();
            _btnPrinterNetworkScan = new Button();
            _btnPrinterAddWindows = new Button();
            _btnPrinterTest = new Button();
            _printerSection = new Panel();
            _lblPrinterSectionTitle = new Label();
            _lblPrinterSectionSub = new Label();
            _gridPrinters = new DataGridView();
            _pageRouting = new Panel();
            _routeActions = new FlowLayoutPanel();
            _btnRouteAdd = new Button();
            _btnRouteEdit = new Button();
            _btnRouteDelete = new Button();
            _btnRouteTest = new Button();
            _routeSection = new Panel();
            _lblRouteSectionTitle = new Label();
            _lblRouteSectionSub = new Label();
            _gridRoutes = new DataGridView();
            _pageHistory = new Panel();
            _historyActions = new FlowLayoutPanel();
            _btnHistoryRefresh = new Button();
            _btnHistoryClear = new Button();
            _historySection = new Panel();
            _lblHistorySectionTitle = new Label();
            _lblHistorySectionSub = new Label();
            _gridJobs = new DataGridView();
            _pageSettings = new Panel();
            _settingsCard = new Panel();
            _lblSettingsTitle = new Label();
            _lblSettingsSub = new Label();
            _lblAppNameField = new Label();
            _lblCompanyField = new Label();
            _lblLogoField = new Label();
            _lblPortField = new Label();
            _lblMaxMbField = new Label();
            _lblApiKeyField = new Label();
            _lblOriginsField = new Label();
            _txtAppName = new TextBox();
            _txtCompany = new TextBox();
            _txtLogo = new TextBox();
            _numPort = new NumericUpDown();
            _numMaxMb = new NumericUpDown();
            _txtApiKey = new TextBox();
            _txtOrigins = new TextBox();
            _chkStartup = new CheckBox();
            _chkAutoStart = new CheckBox();
            _chkLogging = new CheckBox();
            _chkVirtual = new CheckBox();
            _chkBrowserAccess = new CheckBox();
            _btnBrowseLogo = new Button();
            _btnGenerateKey = new Button();
            _btnSaveSettings = new Button();
            _btnRestartAgent = new Button();
            _btnOpenConfig = new Button();
            _pageAbout = new Panel();
            _aboutCard = new Panel();
            _lblAboutTitle = new Label();
            _lblAboutCompany = new Label();
            _lblAboutBody = new Label();
            _colRecentCreatedAt = new DataGridViewTextBoxColumn();
            _colRecentRequestId = new DataGridViewTextBoxColumn();
            _colRecentRouteCode = new DataGridViewTextBoxColumn();
            _colRecentPrinterName = new DataGridViewTextBoxColumn();
            _colRecentDocumentType = new DataGridViewTextBoxColumn();
            _colRecentStatus = new DataGridViewTextBoxColumn();
            _colRecentMessage = new DataGridViewTextBoxColumn();
            _colJobCreatedAt = new DataGridViewTextBoxColumn();
            _colJobRequestId = new DataGridViewTextBoxColumn();
            _colJobRouteCode = new DataGridViewTextBoxColumn();
            _colJobPrinterName = new DataGridViewTextBoxColumn();
            _colJobDocumentType = new DataGridViewTextBoxColumn();
            _colJobStatus = new DataGridViewTextBoxColumn();
            _colJobMessage = new DataGridViewTextBoxColumn();
            _colPrinterName = new DataGridViewTextBoxColumn();
            _colPrinterStatus = new DataGridViewTextBoxColumn();
            _colPrinterPort = new DataGridViewTextBoxColumn();
            _colPrinterDriver = new DataGridViewTextBoxColumn();
            _colPrinterIp = new DataGridViewTextBoxColumn();
            _colPrinterProtocols = new DataGridViewTextBoxColumn();
            _colPrinterInstalled = new DataGridViewCheckBoxColumn();
            _colPrinterNetwork = new DataGridViewCheckBoxColumn();
            _colPrinterDefault = new DataGridViewCheckBoxColumn();
            _colRouteRouteCode = new DataGridViewTextBoxColumn();
            _colRouteDisplayName = new DataGridViewTextBoxColumn();
            _colRoutePrinterType = new DataGridViewTextBoxColumn();
            _colRouteWindowsPrinter = new DataGridViewTextBoxColumn();
            _colRoutePaperSize = new DataGridViewTextBoxColumn();
            _colRouteCopies = new DataGridViewTextBoxColumn();
            _colRouteDefault = new DataGridViewCheckBoxColumn();
            _colRouteEnabled = new DataGridViewCheckBoxColumn();
            ((ISupportInitialize)_brandLogo).BeginInit();
            ((ISupportInitialize)_gridRecent).BeginInit();
            ((ISupportInitialize)_gridPrinters).BeginInit();
            ((ISupportInitialize)_gridRoutes).BeginInit();
            ((ISupportInitialize)_gridJobs).BeginInit();
            ((ISupportInitialize)_numPort).BeginInit();
            ((ISupportInitialize)_numMaxMb).BeginInit();
            SuspendLayout();

            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(245, 247, 250);
            ClientSize = new Size(1280, 790);
            Font = new Font("Segoe UI", 9F);
            MinimumSize = new Size(1100, 700);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Enterprise Web Print Agent";

            // Sidebar
            _sidebar.BackColor = Color.FromArgb(6, 78, 59);
            _sidebar.Dock = DockStyle.Left;
            _sidebar.Size = new Size(238, 790);
            _sidebar.Name = "_sidebar";

            _brandPanel.Dock = DockStyle.Top;
            _brandPanel.Height = 118;
            _brandPanel.BackColor = Color.FromArgb(6, 78, 59);

            _brandLogo.Location = new Point(18, 20);
            _brandLogo.Size = new Size(48, 48);
            _brandLogo.SizeMode = PictureBoxSizeMode.Zoom;
            _brandLogo.Visible = false;

            _brandFallback.Location = new Point(18, 20);
            _brandFallback.Size = new Size(48, 48);
            _brandFallback.BackColor = Color.FromArgb(16, 185, 129);
            _brandFallback.ForeColor = Color.White;
            _brandFallback.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold);
            _brandFallback.Text = "WP";
            _brandFallback.TextAlign = ContentAlignment.MiddleCenter;

            _lblBrandName.Location = new Point(78, 21);
            _lblBrandName.Size = new Size(145, 36);
            _lblBrandName.Font = new Font("Segoe UI Semibold", 10.5F, FontStyle.Bold);
            _lblBrandName.ForeColor = Color.White;
            _lblBrandName.Text = "Enterprise Web Print Agent";
            _lblBrandName.AutoEllipsis = true;

            _lblCompany.Location = new Point(78, 59);
            _lblCompany.Size = new Size(145, 24);
            _lblCompany.ForeColor = Color.FromArgb(209, 250, 229);
            _lblCompany.Text = "YOUR COMPANY";
            _lblCompany.AutoEllipsis = true;

            _brandPanel.Controls.Add(_brandLogo);
            _brandPanel.Controls.Add(_brandFallback);
            _brandPanel.Controls.Add(_lblBrandName);
            _brandPanel.Controls.Add(_lblCompany);

            _btnNavDashboard.Location = new Point(10, 130);
            _btnNavDashboard.Size = new Size(218, 46);
            _btnNavDashboard.FlatStyle = FlatStyle.Flat;
            _btnNavDashboard.BackColor = Color.FromArgb(6, 78, 59);
            _btnNavDashboard.ForeColor = Color.White;
            _btnNavDashboard.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            _btnNavDashboard.Text = "  Tổng quan";
            _btnNavDashboard.TextAlign = ContentAlignment.MiddleLeft;
            _btnNavDashboard.Cursor = Cursors.Hand;
            _btnNavDashboard.FlatAppearance.BorderSize = 0;
            _btnNavDashboard.FlatAppearance.MouseOverBackColor = Color.FromArgb(6, 95, 70);
            _btnNavDashboard.FlatAppearance.MouseDownBackColor = Color.FromArgb(5, 150, 105);

            _btnNavPrinters.Location = new Point(10, 180);
            _btnNavPrinters.Size = new Size(218, 46);
            _btnNavPrinters.FlatStyle = FlatStyle.Flat;
            _btnNavPrinters.BackColor = Color.FromArgb(6, 78, 59);
            _btnNavPrinters.ForeColor = Color.White;
            _btnNavPrinters.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            _btnNavPrinters.Text = "  Máy in";
            _btnNavPrinters.TextAlign = ContentAlignment.MiddleLeft;
            _btnNavPrinters.Cursor = Cursors.Hand;
            _btnNavPrinters.FlatAppearance.BorderSize = 0;
            _btnNavPrinters.FlatAppearance.MouseOverBackColor = Color.FromArgb(6, 95, 70);
            _btnNavPrinters.FlatAppearance.MouseDownBackColor = Color.FromArgb(5, 150, 105);

            _btnNavRouting.Location = new Point(10, 230);
            _btnNavRouting.Size = new Size(218, 46);
            _btnNavRouting.FlatStyle = FlatStyle.Flat;
            _btnNavRouting.BackColor = Color.FromArgb(6, 78, 59);
            _btnNavRouting.ForeColor = Color.White;
            _btnNavRouting.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            _btnNavRouting.Text = "  Định tuyến in";
            _btnNavRouting.TextAlign = ContentAlignment.MiddleLeft;
            _btnNavRouting.Cursor = Cursors.Hand;
            _btnNavRouting.FlatAppearance.BorderSize = 0;
            _btnNavRouting.FlatAppearance.MouseOverBackColor = Color.FromArgb(6, 95, 70);
            _btnNavRouting.FlatAppearance.MouseDownBackColor = Color.FromArgb(5, 150, 105);

            _btnNavHistory.Location = new Point(10, 280);
            _btnNavHistory.Size = new Size(218, 46);
            _btnNavHistory.FlatStyle = FlatStyle.Flat;
            _btnNavHistory.BackColor = Color.FromArgb(6, 78, 59);
            _btnNavHistory.ForeColor = Color.White;
            _btnNavHistory.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            _btnNavHistory.Text = "  Lịch sử in";
            _btnNavHistory.TextAlign = ContentAlignment.MiddleLeft;
            _btnNavHistory.Cursor = Cursors.Hand;
            _btnNavHistory.FlatAppearance.BorderSize = 0;
            _btnNavHistory.FlatAppearance.MouseOverBackColor = Color.FromArgb(6, 95, 70);
            _btnNavHistory.FlatAppearance.MouseDownBackColor = Color.FromArgb(5, 150, 105);

            _btnNavSettings.Location = new Point(10, 330);
            _btnNavSettings.Size = new Size(218, 46);
            _btnNavSettings.FlatStyle = FlatStyle.Flat;
            _btnNavSettings.BackColor = Color.FromArgb(6, 78, 59);
            _btnNavSettings.ForeColor = Color.White;
            _btnNavSettings.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            _btnNavSettings.Text = "  Cấu hình";
            _btnNavSettings.TextAlign = ContentAlignment.MiddleLeft;
            _btnNavSettings.Cursor = Cursors.Hand;
            _btnNavSettings.FlatAppearance.BorderSize = 0;
            _btnNavSettings.FlatAppearance.MouseOverBackColor = Color.FromArgb(6, 95, 70);
            _btnNavSettings.FlatAppearance.MouseDownBackColor = Color.FromArgb(5, 150, 105);

            _btnNavAbout.Location = new Point(10, 380);
            _btnNavAbout.Size = new Size(218, 46);
            _btnNavAbout.FlatStyle = FlatStyle.Flat;
            _btnNavAbout.BackColor = Color.FromArgb(6, 78, 59);
            _btnNavAbout.ForeColor = Color.White;
            _btnNavAbout.Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold);
            _btnNavAbout.Text = "  Thông tin";
            _btnNavAbout.TextAlign = ContentAlignment.MiddleLeft;
            _btnNavAbout.Cursor = Cursors.Hand;
            _btnNavAbout.FlatAppearance.BorderSize = 0;
            _btnNavAbout.FlatAppearance.MouseOverBackColor = Color.FromArgb(6, 95, 70);
            _btnNavAbout.FlatAppearance.MouseDownBackColor = Color.FromArgb(5, 150, 105);

            _btnExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _btnExit.Location = new Point(15, 727);
            _btnExit.Size = new Size(208, 42);
            _btnExit.FlatStyle = FlatStyle.Flat;
            _btnExit.FlatAppearance.BorderColor = Color.FromArgb(5, 112, 82);
            _btnExit.BackColor = Color.FromArgb(4, 70, 55);
            _btnExit.ForeColor = Color.FromArgb(236, 253, 245);
            _btnExit.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnExit.Text = "Thoát Print Agent";
            _btnExit.FlatAppearance.MouseOverBackColor = Color.FromArgb(5, 112, 82);
            _btnExit.FlatAppearance.MouseDownBackColor = Color.FromArgb(4, 120, 87);
            _btnExit.Cursor = Cursors.Hand;

            _sidebar.Controls.Add(_btnExit);
            _sidebar.Controls.Add(_btnNavAbout);
            _sidebar.Controls.Add(_btnNavSettings);
            _sidebar.Controls.Add(_btnNavHistory);
            _sidebar.Controls.Add(_btnNavRouting);
            _sidebar.Controls.Add(_btnNavPrinters);
            _sidebar.Controls.Add(_btnNavDashboard);
            _sidebar.Controls.Add(_brandPanel);

            // Header
            _mainPanel.Dock = DockStyle.Fill;
            _mainPanel.BackColor = Color.FromArgb(245, 247, 250);

            _headerPanel.Dock = DockStyle.Top;
            _headerPanel.Height = 88;
            _headerPanel.BackColor = Color.White;

            _lblTitle.Location = new Point(30, 16);
            _lblTitle.AutoSize = true;
            _lblTitle.Font = new Font("Segoe UI Semibold", 18F, FontStyle.Bold);
            _lblTitle.ForeColor = Color.FromArgb(6, 78, 59);
            _lblTitle.Text = "Tổng quan";

            _lblSubTitle.Location = new Point(32, 54);
            _lblSubTitle.AutoSize = true;
            _lblSubTitle.ForeColor = Color.FromArgb(107, 114, 128);
            _lblSubTitle.Text = "Trạng thái hoạt động của Web Print Agent trên máy hiện tại.";

            _lblApiAddress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _lblApiAddress.Location = new Point(710, 22);
            _lblApiAddress.Size = new Size(300, 42);
            _lblApiAddress.TextAlign = ContentAlignment.MiddleRight;
            _lblApiAddress.Font = new Font("Consolas", 9F);
            _lblApiAddress.ForeColor = Color.FromArgb(107, 114, 128);
            _lblApiAddress.Text = "127.0.0.1:18181  •  OFFLINE";

            _headerPanel.Controls.Add(_lblTitle);
            _headerPanel.Controls.Add(_lblSubTitle);
            _headerPanel.Controls.Add(_lblApiAddress);

            _contentHost.Dock = DockStyle.Fill;
            _contentHost.BackColor = Color.FromArgb(245, 247, 250);
            _contentHost.Padding = new Padding(26);

            // Dashboard page
            _pageDashboard.Dock = DockStyle.Fill;
            _pageDashboard.BackColor = Color.FromArgb(245, 247, 250);

            _dashboardCards.Dock = DockStyle.Top;
            _dashboardCards.Height = 128;
            _dashboardCards.ColumnCount = 4;
            _dashboardCards.RowCount = 1;
            _dashboardCards.Padding = new Padding(0, 0, 0, 14);
            _dashboardCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            _dashboardCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            _dashboardCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            _dashboardCards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));

            _cardAgent.Dock = DockStyle.Fill;
            _cardAgent.BackColor = Color.White;
            _cardAgent.Margin = new Padding(0, 0, 7, 0);
            _cardAgent.Padding = new Padding(18);
            _lblCardAgentCaption.Dock = DockStyle.Top;
            _lblCardAgentCaption.Height = 22;
            _lblCardAgentCaption.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardAgentCaption.Font = new Font("Segoe UI Semibold", 8F, FontStyle.Bold);
            _lblCardAgentCaption.Text = "TRẠNG THÁI AGENT";
            _lblAgentStatus.Dock = DockStyle.Top;
            _lblAgentStatus.Height = 42;
            _lblAgentStatus.ForeColor = Color.FromArgb(6, 78, 59);
            _lblAgentStatus.Font = new Font("Segoe UI Semibold", 19F, FontStyle.Bold);
            _lblAgentStatus.Text = "Stopped";
            _lblCardAgentNote.Dock = DockStyle.Top;
            _lblCardAgentNote.Height = 20;
            _lblCardAgentNote.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardAgentNote.Font = new Font("Segoe UI", 8F);
            _lblCardAgentNote.Text = "Local API";
            _cardAgent.Controls.Add(_lblCardAgentNote);
            _cardAgent.Controls.Add(_lblAgentStatus);
            _cardAgent.Controls.Add(_lblCardAgentCaption);
            _dashboardCards.Controls.Add(_cardAgent, 0, 0);

            _cardPrinters.Dock = DockStyle.Fill;
            _cardPrinters.BackColor = Color.White;
            _cardPrinters.Margin = new Padding(7, 0, 7, 0);
            _cardPrinters.Padding = new Padding(18);
            _lblCardPrinterCaption.Dock = DockStyle.Top;
            _lblCardPrinterCaption.Height = 22;
            _lblCardPrinterCaption.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardPrinterCaption.Font = new Font("Segoe UI Semibold", 8F, FontStyle.Bold);
            _lblCardPrinterCaption.Text = "MÁY IN SẴN SÀNG";
            _lblPrinterCount.Dock = DockStyle.Top;
            _lblPrinterCount.Height = 42;
            _lblPrinterCount.ForeColor = Color.FromArgb(6, 78, 59);
            _lblPrinterCount.Font = new Font("Segoe UI Semibold", 19F, FontStyle.Bold);
            _lblPrinterCount.Text = "0";
            _lblCardPrinterNote.Dock = DockStyle.Top;
            _lblCardPrinterNote.Height = 20;
            _lblCardPrinterNote.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardPrinterNote.Font = new Font("Segoe UI", 8F);
            _lblCardPrinterNote.Text = "Windows printers";
            _cardPrinters.Controls.Add(_lblCardPrinterNote);
            _cardPrinters.Controls.Add(_lblPrinterCount);
            _cardPrinters.Controls.Add(_lblCardPrinterCaption);
            _dashboardCards.Controls.Add(_cardPrinters, 1, 0);

            _cardRoutes.Dock = DockStyle.Fill;
            _cardRoutes.BackColor = Color.White;
            _cardRoutes.Margin = new Padding(7, 0, 7, 0);
            _cardRoutes.Padding = new Padding(18);
            _lblCardRouteCaption.Dock = DockStyle.Top;
            _lblCardRouteCaption.Height = 22;
            _lblCardRouteCaption.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardRouteCaption.Font = new Font("Segoe UI Semibold", 8F, FontStyle.Bold);
            _lblCardRouteCaption.Text = "ĐỊNH TUYẾN";
            _lblRouteCount.Dock = DockStyle.Top;
            _lblRouteCount.Height = 42;
            _lblRouteCount.ForeColor = Color.FromArgb(6, 78, 59);
            _lblRouteCount.Font = new Font("Segoe UI Semibold", 19F, FontStyle.Bold);
            _lblRouteCount.Text = "0";
            _lblCardRouteNote.Dock = DockStyle.Top;
            _lblCardRouteNote.Height = 20;
            _lblCardRouteNote.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardRouteNote.Font = new Font("Segoe UI", 8F);
            _lblCardRouteNote.Text = "Printer routes";
            _cardRoutes.Controls.Add(_lblCardRouteNote);
            _cardRoutes.Controls.Add(_lblRouteCount);
            _cardRoutes.Controls.Add(_lblCardRouteCaption);
            _dashboardCards.Controls.Add(_cardRoutes, 2, 0);

            _cardSuccess.Dock = DockStyle.Fill;
            _cardSuccess.BackColor = Color.White;
            _cardSuccess.Margin = new Padding(7, 0, 0, 0);
            _cardSuccess.Padding = new Padding(18);
            _lblCardSuccessCaption.Dock = DockStyle.Top;
            _lblCardSuccessCaption.Height = 22;
            _lblCardSuccessCaption.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardSuccessCaption.Font = new Font("Segoe UI Semibold", 8F, FontStyle.Bold);
            _lblCardSuccessCaption.Text = "ĐÃ IN HÔM NAY";
            _lblSuccessCount.Dock = DockStyle.Top;
            _lblSuccessCount.Height = 42;
            _lblSuccessCount.ForeColor = Color.FromArgb(6, 78, 59);
            _lblSuccessCount.Font = new Font("Segoe UI Semibold", 19F, FontStyle.Bold);
            _lblSuccessCount.Text = "0";
            _lblCardSuccessNote.Dock = DockStyle.Top;
            _lblCardSuccessNote.Height = 20;
            _lblCardSuccessNote.ForeColor = Color.FromArgb(107, 114, 128);
            _lblCardSuccessNote.Font = new Font("Segoe UI", 8F);
            _lblCardSuccessNote.Text = "Successful jobs";
            _cardSuccess.Controls.Add(_lblCardSuccessNote);
            _cardSuccess.Controls.Add(_lblSuccessCount);
            _cardSuccess.Controls.Add(_lblCardSuccessCaption);
            _dashboardCards.Controls.Add(_cardSuccess, 3, 0);

            _dashboardActions.Dock = DockStyle.Top;
            _dashboardActions.Height = 58;
            _dashboardActions.Padding = new Padding(0, 4, 0, 10);
            _dashboardActions.BackColor = Color.FromArgb(245, 247, 250);
            _dashboardActions.WrapContents = false;

            _btnStartAgent.AutoSize = true;
            _btnStartAgent.Height = 36;
            _btnStartAgent.Margin = new Padding(0, 4, 10, 4);
            _btnStartAgent.Padding = new Padding(14, 0, 14, 0);
            _btnStartAgent.FlatStyle = FlatStyle.Flat;
            _btnStartAgent.BackColor = Color.FromArgb(37, 99, 235);
            _btnStartAgent.ForeColor = Color.White;
            _btnStartAgent.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnStartAgent.Text = "Khởi động Agent";
            _btnStartAgent.Cursor = Cursors.Hand;
            _btnStartAgent.FlatAppearance.BorderColor = Color.FromArgb(37, 99, 235);

            _btnStopAgent.AutoSize = true;
            _btnStopAgent.Height = 36;
            _btnStopAgent.Margin = new Padding(0, 4, 10, 4);
            _btnStopAgent.Padding = new Padding(14, 0, 14, 0);
            _btnStopAgent.FlatStyle = FlatStyle.Flat;
            _btnStopAgent.BackColor = Color.White;
            _btnStopAgent.ForeColor = Color.FromArgb(6, 78, 59);
            _btnStopAgent.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnStopAgent.Text = "Dừng Agent";
            _btnStopAgent.Cursor = Cursors.Hand;
            _btnStopAgent.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _btnDashboardScan.AutoSize = true;
            _btnDashboardScan.Height = 36;
            _btnDashboardScan.Margin = new Padding(0, 4, 10, 4);
            _btnDashboardScan.Padding = new Padding(14, 0, 14, 0);
            _btnDashboardScan.FlatStyle = FlatStyle.Flat;
            _btnDashboardScan.BackColor = Color.White;
            _btnDashboardScan.ForeColor = Color.FromArgb(6, 78, 59);
            _btnDashboardScan.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnDashboardScan.Text = "Quét máy in";
            _btnDashboardScan.Cursor = Cursors.Hand;
            _btnDashboardScan.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _dashboardActions.Controls.Add(_btnStartAgent);
            _dashboardActions.Controls.Add(_btnStopAgent);
            _dashboardActions.Controls.Add(_btnDashboardScan);

            _recentSection.Dock = DockStyle.Fill;
            _recentSection.BackColor = Color.White;
            _recentSection.Padding = new Padding(18, 76, 18, 18);

            _lblRecentTitle.Location = new Point(18, 16);
            _lblRecentTitle.AutoSize = true;
            _lblRecentTitle.Font = new Font("Segoe UI Semibold", 12.5F, FontStyle.Bold);
            _lblRecentTitle.ForeColor = Color.FromArgb(6, 78, 59);
            _lblRecentTitle.Text = "Lệnh in gần đây";

            _lblRecentSub.Location = new Point(20, 45);
            _lblRecentSub.AutoSize = true;
            _lblRecentSub.ForeColor = Color.FromArgb(107, 114, 128);
            _lblRecentSub.Text = "Theo dõi kết quả từ web và test print trên máy client.";

            _recentSection.Controls.Add(_lblRecentTitle);
            _recentSection.Controls.Add(_lblRecentSub);

            _gridRecent.Dock = DockStyle.Fill;
            _gridRecent.BackgroundColor = Color.White;
            _gridRecent.BorderStyle = BorderStyle.None;
            _gridRecent.AllowUserToAddRows = false;
            _gridRecent.AllowUserToDeleteRows = false;
            _gridRecent.ReadOnly = true;
            _gridRecent.RowHeadersVisible = false;
            _gridRecent.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _gridRecent.MultiSelect = false;
            _gridRecent.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _gridRecent.EnableHeadersVisualStyles = false;
            _gridRecent.ColumnHeadersHeight = 38;
            _gridRecent.RowTemplate.Height = 34;
            _gridRecent.GridColor = Color.FromArgb(226, 232, 240);
            _gridRecent.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
            _gridRecent.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(6, 78, 59);
            _gridRecent.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _gridRecent.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            _gridRecent.DefaultCellStyle.SelectionForeColor = Color.FromArgb(6, 78, 59);
            _gridRecent.AutoGenerateColumns = false;

            _colRecentCreatedAt.DataPropertyName = "CreatedAt";
            _colRecentCreatedAt.HeaderText = "Thời gian";
            _colRecentCreatedAt.FillWeight = 90F;
            _colRecentCreatedAt.DefaultCellStyle.Format = "dd/MM/yyyy HH:mm:ss";
            _gridRecent.Columns.Add(_colRecentCreatedAt);
            _colRecentRequestId.DataPropertyName = "RequestId";
            _colRecentRequestId.HeaderText = "Request ID";
            _colRecentRequestId.FillWeight = 110F;
            _gridRecent.Columns.Add(_colRecentRequestId);
            _colRecentRouteCode.DataPropertyName = "RouteCode";
            _colRecentRouteCode.HeaderText = "Route";
            _colRecentRouteCode.FillWeight = 75F;
            _gridRecent.Columns.Add(_colRecentRouteCode);
            _colRecentPrinterName.DataPropertyName = "PrinterName";
            _colRecentPrinterName.HeaderText = "Máy in";
            _colRecentPrinterName.FillWeight = 135F;
            _gridRecent.Columns.Add(_colRecentPrinterName);
            _colRecentDocumentType.DataPropertyName = "DocumentType";
            _colRecentDocumentType.HeaderText = "Loại";
            _colRecentDocumentType.FillWeight = 55F;
            _gridRecent.Columns.Add(_colRecentDocumentType);
            _colRecentStatus.DataPropertyName = "Status";
            _colRecentStatus.HeaderText = "Kết quả";
            _colRecentStatus.FillWeight = 55F;
            _gridRecent.Columns.Add(_colRecentStatus);
            _colRecentMessage.DataPropertyName = "Message";
            _colRecentMessage.HeaderText = "Thông tin";
            _colRecentMessage.FillWeight = 155F;
            _gridRecent.Columns.Add(_colRecentMessage);

            _recentSection.Controls.Add(_gridRecent);
            _gridRecent.BringToFront();

            _pageDashboard.Controls.Add(_recentSection);
            _pageDashboard.Controls.Add(_dashboardActions);
            _pageDashboard.Controls.Add(_dashboardCards);

            // Printers page
            _pagePrinters.Dock = DockStyle.Fill;
            _pagePrinters.BackColor = Color.FromArgb(245, 247, 250);
            _pagePrinters.Visible = false;

            _printerActions.Dock = DockStyle.Top;
            _printerActions.Height = 58;
            _printerActions.Padding = new Padding(0, 4, 0, 10);
            _printerActions.BackColor = Color.FromArgb(245, 247, 250);
            _printerActions.WrapContents = false;

            _btnPrinterRefresh.AutoSize = true;
            _btnPrinterRefresh.Height = 36;
            _btnPrinterRefresh.Margin = new Padding(0, 4, 10, 4);
            _btnPrinterRefresh.Padding = new Padding(14, 0, 14, 0);
            _btnPrinterRefresh.FlatStyle = FlatStyle.Flat;
            _btnPrinterRefresh.BackColor = Color.FromArgb(37, 99, 235);
            _btnPrinterRefresh.ForeColor = Color.White;
            _btnPrinterRefresh.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnPrinterRefresh.Text = "Quét / Làm mới";
            _btnPrinterRefresh.Cursor = Cursors.Hand;
            _btnPrinterRefresh.FlatAppearance.BorderColor = Color.FromArgb(37, 99, 235);

            _btnPrinterNetworkScan.AutoSize = true;
            _btnPrinterNetworkScan.Height = 36;
            _btnPrinterNetworkScan.Margin = new Padding(0, 4, 10, 4);
            _btnPrinterNetworkScan.Padding = new Padding(14, 0, 14, 0);
            _btnPrinterNetworkScan.FlatStyle = FlatStyle.Flat;
            _btnPrinterNetworkScan.BackColor = Color.FromArgb(15, 118, 110);
            _btnPrinterNetworkScan.ForeColor = Color.White;
            _btnPrinterNetworkScan.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnPrinterNetworkScan.Text = "Quét WiFi / LAN";
            _btnPrinterNetworkScan.Cursor = Cursors.Hand;
            _btnPrinterNetworkScan.FlatAppearance.BorderColor = Color.FromArgb(15, 118, 110);

            _btnPrinterAddWindows.AutoSize = true;
            _btnPrinterAddWindows.Height = 36;
            _btnPrinterAddWindows.Margin = new Padding(0, 4, 10, 4);
            _btnPrinterAddWindows.Padding = new Padding(14, 0, 14, 0);
            _btnPrinterAddWindows.FlatStyle = FlatStyle.Flat;
            _btnPrinterAddWindows.BackColor = Color.White;
            _btnPrinterAddWindows.ForeColor = Color.FromArgb(6, 78, 59);
            _btnPrinterAddWindows.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnPrinterAddWindows.Text = "Cài vào Windows";
            _btnPrinterAddWindows.Cursor = Cursors.Hand;
            _btnPrinterAddWindows.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _btnPrinterTest.AutoSize = true;
            _btnPrinterTest.Height = 36;
            _btnPrinterTest.Margin = new Padding(0, 4, 10, 4);
            _btnPrinterTest.Padding = new Padding(14, 0, 14, 0);
            _btnPrinterTest.FlatStyle = FlatStyle.Flat;
            _btnPrinterTest.BackColor = Color.White;
            _btnPrinterTest.ForeColor = Color.FromArgb(6, 78, 59);
            _btnPrinterTest.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnPrinterTest.Text = "Test Print";
            _btnPrinterTest.Cursor = Cursors.Hand;
            _btnPrinterTest.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _printerActions.Controls.Add(_btnPrinterRefresh);
            _printerActions.Controls.Add(_btnPrinterNetworkScan);
            _printerActions.Controls.Add(_btnPrinterAddWindows);
            _printerActions.Controls.Add(_btnPrinterTest);

            _printerSection.Dock = DockStyle.Fill;
            _printerSection.BackColor = Color.White;
            _printerSection.Padding = new Padding(18, 76, 18, 18);

            _lblPrinterSectionTitle.Location = new Point(18, 16);
            _lblPrinterSectionTitle.AutoSize = true;
            _lblPrinterSectionTitle.Font = new Font("Segoe UI Semibold", 12.5F, FontStyle.Bold);
            _lblPrinterSectionTitle.ForeColor = Color.FromArgb(6, 78, 59);
            _lblPrinterSectionTitle.Text = "Máy in Windows & WiFi/LAN";

            _lblPrinterSectionSub.Location = new Point(20, 45);
            _lblPrinterSectionSub.AutoSize = true;
            _lblPrinterSectionSub.ForeColor = Color.FromArgb(107, 114, 128);
            _lblPrinterSectionSub.Text = "Quét queue đã cài và dò printer WiFi/LAN qua RAW 9100, IPP 631, LPR 515. Printer RAW 9100 chưa cài có thể tạo TCP/IP Port + Windows queue trực tiếp tại Agent.";

            _printerSection.Controls.Add(_lblPrinterSectionTitle);
            _printerSection.Controls.Add(_lblPrinterSectionSub);

            _gridPrinters.Dock = DockStyle.Fill;
            _gridPrinters.BackgroundColor = Color.White;
            _gridPrinters.BorderStyle = BorderStyle.None;
            _gridPrinters.AllowUserToAddRows = false;
            _gridPrinters.AllowUserToDeleteRows = false;
            _gridPrinters.ReadOnly = true;
            _gridPrinters.RowHeadersVisible = false;
            _gridPrinters.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _gridPrinters.MultiSelect = false;
            _gridPrinters.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _gridPrinters.EnableHeadersVisualStyles = false;
            _gridPrinters.ColumnHeadersHeight = 38;
            _gridPrinters.RowTemplate.Height = 34;
            _gridPrinters.GridColor = Color.FromArgb(226, 232, 240);
            _gridPrinters.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
            _gridPrinters.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(6, 78, 59);
            _gridPrinters.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _gridPrinters.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            _gridPrinters.DefaultCellStyle.SelectionForeColor = Color.FromArgb(6, 78, 59);
            _gridPrinters.AutoGenerateColumns = false;

            _colPrinterName.DataPropertyName = "Name";
            _colPrinterName.HeaderText = "Tên máy in";
            _colPrinterName.FillWeight = 170F;
            _gridPrinters.Columns.Add(_colPrinterName);
            _colPrinterStatus.DataPropertyName = "Status";
            _colPrinterStatus.HeaderText = "Trạng thái";
            _colPrinterStatus.FillWeight = 70F;
            _gridPrinters.Columns.Add(_colPrinterStatus);
            _colPrinterPort.DataPropertyName = "PortName";
            _colPrinterPort.HeaderText = "Port";
            _colPrinterPort.FillWeight = 85F;
            _gridPrinters.Columns.Add(_colPrinterPort);
            _colPrinterDriver.DataPropertyName = "DriverName";
            _colPrinterDriver.HeaderText = "Driver";
            _colPrinterDriver.FillWeight = 105F;
            _gridPrinters.Columns.Add(_colPrinterDriver);
            _colPrinterIp.DataPropertyName = "IpAddress";
            _colPrinterIp.HeaderText = "IP";
            _colPrinterIp.FillWeight = 72F;
            _gridPrinters.Columns.Add(_colPrinterIp);
            _colPrinterProtocols.DataPropertyName = "Protocols";
            _colPrinterProtocols.HeaderText = "Protocol";
            _colPrinterProtocols.FillWeight = 85F;
            _gridPrinters.Columns.Add(_colPrinterProtocols);
            _colPrinterInstalled.DataPropertyName = "IsInstalled";
            _colPrinterInstalled.HeaderText = "Installed";
            _colPrinterInstalled.FillWeight = 50F;
            _gridPrinters.Columns.Add(_colPrinterInstalled);
            _colPrinterNetwork.DataPropertyName = "IsNetwork";
            _colPrinterNetwork.HeaderText = "Network";
            _colPrinterNetwork.FillWeight = 55F;
            _gridPrinters.Columns.Add(_colPrinterNetwork);
            _colPrinterDefault.DataPropertyName = "IsDefault";
            _colPrinterDefault.HeaderText = "Default";
            _colPrinterDefault.FillWeight = 55F;
            _gridPrinters.Columns.Add(_colPrinterDefault);

            _printerSection.Controls.Add(_gridPrinters);
            _gridPrinters.BringToFront();

            _pagePrinters.Controls.Add(_printerSection);
            _pagePrinters.Controls.Add(_printerActions);

            // Routing page
            _pageRouting.Dock = DockStyle.Fill;
            _pageRouting.BackColor = Color.FromArgb(245, 247, 250);
            _pageRouting.Visible = false;

            _routeActions.Dock = DockStyle.Top;
            _routeActions.Height = 58;
            _routeActions.Padding = new Padding(0, 4, 0, 10);
            _routeActions.BackColor = Color.FromArgb(245, 247, 250);
            _routeActions.WrapContents = false;

            _btnRouteAdd.AutoSize = true;
            _btnRouteAdd.Height = 36;
            _btnRouteAdd.Margin = new Padding(0, 4, 10, 4);
            _btnRouteAdd.Padding = new Padding(14, 0, 14, 0);
            _btnRouteAdd.FlatStyle = FlatStyle.Flat;
            _btnRouteAdd.BackColor = Color.FromArgb(37, 99, 235);
            _btnRouteAdd.ForeColor = Color.White;
            _btnRouteAdd.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnRouteAdd.Text = "Thêm định tuyến";
            _btnRouteAdd.Cursor = Cursors.Hand;
            _btnRouteAdd.FlatAppearance.BorderColor = Color.FromArgb(37, 99, 235);

            _btnRouteEdit.AutoSize = true;
            _btnRouteEdit.Height = 36;
            _btnRouteEdit.Margin = new Padding(0, 4, 10, 4);
            _btnRouteEdit.Padding = new Padding(14, 0, 14, 0);
            _btnRouteEdit.FlatStyle = FlatStyle.Flat;
            _btnRouteEdit.BackColor = Color.White;
            _btnRouteEdit.ForeColor = Color.FromArgb(6, 78, 59);
            _btnRouteEdit.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnRouteEdit.Text = "Sửa";
            _btnRouteEdit.Cursor = Cursors.Hand;
            _btnRouteEdit.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _btnRouteDelete.AutoSize = true;
            _btnRouteDelete.Height = 36;
            _btnRouteDelete.Margin = new Padding(0, 4, 10, 4);
            _btnRouteDelete.Padding = new Padding(14, 0, 14, 0);
            _btnRouteDelete.FlatStyle = FlatStyle.Flat;
            _btnRouteDelete.BackColor = Color.White;
            _btnRouteDelete.ForeColor = Color.FromArgb(6, 78, 59);
            _btnRouteDelete.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnRouteDelete.Text = "Xóa";
            _btnRouteDelete.Cursor = Cursors.Hand;
            _btnRouteDelete.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _btnRouteTest.AutoSize = true;
            _btnRouteTest.Height = 36;
            _btnRouteTest.Margin = new Padding(0, 4, 10, 4);
            _btnRouteTest.Padding = new Padding(14, 0, 14, 0);
            _btnRouteTest.FlatStyle = FlatStyle.Flat;
            _btnRouteTest.BackColor = Color.White;
            _btnRouteTest.ForeColor = Color.FromArgb(6, 78, 59);
            _btnRouteTest.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnRouteTest.Text = "Test Print";
            _btnRouteTest.Cursor = Cursors.Hand;
            _btnRouteTest.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _routeActions.Controls.Add(_btnRouteAdd);
            _routeActions.Controls.Add(_btnRouteEdit);
            _routeActions.Controls.Add(_btnRouteDelete);
            _routeActions.Controls.Add(_btnRouteTest);

            _routeSection.Dock = DockStyle.Fill;
            _routeSection.BackColor = Color.White;
            _routeSection.Padding = new Padding(18, 76, 18, 18);

            _lblRouteSectionTitle.Location = new Point(18, 16);
            _lblRouteSectionTitle.AutoSize = true;
            _lblRouteSectionTitle.Font = new Font("Segoe UI Semibold", 12.5F, FontStyle.Bold);
            _lblRouteSectionTitle.ForeColor = Color.FromArgb(6, 78, 59);
            _lblRouteSectionTitle.Text = "Printer Routing";

            _lblRouteSectionSub.Location = new Point(20, 45);
            _lblRouteSectionSub.AutoSize = true;
            _lblRouteSectionSub.ForeColor = Color.FromArgb(107, 114, 128);
            _lblRouteSectionSub.Text = "Mỗi RouteCode ánh xạ tới máy in + Print Profile riêng (A4, bill 80/58mm, label, custom).";

            _routeSection.Controls.Add(_lblRouteSectionTitle);
            _routeSection.Controls.Add(_lblRouteSectionSub);

            _gridRoutes.Dock = DockStyle.Fill;
            _gridRoutes.BackgroundColor = Color.White;
            _gridRoutes.BorderStyle = BorderStyle.None;
            _gridRoutes.AllowUserToAddRows = false;
            _gridRoutes.AllowUserToDeleteRows = false;
            _gridRoutes.ReadOnly = true;
            _gridRoutes.RowHeadersVisible = false;
            _gridRoutes.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _gridRoutes.MultiSelect = false;
            _gridRoutes.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _gridRoutes.EnableHeadersVisualStyles = false;
            _gridRoutes.ColumnHeadersHeight = 38;
            _gridRoutes.RowTemplate.Height = 34;
            _gridRoutes.GridColor = Color.FromArgb(226, 232, 240);
            _gridRoutes.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
            _gridRoutes.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(6, 78, 59);
            _gridRoutes.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _gridRoutes.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            _gridRoutes.DefaultCellStyle.SelectionForeColor = Color.FromArgb(6, 78, 59);
            _gridRoutes.AutoGenerateColumns = false;

            _colRouteRouteCode.DataPropertyName = "RouteCode";
            _colRouteRouteCode.HeaderText = "Route Code";
            _colRouteRouteCode.FillWeight = 90F;
            _gridRoutes.Columns.Add(_colRouteRouteCode);
            _colRouteDisplayName.DataPropertyName = "DisplayName";
            _colRouteDisplayName.HeaderText = "Nghiệp vụ";
            _colRouteDisplayName.FillWeight = 160F;
            _gridRoutes.Columns.Add(_colRouteDisplayName);
            _colRoutePrinterType.DataPropertyName = "PrinterType";
            _colRoutePrinterType.HeaderText = "Printer Type";
            _colRoutePrinterType.FillWeight = 75F;
            _gridRoutes.Columns.Add(_colRoutePrinterType);
            _colRouteWindowsPrinter.DataPropertyName = "WindowsPrinterName";
            _colRouteWindowsPrinter.HeaderText = "Máy in Windows";
            _colRouteWindowsPrinter.FillWeight = 150F;
            _gridRoutes.Columns.Add(_colRouteWindowsPrinter);
            _colRoutePaperSize.DataPropertyName = "ProfileSummary";
            _colRoutePaperSize.HeaderText = "Print Profile";
            _colRoutePaperSize.FillWeight = 180F;
            _gridRoutes.Columns.Add(_colRoutePaperSize);
            _colRouteCopies.DataPropertyName = "DefaultCopies";
            _colRouteCopies.HeaderText = "Copies";
            _colRouteCopies.FillWeight = 35F;
            _colRouteCopies.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _colRouteCopies.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _gridRoutes.Columns.Add(_colRouteCopies);
            _colRouteDefault.DataPropertyName = "IsDefault";
            _colRouteDefault.HeaderText = "Default";
            _colRouteDefault.FillWeight = 40F;
            _colRouteDefault.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _colRouteDefault.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _gridRoutes.Columns.Add(_colRouteDefault);
            _colRouteEnabled.DataPropertyName = "IsEnabled";
            _colRouteEnabled.HeaderText = "Enabled";
            _colRouteEnabled.FillWeight = 40F;
            _colRouteEnabled.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _colRouteEnabled.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _gridRoutes.Columns.Add(_colRouteEnabled);

            _routeSection.Controls.Add(_gridRoutes);
            _gridRoutes.BringToFront();

            _pageRouting.Controls.Add(_routeSection);
            _pageRouting.Controls.Add(_routeActions);

            // History page
            _pageHistory.Dock = DockStyle.Fill;
            _pageHistory.BackColor = Color.FromArgb(245, 247, 250);
            _pageHistory.Visible = false;

            _historyActions.Dock = DockStyle.Top;
            _historyActions.Height = 58;
            _historyActions.Padding = new Padding(0, 4, 0, 10);
            _historyActions.BackColor = Color.FromArgb(245, 247, 250);
            _historyActions.WrapContents = false;

            _btnHistoryRefresh.AutoSize = true;
            _btnHistoryRefresh.Height = 36;
            _btnHistoryRefresh.Margin = new Padding(0, 4, 10, 4);
            _btnHistoryRefresh.Padding = new Padding(14, 0, 14, 0);
            _btnHistoryRefresh.FlatStyle = FlatStyle.Flat;
            _btnHistoryRefresh.BackColor = Color.FromArgb(37, 99, 235);
            _btnHistoryRefresh.ForeColor = Color.White;
            _btnHistoryRefresh.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnHistoryRefresh.Text = "Làm mới";
            _btnHistoryRefresh.Cursor = Cursors.Hand;
            _btnHistoryRefresh.FlatAppearance.BorderColor = Color.FromArgb(37, 99, 235);

            _btnHistoryClear.AutoSize = true;
            _btnHistoryClear.Height = 36;
            _btnHistoryClear.Margin = new Padding(0, 4, 10, 4);
            _btnHistoryClear.Padding = new Padding(14, 0, 14, 0);
            _btnHistoryClear.FlatStyle = FlatStyle.Flat;
            _btnHistoryClear.BackColor = Color.White;
            _btnHistoryClear.ForeColor = Color.FromArgb(6, 78, 59);
            _btnHistoryClear.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnHistoryClear.Text = "Xóa lịch sử";
            _btnHistoryClear.Cursor = Cursors.Hand;
            _btnHistoryClear.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _historyActions.Controls.Add(_btnHistoryRefresh);
            _historyActions.Controls.Add(_btnHistoryClear);

            _historySection.Dock = DockStyle.Fill;
            _historySection.BackColor = Color.White;
            _historySection.Padding = new Padding(18, 76, 18, 18);

            _lblHistorySectionTitle.Location = new Point(18, 16);
            _lblHistorySectionTitle.AutoSize = true;
            _lblHistorySectionTitle.Font = new Font("Segoe UI Semibold", 12.5F, FontStyle.Bold);
            _lblHistorySectionTitle.ForeColor = Color.FromArgb(6, 78, 59);
            _lblHistorySectionTitle.Text = "Print Job History";

            _lblHistorySectionSub.Location = new Point(20, 45);
            _lblHistorySectionSub.AutoSize = true;
            _lblHistorySectionSub.ForeColor = Color.FromArgb(107, 114, 128);
            _lblHistorySectionSub.Text = "Lưu tối đa 500 lệnh gần nhất trong LocalAppData để hỗ trợ tra soát vận hành.";

            _historySection.Controls.Add(_lblHistorySectionTitle);
            _historySection.Controls.Add(_lblHistorySectionSub);

            _gridJobs.Dock = DockStyle.Fill;
            _gridJobs.BackgroundColor = Color.White;
            _gridJobs.BorderStyle = BorderStyle.None;
            _gridJobs.AllowUserToAddRows = false;
            _gridJobs.AllowUserToDeleteRows = false;
            _gridJobs.ReadOnly = true;
            _gridJobs.RowHeadersVisible = false;
            _gridJobs.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _gridJobs.MultiSelect = false;
            _gridJobs.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _gridJobs.EnableHeadersVisualStyles = false;
            _gridJobs.ColumnHeadersHeight = 38;
            _gridJobs.RowTemplate.Height = 34;
            _gridJobs.GridColor = Color.FromArgb(226, 232, 240);
            _gridJobs.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
            _gridJobs.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(6, 78, 59);
            _gridJobs.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _gridJobs.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            _gridJobs.DefaultCellStyle.SelectionForeColor = Color.FromArgb(6, 78, 59);
            _gridJobs.AutoGenerateColumns = false;

            _colJobCreatedAt.DataPropertyName = "CreatedAt";
            _colJobCreatedAt.HeaderText = "Thời gian";
            _colJobCreatedAt.FillWeight = 90F;
            _colJobCreatedAt.DefaultCellStyle.Format = "dd/MM/yyyy HH:mm:ss";
            _gridJobs.Columns.Add(_colJobCreatedAt);
            _colJobRequestId.DataPropertyName = "RequestId";
            _colJobRequestId.HeaderText = "Request ID";
            _colJobRequestId.FillWeight = 110F;
            _gridJobs.Columns.Add(_colJobRequestId);
            _colJobRouteCode.DataPropertyName = "RouteCode";
            _colJobRouteCode.HeaderText = "Route";
            _colJobRouteCode.FillWeight = 75F;
            _gridJobs.Columns.Add(_colJobRouteCode);
            _colJobPrinterName.DataPropertyName = "PrinterName";
            _colJobPrinterName.HeaderText = "Máy in";
            _colJobPrinterName.FillWeight = 135F;
            _gridJobs.Columns.Add(_colJobPrinterName);
            _colJobDocumentType.DataPropertyName = "DocumentType";
            _colJobDocumentType.HeaderText = "Loại";
            _colJobDocumentType.FillWeight = 55F;
            _gridJobs.Columns.Add(_colJobDocumentType);
            _colJobStatus.DataPropertyName = "Status";
            _colJobStatus.HeaderText = "Kết quả";
            _colJobStatus.FillWeight = 55F;
            _gridJobs.Columns.Add(_colJobStatus);
            _colJobMessage.DataPropertyName = "Message";
            _colJobMessage.HeaderText = "Thông tin";
            _colJobMessage.FillWeight = 155F;
            _gridJobs.Columns.Add(_colJobMessage);

            _historySection.Controls.Add(_gridJobs);
            _gridJobs.BringToFront();

            _pageHistory.Controls.Add(_historySection);
            _pageHistory.Controls.Add(_historyActions);

            // Settings page
            _pageSettings.Dock = DockStyle.Fill;
            _pageSettings.BackColor = Color.FromArgb(245, 247, 250);
            _pageSettings.AutoScroll = true;
            _pageSettings.Visible = false;

            _settingsCard.Location = new Point(0, 0);
            _settingsCard.Size = new Size(850, 585);
            _settingsCard.BackColor = Color.White;

            _lblSettingsTitle.Location = new Point(24, 20);
            _lblSettingsTitle.AutoSize = true;
            _lblSettingsTitle.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold);
            _lblSettingsTitle.ForeColor = Color.FromArgb(6, 78, 59);
            _lblSettingsTitle.Text = "Cấu hình hệ thống";

            _lblSettingsSub.Location = new Point(24, 55);
            _lblSettingsSub.AutoSize = true;
            _lblSettingsSub.ForeColor = Color.FromArgb(107, 114, 128);
            _lblSettingsSub.Text = "Branding, Local API, bảo mật và hành vi khởi động của Print Agent.";

            _lblAppNameField.Location = new Point(24, 98);
            _lblAppNameField.Size = new Size(155, 21);
            _lblAppNameField.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _lblAppNameField.ForeColor = Color.FromArgb(6, 78, 59);
            _lblAppNameField.Text = "Tên phần mềm";

            _lblCompanyField.Location = new Point(24, 140);
            _lblCompanyField.Size = new Size(155, 21);
            _lblCompanyField.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _lblCompanyField.ForeColor = Color.FromArgb(6, 78, 59);
            _lblCompanyField.Text = "Doanh nghiệp";

            _lblLogoField.Location = new Point(24, 182);
            _lblLogoField.Size = new Size(155, 21);
            _lblLogoField.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _lblLogoField.ForeColor = Color.FromArgb(6, 78, 59);
            _lblLogoField.Text = "Logo";

            _lblPortField.Location = new Point(24, 227);
            _lblPortField.Size = new Size(155, 21);
            _lblPortField.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _lblPortField.ForeColor = Color.FromArgb(6, 78, 59);
            _lblPortField.Text = "Local API Port";

            _lblMaxMbField.Location = new Point(365, 227);
            _lblMaxMbField.Size = new Size(125, 21);
            _lblMaxMbField.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _lblMaxMbField.ForeColor = Color.FromArgb(6, 78, 59);
            _lblMaxMbField.Text = "Max request (MB)";

            _lblApiKeyField.Location = new Point(24, 269);
            _lblApiKeyField.Size = new Size(155, 21);
            _lblApiKeyField.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _lblApiKeyField.ForeColor = Color.FromArgb(6, 78, 59);
            _lblApiKeyField.Text = "API Key";

            _lblOriginsField.Location = new Point(24, 311);
            _lblOriginsField.Size = new Size(155, 21);
            _lblOriginsField.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _lblOriginsField.ForeColor = Color.FromArgb(6, 78, 59);
            _lblOriginsField.Text = "Allowed Origins";

            _settingsCard.Controls.Add(_lblSettingsTitle);
            _settingsCard.Controls.Add(_lblSettingsSub);
            _settingsCard.Controls.Add(_lblAppNameField);
            _settingsCard.Controls.Add(_lblCompanyField);
            _settingsCard.Controls.Add(_lblLogoField);
            _settingsCard.Controls.Add(_lblPortField);
            _settingsCard.Controls.Add(_lblMaxMbField);
            _settingsCard.Controls.Add(_lblApiKeyField);
            _settingsCard.Controls.Add(_lblOriginsField);

            _txtAppName.Location = new Point(190, 92);
            _txtAppName.Size = new Size(430, 23);
            _txtAppName.BorderStyle = BorderStyle.FixedSingle;
            _txtAppName.Font = new Font("Segoe UI", 9F);

            _txtCompany.Location = new Point(190, 134);
            _txtCompany.Size = new Size(430, 23);
            _txtCompany.BorderStyle = BorderStyle.FixedSingle;
            _txtCompany.Font = new Font("Segoe UI", 9F);

            _txtLogo.Location = new Point(190, 176);
            _txtLogo.Size = new Size(430, 23);
            _txtLogo.BorderStyle = BorderStyle.FixedSingle;
            _txtLogo.Font = new Font("Segoe UI", 9F);

            _btnBrowseLogo.AutoSize = false;
            _btnBrowseLogo.Location = new Point(645, 172);
            _btnBrowseLogo.Size = new Size(110, 32);
            _btnBrowseLogo.Margin = new Padding(0, 4, 10, 4);
            _btnBrowseLogo.Padding = new Padding(14, 0, 14, 0);
            _btnBrowseLogo.FlatStyle = FlatStyle.Flat;
            _btnBrowseLogo.BackColor = Color.White;
            _btnBrowseLogo.ForeColor = Color.FromArgb(6, 78, 59);
            _btnBrowseLogo.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnBrowseLogo.Text = "Chọn logo";
            _btnBrowseLogo.Cursor = Cursors.Hand;
            _btnBrowseLogo.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _numPort.Location = new Point(190, 221);
            _numPort.Size = new Size(120, 23);
            _numPort.Minimum = 1024;
            _numPort.Maximum = 65535;
            _numPort.Value = 18181;

            _numMaxMb.Location = new Point(500, 221);
            _numMaxMb.Size = new Size(100, 23);
            _numMaxMb.Minimum = 1;
            _numMaxMb.Maximum = 100;
            _numMaxMb.Value = 20;

            _txtApiKey.Location = new Point(190, 263);
            _txtApiKey.Size = new Size(430, 23);
            _txtApiKey.BorderStyle = BorderStyle.FixedSingle;
            _txtApiKey.Font = new Font("Segoe UI", 9F);
            _txtApiKey.UseSystemPasswordChar = true;

            _btnGenerateKey.AutoSize = false;
            _btnGenerateKey.Location = new Point(645, 259);
            _btnGenerateKey.Size = new Size(110, 32);
            _btnGenerateKey.Margin = new Padding(0, 4, 10, 4);
            _btnGenerateKey.Padding = new Padding(14, 0, 14, 0);
            _btnGenerateKey.FlatStyle = FlatStyle.Flat;
            _btnGenerateKey.BackColor = Color.White;
            _btnGenerateKey.ForeColor = Color.FromArgb(6, 78, 59);
            _btnGenerateKey.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnGenerateKey.Text = "Tạo key";
            _btnGenerateKey.Cursor = Cursors.Hand;
            _btnGenerateKey.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);

            _txtOrigins.Location = new Point(190, 305);
            _txtOrigins.Size = new Size(430, 72);
            _txtOrigins.Multiline = true;
            _txtOrigins.ScrollBars = ScrollBars.Vertical;
            _txtOrigins.BorderStyle = BorderStyle.FixedSingle;
            _txtOrigins.Font = new Font("Consolas", 8.5F);

            _chkStartup.Location = new Point(190, 395);
            _chkStartup.Size = new Size(180, 24);
            _chkStartup.Text = "Chạy cùng Windows";

            _chkAutoStart.Location = new Point(390, 395);
            _chkAutoStart.Size = new Size(190, 24);
            _chkAutoStart.Text = "Tự khởi động Local API";

            _chkLogging.Location = new Point(190, 429);
            _chkLogging.Size = new Size(180, 24);
            _chkLogging.Text = "Bật ghi log";

            _chkVirtual.Location = new Point(390, 429);
            _chkVirtual.Size = new Size(190, 24);
            _chkVirtual.Text = "Hiện máy in ảo";

            _chkBrowserAccess.Location = new Point(190, 463);
            _chkBrowserAccess.Size = new Size(430, 24);
            _chkBrowserAccess.Text = "Tự cấu hình browser policy (tùy chọn; HTTPS vẫn là khuyến nghị)";
            _chkBrowserAccess.Checked = false;

            _btnSaveSettings.AutoSize = false;
            _btnSaveSettings.Width = 130;
            _btnSaveSettings.Height = 36;
            _btnSaveSettings.Margin = new Padding(0, 4, 10, 4);
            _btnSaveSettings.Padding = new Padding(14, 0, 14, 0);
            _btnSaveSettings.FlatStyle = FlatStyle.Flat;
            _btnSaveSettings.BackColor = Color.FromArgb(37, 99, 235);
            _btnSaveSettings.ForeColor = Color.White;
            _btnSaveSettings.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnSaveSettings.Text = "Lưu cấu hình";
            _btnSaveSettings.Cursor = Cursors.Hand;
            _btnSaveSettings.FlatAppearance.BorderColor = Color.FromArgb(37, 99, 235);
            _btnSaveSettings.Location = new Point(184, 505);

            _btnRestartAgent.AutoSize = false;
            _btnRestartAgent.Width = 155;
            _btnRestartAgent.Height = 36;
            _btnRestartAgent.Margin = new Padding(0, 4, 10, 4);
            _btnRestartAgent.Padding = new Padding(14, 0, 14, 0);
            _btnRestartAgent.FlatStyle = FlatStyle.Flat;
            _btnRestartAgent.BackColor = Color.White;
            _btnRestartAgent.ForeColor = Color.FromArgb(6, 78, 59);
            _btnRestartAgent.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnRestartAgent.Text = "Khởi động lại Agent";
            _btnRestartAgent.Cursor = Cursors.Hand;
            _btnRestartAgent.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
            _btnRestartAgent.Location = new Point(326, 505);

            _btnOpenConfig.AutoSize = false;
            _btnOpenConfig.Width = 145;
            _btnOpenConfig.Height = 36;
            _btnOpenConfig.Margin = new Padding(0, 4, 10, 4);
            _btnOpenConfig.Padding = new Padding(14, 0, 14, 0);
            _btnOpenConfig.FlatStyle = FlatStyle.Flat;
            _btnOpenConfig.BackColor = Color.White;
            _btnOpenConfig.ForeColor = Color.FromArgb(6, 78, 59);
            _btnOpenConfig.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            _btnOpenConfig.Text = "Mở thư mục config";
            _btnOpenConfig.Cursor = Cursors.Hand;
            _btnOpenConfig.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
            _btnOpenConfig.Location = new Point(493, 505);

            _settingsCard.Controls.Add(_txtAppName);
            _settingsCard.Controls.Add(_txtCompany);
            _settingsCard.Controls.Add(_txtLogo);
            _settingsCard.Controls.Add(_btnBrowseLogo);
            _settingsCard.Controls.Add(_numPort);
            _settingsCard.Controls.Add(_numMaxMb);
            _settingsCard.Controls.Add(_txtApiKey);
            _settingsCard.Controls.Add(_btnGenerateKey);
            _settingsCard.Controls.Add(_txtOrigins);
            _settingsCard.Controls.Add(_chkStartup);
            _settingsCard.Controls.Add(_chkAutoStart);
            _settingsCard.Controls.Add(_chkLogging);
            _settingsCard.Controls.Add(_chkVirtual);
            _settingsCard.Controls.Add(_chkBrowserAccess);
            _settingsCard.Controls.Add(_btnSaveSettings);
            _settingsCard.Controls.Add(_btnRestartAgent);
            _settingsCard.Controls.Add(_btnOpenConfig);
            _pageSettings.Controls.Add(_settingsCard);

            // About page
            _pageAbout.Dock = DockStyle.Fill;
            _pageAbout.BackColor = Color.FromArgb(245, 247, 250);
            _pageAbout.Visible = false;

            _aboutCard.Dock = DockStyle.Top;
            _aboutCard.Height = 420;
            _aboutCard.BackColor = Color.White;

            _lblAboutTitle.Location = new Point(30, 30);
            _lblAboutTitle.AutoSize = true;
            _lblAboutTitle.Font = new Font("Segoe UI Semibold", 20F, FontStyle.Bold);
            _lblAboutTitle.ForeColor = Color.FromArgb(6, 78, 59);
            _lblAboutTitle.Text = "Enterprise Web Print Agent";

            _lblAboutCompany.Location = new Point(32, 76);
            _lblAboutCompany.AutoSize = true;
            _lblAboutCompany.Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold);
            _lblAboutCompany.ForeColor = Color.FromArgb(37, 99, 235);
            _lblAboutCompany.Text = "YOUR COMPANY";

            _lblAboutBody.Location = new Point(32, 118);
            _lblAboutBody.Size = new Size(800, 245);
            _lblAboutBody.Font = new Font("Segoe UI", 10F);
            _lblAboutBody.ForeColor = Color.FromArgb(6, 78, 59);
            _lblAboutBody.Text = "Web Print Agent là ứng dụng Windows trung gian giữa trình duyệt và hệ thống máy in.";

            _aboutCard.Controls.Add(_lblAboutTitle);
            _aboutCard.Controls.Add(_lblAboutCompany);
            _aboutCard.Controls.Add(_lblAboutBody);
            _pageAbout.Controls.Add(_aboutCard);

            _contentHost.Controls.Add(_pagePrinters);
            _contentHost.Controls.Add(_pageRouting);
            _contentHost.Controls.Add(_pageHistory);
            _contentHost.Controls.Add(_pageSettings);
            _contentHost.Controls.Add(_pageAbout);
            _contentHost.Controls.Add(_pageDashboard);

            _mainPanel.Controls.Add(_contentHost);
            _mainPanel.Controls.Add(_headerPanel);

            Controls.Add(_mainPanel);
            Controls.Add(_sidebar);

            ((ISupportInitialize)_brandLogo).EndInit();
            ((ISupportInitialize)_gridRecent).EndInit();
            ((ISupportInitialize)_gridPrinters).EndInit();
            ((ISupportInitialize)_gridRoutes).EndInit();
            ((ISupportInitialize)_gridJobs).EndInit();
            ((ISupportInitialize)_numPort).EndInit();
            ((ISupportInitialize)_numMaxMb).EndInit();
            ResumeLayout(false);
        }
    }
}
