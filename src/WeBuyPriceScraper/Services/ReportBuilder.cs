/*
 * Resolves the output folder once from the settings, creating it when needed, and writes two kinds
 * of file into it. The first is a stock-import workbook built sheet by sheet through AddSheet. The
 * second is a headerless EPOS import CSV whose rows ToEposRow builds from priced products. Each
 * file name carries the local time to the second, and each writer returns the full path.
 */
using System.Globalization;
using ClosedXML.Excel;
using CsvHelper;
using CsvHelper.Configuration;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;

namespace WeBuyPriceScraper.Services;

/// <summary>Writes the reports and import files into the output folder of the settings.</summary>
public sealed class ReportBuilder
{
    public ReportBuilder(PathsOptions paths, string root)
    {
        // A relative setting such as the default "Output" is placed under root; CreateDirectory
        // does nothing when the folder already exists.
        OutputDirectory = paths.GetAbsolute(root, paths.OutputDirectory);
        Directory.CreateDirectory(OutputDirectory);
    }

    public string OutputDirectory { get; }

    /// <summary>
    /// Writes InitStock_{yyyyMMdd_HHmmss}.xlsx: the matched rows, the unmatched barcodes and the
    /// counts, a sheet each. Returns its path.
    /// </summary>
    public string WriteStockImportExcel(StockImportResult result)
    {
        using var workbook = new XLWorkbook();
        // Total is quantity times sell price for each row: a quantity of 3 at 4.50 gives 13.50.
        AddSheet(workbook, "Init Stock",
            ["Part No", "Barcode", "Description", "Platform", "Condition", "Qty", "Sell Price", "Total"],
            result.Matched.Select(m => new object[]
            {
                m.PartNo, m.Barcode, m.Description, m.Platform, ConditionLabel.FromStatus(m.Status),
                m.Quantity, m.SellPrice, m.Quantity * m.SellPrice,
            }));
        AddSheet(workbook, "Unmatched", ["Barcode", "Qty"],
            result.Unmatched.Select(u => new object[] { u.Barcode, u.Quantity }));
        AddSheet(workbook, "Summary", ["Scanned", "Matched", "Unmatched"],
            [[result.TotalScanned, result.MatchedCount, result.UnmatchedCount]]);

        var path = Path.Combine(OutputDirectory, $"InitStock_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx");
        workbook.SaveAs(path);
        return path;
    }

    /// <summary>
    /// Writes epos_import_{yyyyMMdd_HHmmss}.csv, one EPOS row a product with the shop's prices and
    /// no header. A new product keeps the default part number. Returns its path.
    /// </summary>
    public string WriteEposCsv(IEnumerable<PricedProduct> products)
    {
        var path = Path.Combine(OutputDirectory, $"epos_import_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
        using var writer = new StreamWriter(path);
        using var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false });
        csv.WriteRecords(products.Select(ToEposRow));
        return path;
    }

    private static EposCsvModel ToEposRow(PricedProduct product)
    {
        // Prices are written with a point and two decimals whatever the culture, so 7.5 becomes
        // "7.50".
        var row = new EposCsvModel
        {
            WeBuyProdCode = product.Source.BoxId,
            ProductDesc = product.Source.BoxName,
            Platform = product.Source.CategoryFriendlyName,
            Sell = product.OurSellPrice.ToString("0.00", CultureInfo.InvariantCulture),
            Cash = product.OurCashPrice.ToString("0.00", CultureInfo.InvariantCulture),
            Voucher = product.OurVoucherPrice.ToString("0.00", CultureInfo.InvariantCulture),
        };
        if (product.Existing is not null)
            row.PartNumber = product.Existing.Code;
        return row;
    }

    private static void AddSheet(XLWorkbook workbook, string name, object[] header, IEnumerable<object[]> rows)
    {
        var sheet = workbook.AddWorksheet(name);
        // Prepending the header puts it in row 1 and the data from row 2, which is why only row 1
        // is made bold. Column widths are fitted after all the data is in.
        sheet.Cell(1, 1).InsertData(rows.Prepend(header));
        sheet.Row(1).Style.Font.Bold = true;
        sheet.Columns().AdjustToContents();
    }
}
