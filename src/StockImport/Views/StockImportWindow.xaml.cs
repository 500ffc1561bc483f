/*
 * Runs a barcode scanning session that tallies scanned stock against a preloaded inventory, and
 * lets the user write the tallies into a stock file or export them as a report. Each scan goes
 * through ProcessBarcode. A known barcode adds to or creates a StockEntry and its matching ScanRow
 * in the grid. An unknown barcode is recorded in a set of unmatched barcodes. The entries
 * dictionary is the source of truth for counts, totals, import and export, while ScanRow objects
 * only mirror it for display. Import and export copy that state into plain lists and do the file
 * work on a background task, using isBusy and the button states to keep the window from closing or
 * starting a second run meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Resources;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;
using WeBuyPriceScraper.Services;

namespace StockImport.Views
{
    public partial class StockImportWindow : Window
    {
        /// <summary>
        /// Passed in by the constructor and captured into locals before the background import so
        /// the worker task never reads window fields.
        /// </summary>
        private readonly string stockFilePath;
        private readonly string settingsPath;
        /// <summary>
        /// Lookup of known items by barcode. Whether a scan counts as matched depends only on this
        /// dictionary's TryGetValue and its own comparer.
        /// </summary>
        private readonly IReadOnlyDictionary<string, InventoryItem> inventory;
        /// <summary>
        /// One entry per matched barcode, compared case-insensitively, so "ab12" and "AB12" add to
        /// the same quantity here.
        /// </summary>
        private readonly Dictionary<string, StockEntry> entries = new Dictionary<string, StockEntry>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps each matched barcode to its displayed row so UpdateRow can find it without
        /// searching the collection. It is kept in step with entries by AddRow and
        /// ClearButton_Click.
        /// </summary>
        private readonly Dictionary<string, ScanRow> rowsByBarcode = new Dictionary<string, ScanRow>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A set rather than a list, so scanning the same unknown barcode twice adds it only once,
        /// though scannedCount still rises each time.
        /// </summary>
        private readonly HashSet<string> unmatchedBarcodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Bound to ResultsGrid in the constructor. The newest or most recently touched row is
        /// always moved to index 0.
        /// </summary>
        private readonly ObservableCollection<ScanRow> rows = new ObservableCollection<ScanRow>();
        /// <summary>
        /// Counts every non-blank scan, matched or not. Scanning A, A, X, X gives 4 here, while
        /// entries holds 1 item and unmatchedBarcodes holds 1.
        /// </summary>
        private int scannedCount;
        /// <summary>
        /// Set by any scan and cleared by a successful import or by Clear. Window_Closing reads it
        /// to decide whether to ask before closing.
        /// </summary>
        private bool hasUnsavedScans;
        /// <summary>
        /// True only during ImportStockButton_Click's background work. It disables the import and
        /// export commands and blocks closing.
        /// </summary>
        private bool isBusy;
        private static readonly SolidColorBrush GreenBrush = new SolidColorBrush(Color.FromRgb(76, 175, 80));
        private static readonly SolidColorBrush OrangeBrush = new SolidColorBrush(Color.FromRgb(255, 152, 0));

        /// <summary>
        /// Current scan mode, which starts at 2 and is switched between 2 and 1 by
        /// ModeToggleButton_Click. Each matched scan copies this value into its entry's Status.
        /// </summary>
        private int currentStatus = 2;

        /// <summary>
        /// Session record for one matched barcode. It holds the inventory fields copied at the
        /// first scan plus the running quantity and the latest mode value.
        /// </summary>
        private class StockEntry
        {
            public string PartNo { get; set; } = string.Empty;

            public string Barcode { get; set; } = string.Empty;

            public string Description { get; set; } = string.Empty;

            public string Platform { get; set; } = string.Empty;

            public decimal SellPrice { get; set; }

            public int Quantity { get; set; }

            public int Status { get; set; }

            /// <summary>
            /// Derived on every read through ConditionLabel.FromStatus, so it follows any later
            /// change to Status.
            /// </summary>
            public string ConditionText => ConditionLabel.FromStatus(Status);
        }

        /// <summary>
        /// Display copy of a StockEntry for the grid. Only Quantity and ConditionText change after
        /// construction, and both raise PropertyChanged so the bound cells refresh.
        /// </summary>
        private class ScanRow : INotifyPropertyChanged
        {
            private int quantity;

            private string conditionText;

            /// <summary>
            /// Copies values rather than keeping a reference to the entry, so later entry changes
            /// reach the grid only through UpdateRow.
            /// </summary>
            public ScanRow(StockEntry entry)
            {
                Barcode = entry.Barcode;
                Description = entry.Description;
                Platform = entry.Platform;
                SellPrice = entry.SellPrice;
                conditionText = entry.ConditionText;
                Status = entry.Status;
                quantity = entry.Quantity;
            }

            public string Barcode { get; }

            public string Description { get; }

            public string Platform { get; }

            public decimal SellPrice { get; }

            public string ConditionText
            {
                get => conditionText;
                set
                {
                    // Raises a notification only when the text really changes, so a repeat scan in
                    // the same mode causes no redundant refresh.
                    if (conditionText != value)
                    {
                        conditionText = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.GetString95()));
                    }
                }
            }

            /// <summary>
            /// Plain auto-property with no notification. UpdateRow does not set it, so it keeps the
            /// value from the first scan.
            /// </summary>
            public int Status { get; set; }

            public int Quantity
            {
                get => quantity;
                // A change raises two notifications, and only when the value differs from the
                // stored one.
                set
                {
                    if (quantity != value)
                    {
                        quantity = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.GetString96()));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.GetString97()));
                    }
                }
            }

            /// <summary>
            /// Computed on read, for example 3 units at 4.50 give 13.50. It has no backing field
            /// and no setter.
            /// </summary>
            public decimal TotalValue => Quantity * SellPrice;

            public event PropertyChangedEventHandler? PropertyChanged;
        }

        /// <summary>
        /// Wires the grid to the rows collection before any scan can happen, and defers focusing
        /// and the summary text to the Loaded event.
        /// </summary>
        public StockImportWindow(string stockFilePath, string settingsPath, IReadOnlyDictionary<string, InventoryItem> inventory)
        {
            InitializeComponent();
            this.stockFilePath = stockFilePath;
            this.settingsPath = settingsPath;
            this.inventory = inventory;
            ResultsGrid.ItemsSource = rows;
            Loaded += Window_Loaded;
        }

        /// <summary>
        /// Enter submits the box the same way ScanButton_Click does. Marking the key handled stops
        /// it from reaching other handlers after the scan is processed.
        /// </summary>
        private void BarcodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ProcessBarcode(BarcodeTextBox.Text.Trim());
                BarcodeTextBox.Clear();
            }
        }

        private void ImportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImportStockButton_Click(sender, e);
        }

        private void ImportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Import needs at least one matched entry. Unmatched-only sessions cannot be imported.
            e.CanExecute = !isBusy && entries.Count > 0;
        }

        private void ExportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportReportButton_Click(sender, e);
        }

        private void ExportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export is allowed with matched entries, unmatched barcodes, or both, because the
            // report covers each list.
            e.CanExecute = !isBusy && (entries.Count > 0 || unmatchedBarcodes.Count > 0);
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessBarcode(BarcodeTextBox.Text.Trim());
            BarcodeTextBox.Clear();
            BarcodeTextBox.Focus();
        }

        /// <summary>
        /// Flips currentStatus between 2 and 1 and updates the button's text, colours and
        /// accessible name to match. Only scans made after the toggle use the new value.
        /// </summary>
        private void ModeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentStatus == 2)
            {
                currentStatus = 1;
                ModeToggleButton.Content = StringTable.GetString50();
                ModeToggleButton.Background = GreenBrush;
                ModeToggleButton.BorderBrush = GreenBrush;
                AutomationProperties.SetName(ModeToggleButton, StringTable.GetString51());
            }
            else
            {
                currentStatus = 2;
                ModeToggleButton.Content = StringTable.GetString52();
                ModeToggleButton.Background = OrangeBrush;
                ModeToggleButton.BorderBrush = OrangeBrush;
                AutomationProperties.SetName(ModeToggleButton, StringTable.GetString53());
            }
            BarcodeTextBox.Focus();
        }

        /// <summary>
        /// Central scan handler, shared by the Enter key and the Scan button. Blank input is
        /// ignored and does not count as a scan. Any other input updates the counters, the detail
        /// text and the sound feedback.
        /// </summary>
        private void ProcessBarcode(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode))
            {
                return;
            }
            barcode = barcode.Trim();
            scannedCount++;
            hasUnsavedScans = true;
            // An inventory hit is counted under entries, and a miss goes to the unmatched set. The
            // two paths never both run for one scan.
            if (inventory.TryGetValue(barcode, out var item))
            {
                if (entries.TryGetValue(barcode, out var entry))
                {
                    // A repeat scan raises the quantity and overwrites Status for the whole entry.
                    // Scanning A in mode 2 and then again in mode 1 leaves Quantity 2 with Status
                    // 1.
                    entry.Quantity++;
                    entry.Status = currentStatus;
                    UpdateRow(barcode, entry.Quantity, entry.ConditionText);
                    DetailText.Text = item.Name + StringTable.GetString54() + entry.ConditionText + StringTable.GetString55() + entry.Quantity + StringTable.GetString56();
                }
                else
                {
                    // The first scan of a known barcode copies code, name, platform and price from
                    // the inventory item once. Later scans only change quantity and status.
                    StockEntry newEntry = new StockEntry
                    {
                        PartNo = item.Code,
                        Barcode = barcode,
                        Description = item.Name,
                        Platform = item.Platform,
                        SellPrice = item.SellPrice,
                        Status = currentStatus,
                        Quantity = 1
                    };
                    entries[barcode] = newEntry;
                    AddRow(newEntry);
                    DetailText.Text = item.Name + StringTable.GetString54() + newEntry.ConditionText + StringTable.GetString57();
                }
                StatusText.Text = StringTable.GetString58();
                StatusText.Foreground = Brushes.LimeGreen;
                DetailText.Foreground = Brushes.White;
                PlayFeedback(ok: true);
            }
            else
            {
                // The barcode is stored after trimming. Repeat scans of it leave the set
                // unchanged.
                unmatchedBarcodes.Add(barcode);
                StatusText.Text = StringTable.GetString59();
                StatusText.Foreground = Brushes.Red;
                DetailText.Text = StringTable.GetString60() + barcode;
                DetailText.Foreground = Brushes.Yellow;
                PlayFeedback(ok: false);
            }
            UpdateCounters();
            BarcodeTextBox.Focus();
        }

        /// <summary>
        /// Inserts at the top so the latest scan is visible first, and registers the row for later
        /// UpdateRow lookups.
        /// </summary>
        private void AddRow(StockEntry entry)
        {
            ScanRow row = new ScanRow(entry);
            rows.Insert(0, row);
            rowsByBarcode[entry.Barcode] = row;
            ResultsGrid.ScrollIntoView(row);
        }

        /// <summary>
        /// Pushes an entry's new quantity and condition into its row, then moves the row back to
        /// the top. Remove followed by Insert is what reorders the collection.
        /// </summary>
        private void UpdateRow(string barcode, int quantity, string conditionText)
        {
            if (rowsByBarcode.TryGetValue(barcode, out var row))
            {
                row.Quantity = quantity;
                row.ConditionText = conditionText;
                rows.Remove(row);
                rows.Insert(0, row);
                ResultsGrid.ScrollIntoView(row);
            }
        }

        /// <summary>
        /// Refreshes all four counters from the current state, so it must run after every change to
        /// entries, unmatchedBarcodes or scannedCount. The total is the sum over entries of
        /// quantity times price, for example 2×5.00 + 1×3.50 = 13.50.
        /// </summary>
        private void UpdateCounters()
        {
            ScanCountText.Text = scannedCount.ToString(StringTable.GetString61());
            MatchedCountText.Text = entries.Count.ToString(StringTable.GetString61());
            UnmatchedCountText.Text = unmatchedBarcodes.Count.ToString(StringTable.GetString61());
            decimal total = entries.Values.Sum(entry => entry.Quantity * entry.SellPrice);
            TotalValueText.Text = StringTable.GetString62() + total.ToString(StringTable.GetString63());
        }

        /// <summary>
        /// Sound failures are swallowed so a scan still completes when playback throws.
        /// </summary>
        private void PlayFeedback(bool ok)
        {
            try
            {
                if (ok)
                {
                    SystemSounds.Asterisk.Play();
                }
                else
                {
                    SystemSounds.Exclamation.Play();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to clear means no confirmation prompt.
            if (entries.Count == 0 && unmatchedBarcodes.Count == 0)
            {
                return;
            }
            if (MessageBox.Show(StringTable.GetString64(), StringTable.GetString65(), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // Empties every collection together so entries, rowsByBarcode and rows stay in
                // step, then resets the counters.
                entries.Clear();
                rowsByBarcode.Clear();
                unmatchedBarcodes.Clear();
                rows.Clear();
                scannedCount = 0;
                hasUnsavedScans = false;
                UpdateCounters();
                StatusText.Text = StringTable.GetString66();
                DetailText.Text = StringTable.GetString67();
                DetailText.Foreground = Brushes.LightGray;
                BarcodeTextBox.Focus();
            }
        }

        /// <summary>
        /// Writes the matched quantities into the stock file after confirmation. It keeps the
        /// window busy until the background work ends and reports the backup and report file names.
        /// </summary>
        private async void ImportStockButton_Click(object sender, RoutedEventArgs e)
        {
            if (entries.Count == 0)
            {
                MessageBox.Show(StringTable.GetString103(), StringTable.GetString104(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string message = StringTable.GetString105() + entries.Count + StringTable.GetString106() + entries.Values.Sum(entry => entry.Quantity) + StringTable.GetString107();
            if (MessageBox.Show(message + StringTable.GetString108(), StringTable.GetString109(), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // Set before any await so the commands and Window_Closing see the window as busy for
            // the whole run.
            isBusy = true;
            ImportStockButton.IsEnabled = false;
            ExportReportButton.IsEnabled = false;
            SummaryText.Text = StringTable.GetString110();
            try
            {
                // Snapshots entries and unmatched barcodes into new lists on the UI thread.
                // Unmatched barcodes always report a quantity of 1 because the set keeps no repeat
                // count.
                List<StockImportMatch> matches = entries.Values.Select(entry => new StockImportMatch
                {
                    PartNo = entry.PartNo,
                    Barcode = entry.Barcode,
                    Description = entry.Description,
                    Platform = entry.Platform,
                    Quantity = entry.Quantity,
                    SellPrice = entry.SellPrice,
                    Status = entry.Status
                }).ToList();
                List<StockImportUnmatched> unmatched = unmatchedBarcodes.Select(barcode => new StockImportUnmatched
                {
                    Barcode = barcode,
                    Quantity = 1
                }).ToList();
                int totalScanned = scannedCount;
                string stockFile = stockFilePath;
                string settings = settingsPath;
                // On a worker thread this calls CreateBackup, then UpdateStockQuantities, then
                // writes the report, in that order. An exception at any step skips the steps after
                // it and lands in the catch block.
                var (backupPath, updatedCount, reportPath) = await Task.Run(() =>
                {
                    string backup = GamebaseUpdateService.CreateBackup(stockFile);
                    int updated = GamebaseUpdateService.UpdateStockQuantities(stockFile, matches, _ => { });
                    ReportBuilder reportBuilder = new ReportBuilder(AppOptions.Load(settings).Paths, settings);
                    StockImportResult stockImportResult = new StockImportResult
                    {
                        Matched = matches,
                        Unmatched = unmatched,
                        TotalScanned = totalScanned
                    };
                    string report = reportBuilder.WriteStockImportExcel(stockImportResult);
                    return (Backup: backup, Updated: updated, Report: report);
                });
                // Cleared on completion even when zero rows were updated, so closing afterwards
                // does not prompt.
                hasUnsavedScans = false;
                // An updated count of 0 gets its own warning message, which shows the number of
                // entries the import tried to write.
                if (updatedCount == 0)
                {
                    SummaryText.Text = StringTable.GetString111();
                    MessageBox.Show(StringTable.GetString112() + StringTable.GetString113() + StringTable.GetString114() + entries.Count + StringTable.GetString115() + StringTable.GetString116() + Path.GetFileName(backupPath) + StringTable.GetString115() + StringTable.GetString117() + Path.GetFileName(reportPath), StringTable.GetString118(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    SummaryText.Text = StringTable.GetString119();
                    MessageBox.Show(StringTable.GetString120() + StringTable.GetString121() + updatedCount + StringTable.GetString122() + StringTable.GetString116() + Path.GetFileName(backupPath) + StringTable.GetString115() + StringTable.GetString117() + Path.GetFileName(reportPath), StringTable.GetString123(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                SummaryText.Text = StringTable.GetString124();
                MessageBox.Show(StringTable.GetString125() + ex.Message, StringTable.GetString14(), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Always restores the busy flag and both buttons, whether the import succeeded,
                // failed or was declined before this point.
                isBusy = false;
                ImportStockButton.IsEnabled = true;
                ExportReportButton.IsEnabled = true;
                BarcodeTextBox.Focus();
            }
        }

        /// <summary>
        /// Builds the same report as import from a snapshot of the current session, without
        /// touching the stock file and without setting isBusy.
        /// </summary>
        private async void ExportReportButton_Click(object sender, RoutedEventArgs e)
        {
            if (entries.Count == 0 && unmatchedBarcodes.Count == 0)
            {
                MessageBox.Show(StringTable.GetString98(), StringTable.GetString99(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            ExportReportButton.IsEnabled = false;
            ImportStockButton.IsEnabled = false;
            try
            {
                // Same snapshot as in ImportStockButton_Click, built before the await so the
                // worker task reads only these local lists.
                List<StockImportMatch> matches = entries.Values.Select(entry => new StockImportMatch
                {
                    PartNo = entry.PartNo,
                    Barcode = entry.Barcode,
                    Description = entry.Description,
                    Platform = entry.Platform,
                    Quantity = entry.Quantity,
                    SellPrice = entry.SellPrice,
                    Status = entry.Status
                }).ToList();
                List<StockImportUnmatched> unmatched = unmatchedBarcodes.Select(barcode => new StockImportUnmatched
                {
                    Barcode = barcode,
                    Quantity = 1
                }).ToList();
                int totalScanned = scannedCount;
                string settings = settingsPath;
                string reportPath = await Task.Run(() =>
                {
                    ReportBuilder reportBuilder = new ReportBuilder(AppOptions.Load(settings).Paths, settings);
                    return reportBuilder.WriteStockImportExcel(new StockImportResult
                    {
                        Matched = matches,
                        Unmatched = unmatched,
                        TotalScanned = totalScanned
                    });
                });
                MessageBox.Show(StringTable.GetString100() + Path.GetFileName(reportPath), StringTable.GetString101(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.GetString102() + ex.Message, StringTable.GetString14(), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                ExportReportButton.IsEnabled = true;
                ImportStockButton.IsEnabled = true;
                BarcodeTextBox.Focus();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing is refused while an import is running. Otherwise the user is asked only when
        /// there are unsaved scans and at least one matched entry, so a session of only unmatched
        /// scans closes without a prompt.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (isBusy)
            {
                e.Cancel = true;
                MessageBox.Show(StringTable.GetString68(), StringTable.GetString69(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (hasUnsavedScans && entries.Count > 0 && MessageBox.Show(StringTable.GetString70(), StringTable.GetString71(), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                e.Cancel = true;
                BarcodeTextBox.Focus();
            }
        }

        /// <summary>
        /// Puts focus in the barcode box once the window is shown and reports how many inventory
        /// items are available for matching.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeTextBox.Focus();
            SummaryText.Text = StringTable.GetString73() + inventory.Count.ToString(StringTable.GetString61()) + StringTable.GetString74();
        }
    }
}
