using ClosedXML.Excel;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;

namespace WeBuyPriceScraper.Services;

/// <summary>Writes the reports and import files into the output folder of the settings.</summary>
public sealed class ReportBuilder
{
    public ReportBuilder(PathsOptions paths, string root)
    {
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

    private static void AddSheet(XLWorkbook workbook, string name, object[] header, IEnumerable<object[]> rows)
    {
        var sheet = workbook.AddWorksheet(name);
        sheet.Cell(1, 1).InsertData(rows.Prepend(header));
        sheet.Row(1).Style.Font.Bold = true;
        sheet.Columns().AdjustToContents();
    }
}
