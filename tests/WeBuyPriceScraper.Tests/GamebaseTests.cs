/*
 * Exercises the stock window's three data jobs on a small Gamebase file that is actually created
 * and read through SQLite: loading products keyed by barcode, backing up the file and adding
 * imported quantities, and writing the Excel import report. The constructor builds a four-row
 * Products table in a temporary folder for each test. The helpers run raw SQL or read back one
 * part's stock counts.
 */
using ClosedXML.Excel;
using Microsoft.Data.Sqlite;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;
using WeBuyPriceScraper.Services;

namespace WeBuyPriceScraper.Tests;

/// <summary>
/// The stock window's data jobs, on a Gamebase file that the stand-in for OLE DB reads as SQLite.
/// </summary>
public sealed class GamebaseTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly string _mdbPath;

    public GamebaseTests()
    {
        _mdbPath = Path.Combine(_root, "Gamebase.mdb");
        // P3 has a null barcode and P4 an empty one, so only P1 and P2 should be keyed by Load.
        Execute("""
            CREATE TABLE Products (PartNumber TEXT, Barcode TEXT, ProductDesc TEXT, Platform TEXT, Sell REAL, NewStock INTEGER, PreOwnedStock INTEGER);
            INSERT INTO Products VALUES ('P1', 'ABC123', 'Halo 3', 'Xbox 360', 4.5, 1, 2);
            INSERT INTO Products VALUES ('P2', '5030917', 'Mario Kart 8', 'Switch', 30, 0, 0);
            INSERT INTO Products VALUES ('P3', NULL, 'No barcode', 'PS4', 1, 0, 0);
            INSERT INTO Products VALUES ('P4', '', 'Empty barcode', 'PS4', 1, 0, 0);
            """);
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep the file open, so the pools are cleared first to let
        // the recursive delete remove it.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_root, true);
    }

    [Fact]
    public void LoadKeysTheProductsWithABarcodeWhateverItsCase()
    {
        var log = new List<string>();

        var items = GamebaseService.Load(_mdbPath, log.Add);

        // P3 and P4 are dropped for lacking a barcode, which leaves two items. The lower-case key
        // finds the row stored as ABC123, so the lookup ignores case.
        Assert.Equal(2, items.Count);
        var halo = items["abc123"];
        Assert.Equal(("P1", "Halo 3", "Xbox 360", 4.5m), (halo.Code, halo.Name, halo.Platform, halo.SellPrice));
        Assert.Equal(30m, items["5030917"].SellPrice);
        Assert.Single(log);
    }

    [Fact]
    public void ImportBacksUpThenAddsEachQuantityToTheColumnOfItsCondition()
    {
        // The bytes are read before the backup and update so the backup can be compared with the
        // untouched file.
        var original = File.ReadAllBytes(_mdbPath);

        var backup = GamebaseUpdateService.CreateBackup(_mdbPath);
        var updated = GamebaseUpdateService.UpdateStockQuantities(_mdbPath,
        [
            new StockImportMatch { PartNo = "P1", Quantity = 3, Status = 1 },
            new StockImportMatch { PartNo = "P2", Quantity = 2, Status = 2 },
            new StockImportMatch { PartNo = "MISSING", Quantity = 5, Status = 1 },
        ], delegate { });

        Assert.Equal(_root, Path.GetDirectoryName(backup));
        Assert.StartsWith("Gamebase_backup_", Path.GetFileName(backup));
        Assert.EndsWith(".mdb", backup);
        Assert.Equal(original, File.ReadAllBytes(backup));
        // Two of the three matches exist, and MISSING is skipped. Status 1 adds to NewStock, so P1
        // goes from 1 to 1+3=4 and keeps PreOwnedStock 2. Status 2 adds to PreOwnedStock, so P2
        // goes from 0 to 0+2=2.
        Assert.Equal(2, updated);
        Assert.Equal("4,2", Stock("P1"));
        Assert.Equal("0,2", Stock("P2"));
    }

    [Fact]
    public void ReportHoldsTheMatchedRowsTheUnmatchedBarcodesAndTheCounts()
    {
        var builder = new ReportBuilder(new PathsOptions { OutputDirectory = "Reports" }, _root);

        var path = builder.WriteStockImportExcel(new StockImportResult
        {
            TotalScanned = 6,
            Matched =
            [
                new StockImportMatch { PartNo = "P1", Barcode = "ABC123", Description = "Halo 3", Platform = "Xbox 360", Quantity = 3, SellPrice = 4.5m, Status = 1 },
                new StockImportMatch { PartNo = "P2", Barcode = "5030917", Description = "Mario Kart 8", Platform = "Switch", Quantity = 2, SellPrice = 30m, Status = 2 },
            ],
            Unmatched = [new StockImportUnmatched { Barcode = "999", Quantity = 1 }],
        });

        // The report lands in the root joined with the relative OutputDirectory, and its name
        // carries an eight-digit date and a six-digit time.
        Assert.Equal(Path.Combine(_root, "Reports"), Path.GetDirectoryName(path));
        Assert.Matches(@"^InitStock_\d{8}_\d{6}\.xlsx$", Path.GetFileName(path));
        using var workbook = new XLWorkbook(path);
        var stock = workbook.Worksheets.ElementAt(0);
        // Row 1 holds headings. Status 1 prints as New and status 2 as Pre-Owned. The last column
        // is quantity times sell price: 3 × 4.5 = 13.5 and 2 × 30 = 60.
        Assert.Equal(["P1", "ABC123", "Halo 3", "Xbox 360", "New", "3", "4.5", "13.5"], RowText(stock, 2, 8));
        Assert.Equal(["P2", "5030917", "Mario Kart 8", "Switch", "Pre-Owned", "2", "30", "60"], RowText(stock, 3, 8));
        Assert.True(stock.Row(4).IsEmpty());
        var unmatched = workbook.Worksheets.ElementAt(1);
        Assert.Equal(["999", "1"], RowText(unmatched, 2, 2));
        // The third sheet carries the counts: 6 scanned, 2 matched, 1 unmatched.
        Assert.Equal(["6", "2", "1"], RowText(workbook.Worksheets.ElementAt(2), 2, 3));
    }

    /// <summary>
    /// Reads the displayed text of cells 1 to columns in one row, so numbers are compared as they
    /// are formatted on the sheet.
    /// </summary>
    private static string[] RowText(IXLWorksheet sheet, int row, int columns) =>
        Enumerable.Range(1, columns).Select(c => sheet.Cell(row, c).GetFormattedString()).ToArray();

    private void Execute(string sql)
    {
        using var connection = new SqliteConnection($"Data Source={_mdbPath}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    /// <summary>"NewStock,PreOwnedStock" of a part number.</summary>
    private string? Stock(string partNo)
    {
        using var connection = new SqliteConnection($"Data Source={_mdbPath}");
        connection.Open();
        using var command = connection.CreateCommand();
        // SQLite's || joins the two counts into text, so ExecuteScalar gives a string such as 4,2,
        // or null when no row has the part number.
        command.CommandText = "SELECT NewStock || ',' || PreOwnedStock FROM Products WHERE PartNumber = @partNo";
        command.Parameters.AddWithValue("@partNo", partNo);
        return command.ExecuteScalar() as string;
    }
}
