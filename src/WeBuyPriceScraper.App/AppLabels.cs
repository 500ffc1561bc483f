/*
 * Holds the main window's fixed texts: dialog titles and filter, status-dot states, phase lines
 * and log messages. It also holds the pieces of a run's log file name and small formatters that
 * put values into messages. Every member is a constant or a static expression-bodied method with
 * no state, so any thread can use them. The formatters only build strings; they neither show nor
 * log them.
 */
using System;

namespace WeBuyPriceScraper.App;

/// <summary>The main window's texts, file-name parts and message formats.</summary>
public static class AppLabels
{
    /// <summary>
    /// Ends with "v", unlike GetApplicationTitle, which puts only a space between the name and the
    /// version it is given.
    /// </summary>
    public const string ApplicationName = "WeBuyPriceScraper v";
    public const string BetaVersionText = "beta";
    public const string IconFile = "app.ico";

    /// <summary>
    /// Constants are compiled into the code that uses them, so a changed text reaches another
    /// assembly only when that assembly is rebuilt.
    /// </summary>
    public const string WindowShow = "Show";
    public const string WindowExit = "Exit";
    public const string WindowErrorTitle = "Error";
    public const string WindowLicenseFailed = "The licence check failed.";
    public const string WindowStartupCheckTitle = "Startup check";
    public const string WindowSelectMdbTitle = "Gamebase database";
    public const string FolderButton = "Output folder";
    public const string DialogSelectMdbTitle = "Select the Gamebase database";
    /// <summary>
    /// Each pair is the text shown and its pattern, split by "|": the first entry limits the dialog
    /// to .mdb files, and the second lets any file be picked.
    /// </summary>
    public const string DialogMdbFilter = "Gamebase database (*.mdb)|*.mdb|All files (*.*)|*.*";
    public const string MessageOutputFolderMissing = "The output folder does not exist yet: it is made by the first run.";

    public const string StatusDotReady = "Ready";
    public const string StatusDotRunning = "Running";
    public const string StatusDotProcessing = "Processing";
    public const string StatusDotCompleted = "Completed";
    public const string StatusDotFailed = "Failed";

    public const string PhaseRunningGeneric = "Running...";
    public const string PhaseStopping = "Stopping...";
    public const string PhaseElapsedSuffix = "...";

    public const string LogAlreadyRunning = "A run is already in progress.";
    public const string LogRecreateRunner = "Starting a new run.";
    public const string LogRunFailed = "Run failed: ";
    public const string LogCancelClicked = "Cancel requested.";
    public const string LogAutoRunStart = "Auto run: starting a run.";
    public const string LogAutoRunDisabled = "Auto run off.";
    public const string LogCountdownStarting = "Starting...";
    public const string LogClearedMdb = "Gamebase database cleared.";
    public const string LogReadingGamebaseStock = "Reading the Gamebase stock...";
    public const string LogStockMdbMissingRun = "Select the Gamebase database first.";
    public const string LogStockNoRowsRun = "The Gamebase database has no products with a barcode.";

    public const string LogsFolderName = "Logs";
    public const string LogFilePrefix = "run_";
    public const string LogFileExtension = ".md";
    /// <summary>Log file names sort by time, which CleanOldLogFiles relies on.</summary>
    public const string LogFileTimestampFormat = "yyyyMMdd_HHmmss";
    public const string LogFileStartFailed = "Could not start the log file: ";
    public const string LogFileSavedTo = "Log saved to ";

    public static string GetApplicationTitle(string version) => $"WeBuyPriceScraper {version}";

    /// <summary>Hours and minutes, or minutes and seconds when <paramref name="minutesAndSeconds"/> is set.</summary>
    public static string FormatCountdownDuration(int major, int minor, bool minutesAndSeconds) =>
        minutesAndSeconds ? $"Next run in {major}:{minor:00}" : $"Next run in {major} h {minor:00} min";

    /// <summary>
    /// HH is the 24-hour clock: a run finished at 2:05:09 in the afternoon reads "Last run
    /// completed at 14:05:09".
    /// </summary>
    public static string FormatLastRunCompleted(DateTime time) => $"Last run completed at {time:HH:mm:ss}";
    /// <summary>
    /// Gives the same text as LogRunFailed followed by the message.
    /// </summary>
    public static string FormatPhaseExecutionFailed(string message) => "Run failed: " + message;
    /// <summary>
    /// Shows hours and minutes only, and the seconds are cut off rather than rounded, so 09:30:59
    /// still reads 09:30.
    /// </summary>
    public static string FormatLogAutoRunEnabled(DateTime nextRun) => $"Auto run on; next run at {nextRun:HH:mm}.";
    public static string FormatLogIntervalChanged(DateTime nextRun) => $"Auto-run interval changed; next run at {nextRun:HH:mm}.";
    public static string FormatLogLoadAutoRunFailed(string message) => "Could not load the auto-run settings: " + message;
    public static string FormatSaveAutoRunSettingsFailed(string message) => "Could not save the auto-run settings: " + message;
    public static string FormatLogLoadMdbFailed(string message) => "Could not load the saved Gamebase database: " + message;
    public static string FormatSaveMdbPathFailed(string message) => "Could not save the Gamebase database path: " + message;
    public static string FormatLogSavedMdbUnavailable(string path) => $"The saved Gamebase database {path} no longer exists and was cleared.";
    public static string FormatLogSelectedMdb(string path) => "Gamebase database: " + path;
    public static string FormatOpenOutputFolderFailed(string message) => "Could not open the output folder: " + message;
    /// <summary>
    /// The #,0 format shows no decimals and groups thousands with the current culture's separator,
    /// so 12345 reads "12,345" under an English culture.
    /// </summary>
    public static string FormatStockLoadedItemCount(int count) => $"{count:#,0} Gamebase products with a barcode loaded.";
    public static string FormatStockLoadFailed(string message) => "Could not read the Gamebase stock: " + message;
    public static string FormatStockViewerLoadFailed(string message) => "Could not open the stock window: " + message;
}
