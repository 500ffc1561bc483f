/*
 * Opens the Access file through the ACE OLE DB provider and reads each Products row with a
 * non-empty barcode into an InventoryItem keyed by that barcode, then logs the count.
 * ConnectionString is shared with GamebaseUpdateService, so both open the file the same way, and
 * the path goes into it as given.
 */
using System.Data.OleDb;
using System.Globalization;
using WeBuyPriceScraper.Models;

namespace WeBuyPriceScraper.Services;

/// <summary>
/// Reads the stock of the shop's Gamebase EPOS database, an Access file, through OLE DB.
/// </summary>
public static class GamebaseService
{
    internal static string ConnectionString(string mdbPath) =>
        $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={mdbPath};";

    /// <summary>The products that have a barcode, keyed by barcode whatever its case.</summary>
    public static Dictionary<string, InventoryItem> Load(string mdbPath, Action<string> log)
    {
        var items = new Dictionary<string, InventoryItem>(StringComparer.OrdinalIgnoreCase);
        using var connection = new OleDbConnection(ConnectionString(mdbPath));
        connection.Open();
        using var command = new OleDbCommand(
            "SELECT PartNumber, Barcode, ProductDesc, Platform, Sell FROM Products WHERE Barcode IS NOT NULL AND Barcode <> ''",
            connection);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // A row whose barcode repeats another's, in any letter case, overwrites it, so the
            // last one read wins. A null Sell becomes 0, and null text columns become empty
            // strings.
            items[Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture)!] = new InventoryItem
            {
                Code = Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture) ?? string.Empty,
                Name = Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture) ?? string.Empty,
                Platform = Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? string.Empty,
                SellPrice = reader.IsDBNull(4) ? 0m : Convert.ToDecimal(reader.GetValue(4), CultureInfo.InvariantCulture),
            };
        }
        log($"Loaded {items.Count} Gamebase products with a barcode.");
        return items;
    }
}
