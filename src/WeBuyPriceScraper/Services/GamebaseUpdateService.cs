using System.Data.OleDb;
using WeBuyPriceScraper.Models;

namespace WeBuyPriceScraper.Services;

/// <summary>Adds scanned stock to the Gamebase database.</summary>
public static class GamebaseUpdateService
{
    /// <summary>Copies the database beside itself as {name}_backup_{yyyyMMdd_HHmmss}{ext}.</summary>
    public static string CreateBackup(string mdbPath)
    {
        var backupPath = Path.Combine(
            Path.GetDirectoryName(mdbPath) ?? string.Empty,
            $"{Path.GetFileNameWithoutExtension(mdbPath)}_backup_{DateTime.Now:yyyyMMdd_HHmmss}{Path.GetExtension(mdbPath)}");
        File.Copy(mdbPath, backupPath);
        return backupPath;
    }

    /// <summary>
    /// Adds each match's quantity to NewStock when its status is 1 (New), else to PreOwnedStock, on
    /// the row with its part number. Returns the rows updated.
    /// </summary>
    public static int UpdateStockQuantities(string mdbPath, IEnumerable<StockImportMatch> matches, Action<string> log)
    {
        using var connection = new OleDbConnection(GamebaseService.ConnectionString(mdbPath));
        connection.Open();
        var updated = 0;
        foreach (var match in matches)
        {
            var column = match.Status == 1 ? "NewStock" : "PreOwnedStock";
            // Access binds parameters by position, so they are added in the order they appear.
            using var command = new OleDbCommand(
                $"UPDATE Products SET {column} = {column} + @quantity WHERE PartNumber = @partNo", connection);
            command.Parameters.AddWithValue("@quantity", match.Quantity);
            command.Parameters.AddWithValue("@partNo", match.PartNo);
            var rows = command.ExecuteNonQuery();
            log(rows > 0
                ? $"{match.PartNo}: added {match.Quantity} to {column}."
                : $"{match.PartNo}: no Gamebase row with this part number.");
            updated += rows;
        }
        return updated;
    }
}
