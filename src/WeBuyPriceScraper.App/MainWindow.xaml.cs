/*
 * Runs a price scraper from a desktop window and also hands an Access stock file to a separate
 * viewer window. Settings are read from and written back to AppOptions under the application
 * folder each time they are used, so nothing is cached between calls. A run goes from
 * StartButton_Click through a fresh ScraperRunner, whose events are passed to the UI thread to
 * update the status, the counts and the log. The log goes to both the text box and a per-run file.
 * Two dispatcher timers drive an optional repeating run and a countdown, and both read the shared
 * _nextRunTime. Minimising hides the window to a tray icon, and closing cancels the run and
 * releases the runner, timers, icon and log file.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;
using StockImport.Views;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;
using WeBuyPriceScraper.Services;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace WeBuyPriceScraper.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Application folder, used as the base for options, the icon file, the log folder and relative
    /// paths.
    /// </summary>
    private readonly string _root = AppContext.BaseDirectory;
    /// <summary>
    /// Replaced on every run, and the old instance's events are detached first by DisposeRunner.
    /// </summary>
    private ScraperRunner? _runner;
    private NotifyIcon? _notifyIcon;
    /// <summary>
    /// Non-null only between StartLogFile and CloseLogFile, so Log writes to a file only while a
    /// run is active.
    /// </summary>
    private StreamWriter? _logWriter;
    private string? _logPath;
    private DispatcherTimer? _autoRunTimer;
    private DispatcherTimer? _countdownTimer;
    /// <summary>
    /// Shared by AutoRunTimer_Tick, which compares against it, and UpdateCountdownDisplay, which
    /// shows the time left until it.
    /// </summary>
    private DateTime _nextRunTime;
    /// <summary>
    /// Set only through SetRunningState, and it stops a manual click and an automatic tick from
    /// starting overlapping runs.
    /// </summary>
    private bool _isRunning;

    public MainWindow()
    {
        InitializeComponent();
        Icon = CreateAppIcon();
        versionText.Text = AppLabels.ApplicationName + (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? AppLabels.BetaVersionText);
        Loaded += OnWindowLoaded;
        // Each loader catches its own exceptions, so a bad options file leaves the default control
        // values instead of failing construction.
        LoadMdbPath();
        LoadAutoRunSettings();
        InitializeNotifyIcon();
        // This runs after LoadAutoRunSettings so a saved enabled state starts the timers with the
        // interval that was just selected from the options.
        InitializeAutoRunTimer();
        StateChanged += MainWindow_StateChanged;
    }

    /// <summary>
    /// The tray icon stays hidden until the window is minimised, and its menu and double-click both
    /// lead back to RestoreWindow or Close.
    /// </summary>
    private void InitializeNotifyIcon()
    {
        _notifyIcon = new NotifyIcon();
        var iconPath = Path.Combine(_root, AppLabels.IconFile);
        // A missing icon file is tolerated, and the tray icon is created without an image.
        if (File.Exists(iconPath))
            _notifyIcon.Icon = new System.Drawing.Icon(iconPath);
        _notifyIcon.Text = AppLabels.GetApplicationTitle("2.0");
        _notifyIcon.Visible = false;
        _notifyIcon.DoubleClick += NotifyIcon_DoubleClick;

        var contextMenu = new ContextMenuStrip();
        var showItem = new ToolStripMenuItem(AppLabels.WindowShow);
        showItem.Click += ShowMenuItem_Click;
        var exitItem = new ToolStripMenuItem(AppLabels.WindowExit);
        exitItem.Click += ExitMenuItem_Click;
        contextMenu.Items.Add(showItem);
        contextMenu.Items.Add(new ToolStripSeparator());
        contextMenu.Items.Add(exitItem);
        _notifyIcon.ContextMenuStrip = contextMenu;
    }

    private void MainWindow_StateChanged(object? sender, EventArgs e)
    {
        // Minimising hides the window from the taskbar and shows the tray icon instead, and
        // RestoreWindow reverses both steps.
        if (WindowState == WindowState.Minimized)
        {
            Hide();
            if (_notifyIcon != null)
                _notifyIcon.Visible = true;
        }
    }

    private void NotifyIcon_DoubleClick(object? sender, EventArgs e)
    {
        RestoreWindow();
    }

    private void ShowMenuItem_Click(object? sender, EventArgs e)
    {
        RestoreWindow();
    }

    private void ExitMenuItem_Click(object? sender, EventArgs e)
    {
        // Closing from the tray menu goes through OnClosing, so the same cleanup runs as for the
        // window's close button.
        Close();
    }

    private void RestoreWindow()
    {
        // Show must come before the state change because the window was hidden when it was
        // minimised.
        Show();
        WindowState = WindowState.Normal;
        Activate();
        if (_notifyIcon != null)
            _notifyIcon.Visible = false;
    }

    /// <summary>
    /// A saved path may be relative, so it is resolved against the application folder before the
    /// existence check, while the text box keeps the saved form.
    /// </summary>
    private void LoadMdbPath()
    {
        try
        {
            var options = AppOptions.Load(_root);
            var savedPath = options.Paths.MdbFile;
            if (!string.IsNullOrEmpty(savedPath))
            {
                var fullPath = options.Paths.GetAbsolute(_root, savedPath);
                if (File.Exists(fullPath))
                    mdbPathTextBox.Text = savedPath;
                else
                {
                    // Clearing the stale path from the options means the unavailable-file message
                    // is logged only once, not at every start.
                    mdbPathTextBox.Text = string.Empty;
                    SaveMdbPath(string.Empty);
                    // At construction no log file is open, so this message reaches only the text
                    // box.
                    Log(AppLabels.FormatLogSavedMdbUnavailable(savedPath));
                }
            }
            else
                mdbPathTextBox.Text = string.Empty;
        }
        catch (Exception ex)
        {
            mdbPathTextBox.Text = string.Empty;
            Log(AppLabels.FormatLogLoadMdbFailed(ex.Message));
        }
    }

    /// <summary>
    /// Loads the full options, changes one field and saves, so other settings on disk are kept.
    /// </summary>
    private void SaveMdbPath(string path)
    {
        try
        {
            var options = AppOptions.Load(_root);
            options.Paths.MdbFile = path;
            options.Save(_root);
        }
        catch (Exception ex)
        {
            MessageBox.Show(AppLabels.FormatSaveMdbPathFailed(ex.Message), AppLabels.WindowErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void LoadAutoRunSettings()
    {
        try
        {
            var options = AppOptions.Load(_root);
            autoRunCheckBox.IsChecked = options.AutoRun.Enabled;
            
            // Selects the combo item whose numeric Tag equals the saved interval, and if none
            // matches, the selection is left as the XAML set it.
            foreach (ComboBoxItem item in intervalComboBox.Items)
            {
                if (item.Tag is string tag && int.TryParse(tag, out var minutes))
                {
                    if (minutes == options.AutoRun.IntervalMinutes)
                    {
                        intervalComboBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log(AppLabels.FormatLogLoadAutoRunFailed(ex.Message));
        }
    }

    private void SaveAutoRunSettings()
    {
        try
        {
            var options = AppOptions.Load(_root);
            options.AutoRun.Enabled = autoRunCheckBox.IsChecked ?? false;
            options.AutoRun.IntervalMinutes = GetSelectedIntervalMinutes();
            options.Save(_root);
        }
        catch (Exception ex)
        {
            MessageBox.Show(AppLabels.FormatSaveAutoRunSettingsFailed(ex.Message), AppLabels.WindowErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Falls back to 60 minutes when nothing is selected or the Tag is not an integer string.
    /// </summary>
    private int GetSelectedIntervalMinutes()
    {
        if (intervalComboBox.SelectedItem is ComboBoxItem item && item.Tag is string tag && int.TryParse(tag, out var minutes))
            return minutes;
        return 60;
    }

    private void InitializeAutoRunTimer()
    {
        // Checks once a minute whether _nextRunTime has passed, so a run starts at the first tick
        // at or after that time, not exactly on it.
        _autoRunTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMinutes(1)
        };
        _autoRunTimer.Tick += AutoRunTimer_Tick;

        // Only refreshes the displayed countdown every second, and it never starts a run.
        _countdownTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _countdownTimer.Tick += CountdownTimer_Tick;
        
        // The checkbox state here comes from LoadAutoRunSettings, which ran earlier in the
        // constructor.
        if (autoRunCheckBox.IsChecked ?? false)
            StartAutoRunTimer();
    }

    private void StartAutoRunTimer()
    {
        // The next run is counted from now, so enabling auto-run with a 30-minute interval at
        // 10:00 gives a first run near 10:30, not an immediate one.
        var minutes = GetSelectedIntervalMinutes();
        _nextRunTime = DateTime.Now.AddMinutes(minutes);
        // The timer fields are null until InitializeAutoRunTimer, so these calls do nothing if
        // this method runs before then.
        _autoRunTimer?.Start();
        _countdownTimer?.Start();
        UpdateCountdownDisplay();
        Log(AppLabels.FormatLogAutoRunEnabled(_nextRunTime));
    }

    private void StopAutoRunTimer()
    {
        _autoRunTimer?.Stop();
        _countdownTimer?.Stop();
        countdownText.Text = string.Empty;
    }

    private void AutoRunTimer_Tick(object? sender, EventArgs e)
    {
        if (DateTime.Now < _nextRunTime)
            return;

        // If a run is still in progress, _nextRunTime is not advanced, so each later tick tries
        // again until the earlier run has finished.
        if ((autoRunCheckBox.IsChecked ?? false) && !_isRunning)
        {
            Log(AppLabels.LogAutoRunStart);
            // Reuses the manual start path, and because that handler is async void, the next time
            // below is set as soon as its first await yields.
            StartButton_Click(this, new RoutedEventArgs());
            var minutes = GetSelectedIntervalMinutes();
            _nextRunTime = DateTime.Now.AddMinutes(minutes);
        }
    }

    private void CountdownTimer_Tick(object? sender, EventArgs e)
    {
        UpdateCountdownDisplay();
    }

    private void UpdateCountdownDisplay()
    {
        if (!(autoRunCheckBox.IsChecked ?? false))
        {
            countdownText.Text = string.Empty;
            return;
        }

        // For example, 1 h 5 min 30 s left goes to the hours branch as (1, 5), and 4 min 12 s goes
        // to the minutes branch as (4, 12).
        var remaining = _nextRunTime - DateTime.Now;
        if (remaining.TotalSeconds <= 0)
        {
            countdownText.Text = AppLabels.LogCountdownStarting;
            return;
        }

        // The Hours component leaves out whole days, which only matters for intervals of 24 hours
        // or more.
        if (remaining.TotalHours >= 1)
            countdownText.Text = AppLabels.FormatCountdownDuration(remaining.Hours, remaining.Minutes, false);
        else
            countdownText.Text = AppLabels.FormatCountdownDuration(remaining.Minutes, remaining.Seconds, true);
    }

    private void AutoRunCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        // LoadAutoRunSettings checks the box before it selects the saved interval, so saving is
        // skipped until loaded, as in IntervalComboBox_SelectionChanged.
        if (IsLoaded)
            SaveAutoRunSettings();
        // Starting the timers again also resets _nextRunTime from the current interval, so
        // switching the box off and back on restarts the countdown.
        if (autoRunCheckBox.IsChecked ?? false)
            StartAutoRunTimer();
        else
        {
            StopAutoRunTimer();
            Log(AppLabels.LogAutoRunDisabled);
        }
    }

    private void IntervalComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selecting the saved interval during LoadAutoRunSettings raises this event before load,
        // and returning here keeps that from writing options back.
        if (!IsLoaded)
            return;
        SaveAutoRunSettings();
        if (autoRunCheckBox.IsChecked ?? false)
        {
            // Only the target time moves, and the timers keep running, so the new interval counts
            // from the moment of the change.
            var minutes = GetSelectedIntervalMinutes();
            _nextRunTime = DateTime.Now.AddMinutes(minutes);
            UpdateCountdownDisplay();
            Log(AppLabels.FormatLogIntervalChanged(_nextRunTime));
        }
    }

    /// <summary>
    /// The license check runs after the window appears, and a failure ends the whole application,
    /// which in turn goes through OnClosing.
    /// </summary>
    private async void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        var result = await LicenseService.ValidateAsync();

        if (!result.IsValid)
        {
            MessageBox.Show(result.Message ?? AppLabels.WindowLicenseFailed, AppLabels.WindowStartupCheckTitle,
                MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Renders a 64 by 64 drawing at 96 DPI into a premultiplied bitmap, so the window icon needs
    /// no image file.
    /// </summary>
    private static BitmapSource CreateAppIcon()
    {
        var drawingVisual = new DrawingVisual();
        using (var drawingContext = drawingVisual.RenderOpen())
        {
            drawingContext.DrawRoundedRectangle(
                new SolidColorBrush(Color.FromRgb(0xA5, 0x2A, 0x2A)),
                null,
                new Rect(0, 0, 64, 64),
                4, 4);
            
            drawingContext.DrawRectangle(
                new SolidColorBrush(Color.FromRgb(0x1E, 0x3A, 0x5F)),
                null,
                new Rect(8, 8, 48, 16));
            
            drawingContext.DrawRectangle(
                Brushes.White,
                null,
                new Rect(42, 8, 14, 16));
            
            drawingContext.DrawRoundedRectangle(
                new SolidColorBrush(Color.FromRgb(0x1E, 0x3A, 0x5F)),
                null,
                new Rect(12, 32, 40, 26),
                2, 2);
        }

        var bitmap = new RenderTargetBitmap(
            64, 64, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(drawingVisual);

        return bitmap;
    }

    private async void StartButton_Click(object sender, RoutedEventArgs e)
    {
        // Covers the automatic path too, since AutoRunTimer_Tick calls this handler directly.
        if (_isRunning)
        {
            Log(AppLabels.LogAlreadyRunning);
            return;
        }

        // Marking the window as running comes first so the buttons are disabled and _isRunning is
        // set before the first await.
        SetRunningState(true);
        logTextBox.Clear();
        // The log file is opened before any runner message so that the whole run is recorded in
        // it.
        StartLogFile();
        Log(AppLabels.LogRecreateRunner);

        // Detaching the previous runner's handlers before disposing it stops late events from an
        // old run updating the UI.
        DisposeRunner();
        _runner = new ScraperRunner(_root);
        _runner.LogMessage += OnLogMessage;
        _runner.PhaseChanged += OnPhaseChanged;
        _runner.Started += OnStarted;
        _runner.Stopped += OnStopped;
        _runner.Completed += OnCompleted;
        _runner.Failed += OnFailed;
        // Only an exception thrown out of RunAsync lands here, and failures the runner reports
        // through Failed go to OnFailed instead.
        try { await _runner.RunAsync(); }
        catch (Exception ex)
        {
            Log(AppLabels.LogRunFailed + ex.Message);
            // This path re-enables the controls itself, because it does not depend on the runner
            // raising Stopped.
            SetRunningState(false);
            SetStatus(AppLabels.WindowErrorTitle, "#d1495b");
        }
    }

    /// <summary>
    /// Runner callbacks are queued on the window's dispatcher, so they can be raised from any
    /// thread.
    /// </summary>
    private void OnLogMessage(string msg)
    {
        Dispatcher.InvokeAsync(() => Log(msg));
    }

    private void OnPhaseChanged(string phase)
    {
        Dispatcher.InvokeAsync(() => statusDetailText.Text = phase + AppLabels.PhaseElapsedSuffix);
    }

    private void OnStarted()
    {
        Dispatcher.InvokeAsync(() =>
        {
            SetStatus(AppLabels.StatusDotRunning, "#f2a541");
            statusDetailText.Text = AppLabels.PhaseRunningGeneric;
        });
    }

    /// <summary>
    /// A run ends here in the normal case, which closes the per-run log file and re-enables the
    /// controls.
    /// </summary>
    private void OnStopped()
    {
        Dispatcher.InvokeAsync(() =>
        {
            CloseLogFile();
            SetRunningState(false);
            SetStatus(AppLabels.StatusDotReady, "#8c939b");
        });
    }

    private void OnCompleted(RunResult result)
    {
        Dispatcher.InvokeAsync(() =>
        {
            // The "#,0" format groups thousands, so 12345 shows as 12,345 under a comma-grouping
            // culture.
            productsCountText.Text = result.Products.Count.ToString("#,0");
            changesCountText.Text = result.Changes.Count.ToString("#,0");
            newProductsCountText.Text = result.NewProducts.Count.ToString("#,0");
            statusDetailText.Text = AppLabels.FormatLastRunCompleted(DateTime.Now);
            SetStatus(AppLabels.StatusDotCompleted, "#f2a541");
        });
    }

    private void OnFailed(Exception ex)
    {
        Dispatcher.InvokeAsync(() =>
        {
            statusDetailText.Text = AppLabels.FormatPhaseExecutionFailed(ex.Message);
            SetStatus(AppLabels.StatusDotFailed, "#b00020");
        });
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // This only asks the runner to stop, and the controls stay disabled until it raises
        // Stopped.
        _runner?.Cancel();
        Log(AppLabels.LogCancelClicked);
        statusDetailText.Text = AppLabels.PhaseStopping;
    }

    private async void StockCountButton_Click(object sender, RoutedEventArgs e)
    {
        // A saved path may be relative to the application folder, as in LoadMdbPath.
        var mdbPath = string.IsNullOrEmpty(mdbPathTextBox.Text) ? string.Empty : new PathsOptions().GetAbsolute(_root, mdbPathTextBox.Text);
        // Both an empty box and a path that no longer exists stop here, before the button is
        // disabled.
        if (string.IsNullOrEmpty(mdbPath) || !File.Exists(mdbPath))
        {
            MessageBox.Show(AppLabels.LogStockMdbMissingRun, AppLabels.WindowSelectMdbTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        stockCountButton.IsEnabled = false;
        SetStatus(AppLabels.StatusDotProcessing, "#f2a541");

        try
        {
            Log(AppLabels.LogReadingGamebaseStock);
            // The file is read on a pool thread, and its log callback uses a blocking Invoke back
            // to the UI thread for each message.
            var items = await Task.Run(() => GamebaseService.Load(mdbPath, msg => Dispatcher.Invoke(() => Log(msg))));

            // Returning here still runs the finally block, so the button and status are restored
            // on an empty result.
            if (items.Count == 0)
            {
                MessageBox.Show(AppLabels.LogStockNoRowsRun, AppLabels.WindowSelectMdbTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Log(AppLabels.FormatStockLoadedItemCount(items.Count));

            // The viewer is modal and owned by this window, so the finally block runs only after
            // it closes.
            var viewer = new StockImportWindow(mdbPath, _root, items) { Owner = this };
            viewer.ShowDialog();
        }
        catch (Exception ex)
        {
            Log(AppLabels.FormatStockLoadFailed(ex.Message));
            MessageBox.Show(AppLabels.FormatStockViewerLoadFailed(ex.Message), AppLabels.WindowErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            stockCountButton.IsEnabled = true;
            SetStatus(AppLabels.StatusDotReady, "#8c939b");
        }
    }

    private void ClearLogButton_Click(object sender, RoutedEventArgs e)
    {
        logTextBox.Clear();
    }

    private void OpenOutputFolderButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var options = AppOptions.Load(_root);
            var outputDir = options.Paths.GetAbsolute(_root, options.Paths.OutputDirectory);
            if (Directory.Exists(outputDir))
            {
                // With shell execution, a folder path opens in the system file browser instead of
                // being started as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = outputDir,
                    UseShellExecute = true
                });
            }
            else
            {
                MessageBox.Show(AppLabels.MessageOutputFolderMissing, AppLabels.FolderButton, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(AppLabels.FormatOpenOutputFolderFailed(ex.Message), AppLabels.WindowErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void BrowseMdbButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = AppLabels.DialogSelectMdbTitle,
            Filter = AppLabels.DialogMdbFilter,
            CheckFileExists = true
        };

        // The dialog starts in the current file's folder when that file exists, and otherwise in
        // the application folder.
        if (!string.IsNullOrEmpty(mdbPathTextBox.Text) && File.Exists(mdbPathTextBox.Text))
        {
            var initialDir = Path.GetDirectoryName(mdbPathTextBox.Text);
            if (!string.IsNullOrEmpty(initialDir))
                dialog.InitialDirectory = initialDir;
        }
        else
            dialog.InitialDirectory = _root;

        if (dialog.ShowDialog() == true)
        {
            mdbPathTextBox.Text = dialog.FileName;
            // The absolute path from the dialog is saved, while paths read from options may be
            // relative.
            SaveMdbPath(dialog.FileName);
            Log(AppLabels.FormatLogSelectedMdb(dialog.FileName));
        }
    }

    private void ClearMdbButton_Click(object sender, RoutedEventArgs e)
    {
        mdbPathTextBox.Text = string.Empty;
        SaveMdbPath(string.Empty);
        Log(AppLabels.LogClearedMdb);
    }

    private void SetRunningState(bool running)
    {
        // The Cancel button is enabled only while running, and the start, MDB and stock buttons
        // only while idle.
        _isRunning = running;
        startButton.IsEnabled = !running;
        cancelButton.IsEnabled = running;
        browseMdbButton.IsEnabled = !running;
        clearMdbButton.IsEnabled = !running;
        stockCountButton.IsEnabled = !running;
    }

    private void SetStatus(string text, string colorHex)
    {
        statusText.Text = text;
        // The hex string is parsed on each call, and a new brush is created every time.
        statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
    }

    private void Log(string message)
    {
        // Calls from other threads repost themselves to the dispatcher and return at once, so the
        // text box is only touched on the UI thread.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.InvokeAsync(() => Log(message));
            return;
        }

        logTextBox.AppendText(message + Environment.NewLine);
        logScrollViewer.ScrollToEnd();

        // A failed file write is ignored, so logging never throws into the caller and the text box
        // still gets the line.
        try
        {
            _logWriter?.WriteLine(message);
            _logWriter?.Flush();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Opens a new overwritten file for each run, named with a timestamp, and then prunes older log
    /// files.
    /// </summary>
    private void StartLogFile()
    {
        try
        {
            var logsDir = Path.Combine(_root, AppLabels.LogsFolderName);
            Directory.CreateDirectory(logsDir);
            var timestamp = DateTime.Now.ToString(AppLabels.LogFileTimestampFormat);
            _logPath = Path.Combine(logsDir, AppLabels.LogFilePrefix + timestamp + AppLabels.LogFileExtension);
            _logWriter = new StreamWriter(_logPath, false) { AutoFlush = true };
            // CleanOldLogFiles runs after the new file is created, so the new file is one of the
            // candidates for the single file that is kept.
            CleanOldLogFiles(logsDir, 1);
        }
        catch (Exception ex)
        {
            // This writes to the text box directly, since Log would try the writer, and the writer
            // stays null so the rest of the run logs only on screen.
            logTextBox.AppendText(AppLabels.LogFileStartFailed + ex.Message + Environment.NewLine);
        }
    }

    /// <summary>
    /// Files are sorted by full path in descending order, the first keepCount are kept and the rest
    /// are deleted, so three matches with keepCount 1 delete two.
    /// </summary>
    private void CleanOldLogFiles(string logsDir, int keepCount)
    {
        try
        {
            var logFiles = Directory.GetFiles(logsDir, AppLabels.LogFilePrefix + "*" + AppLabels.LogFileExtension)
                .OrderByDescending(f => f)
                .Skip(keepCount)
                .ToList();

            foreach (var file in logFiles)
            {
                // Each delete is attempted on its own, so one locked file does not stop the others
                // from being removed.
                try { File.Delete(file); }
                catch { }
            }
        }
        catch { }
    }

    private void CloseLogFile()
    {
        try
        {
            if (_logWriter != null)
            {
                _logWriter.Close();
                _logWriter.Dispose();
                _logWriter = null;
                // The saved-file note goes straight to the text box because the writer has just
                // been cleared.
                if (!string.IsNullOrEmpty(_logPath))
                    logTextBox.AppendText(AppLabels.LogFileSavedTo + Path.GetFileName(_logPath) + Environment.NewLine);
            }
        }
        catch { }
        // This is cleared after the try block so it is reset even when closing the writer throws.
        _logPath = null;
    }

    private void DisposeRunner()
    {
        if (_runner == null)
            return;
        _runner.LogMessage -= OnLogMessage;
        _runner.PhaseChanged -= OnPhaseChanged;
        _runner.Started -= OnStarted;
        _runner.Stopped -= OnStopped;
        _runner.Completed -= OnCompleted;
        _runner.Failed -= OnFailed;
        _runner.Dispose();
        _runner = null;
    }

    private void DisposeNotifyIcon()
    {
        if (_notifyIcon == null)
            return;
        _notifyIcon.DoubleClick -= NotifyIcon_DoubleClick;
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
        _notifyIcon = null;
    }

    /// <summary>
    /// DispatcherTimer has no Dispose, so each timer is stopped and its handler detached before the
    /// reference is dropped.
    /// </summary>
    private void DisposeTimers()
    {
        if (_autoRunTimer != null)
        {
            _autoRunTimer.Stop();
            _autoRunTimer.Tick -= AutoRunTimer_Tick;
            _autoRunTimer = null;
        }
        if (_countdownTimer != null)
        {
            _countdownTimer.Stop();
            _countdownTimer.Tick -= CountdownTimer_Tick;
            _countdownTimer = null;
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // The run is asked to cancel before its handlers are detached and it is disposed, so the
        // window gets no late events during shutdown.
        _runner?.Cancel();
        DisposeRunner();
        DisposeTimers();
        DisposeNotifyIcon();
        // The log file is closed last, after the runner and timers are gone and can no longer
        // write to it.
        CloseLogFile();
        base.OnClosing(e);
    }
}
