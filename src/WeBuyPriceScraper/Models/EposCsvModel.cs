/*
 * Describes one row of 76 columns (Index 0 to 75) that CsvHelper reads or writes by position,
 * given by each Index attribute rather than by property name or declaration order. Every property
 * is a string with a default, so a newly created row already holds a full set of filler values and
 * callers only need to set the fields they use, such as part number, description, platform and the
 * three prices.
 */
using CsvHelper.Configuration.Attributes;

namespace WeBuyPriceScraper.Models;

/// <summary>
/// One row of the EPOS CSV used to update prices in the shop's EPOS system.
/// Unmapped fields contain placeholder filler values.
/// </summary>
public sealed class EposCsvModel
{
    /// <summary>
    /// PartNumber defaults to "blank" rather than the "NULLSTRING" marker the other text columns
    /// use, so a row whose part number is never set is written with that literal word.
    /// </summary>
    [Index(0)] public string PartNumber { get; set; } = "blank";
    [Index(1)] public string Filler1 { get; set; } = "NULLSTRING";

    // Actual product code. Empty string written as "NULLSTRING" per format.
    [Index(2)] public string WeBuyProdCode { get; set; } = "NULLSTRING";

    [Index(3)] public string ProductDesc { get; set; } = "NULLSTRING";

    [Index(4)] public string C1 { get; set; } = "NULLSTRING";
    [Index(5)] public string C2 { get; set; } = "NULLSTRING";
    [Index(6)] public string Platform { get; set; } = "NULLSTRING";
    [Index(7)] public string C3 { get; set; } = "S1";
    [Index(8)] public string C4 { get; set; } = "0";
    [Index(9)] public string C5 { get; set; } = "0";
    [Index(10)] public string C6 { get; set; } = "0";

    /// <summary>
    /// Prices are held as strings, so the number formatting written to the file (decimal places,
    /// separator) is whatever the caller assigns; an unset price is written as "0".
    /// </summary>
    [Index(11)] public string Sell { get; set; } = "0";
    [Index(12)] public string Cash { get; set; } = "0";
    [Index(13)] public string Voucher { get; set; } = "0";

    [Index(14)] public string C7 { get; set; } = "NULLSTRING";
    [Index(15)] public string C8 { get; set; } = "NULLSTRING";

    // New / Pre-Owned stock quantities are not used by our process.
    [Index(16)] public string NewStock { get; set; } = "0";
    [Index(17)] public string PreOwnedStock { get; set; } = "0";
    [Index(18)] public string Fill { get; set; } = "0";
    [Index(19)] public string C11 { get; set; } = "0";
    /// <summary>
    /// Unlike the numeric columns around it, C12 defaults to the text "No".
    /// </summary>
    [Index(20)] public string C12 { get; set; } = "No";

    [Index(21)] public string C13 { get; set; } = "0";
    [Index(22)] public string C14 { get; set; } = "0";
    [Index(23)] public string C15 { get; set; } = "0";
    [Index(24)] public string C16 { get; set; } = "NULLSTRING";
    [Index(25)] public string C17 { get; set; } = "NULLSTRING";
    /// <summary>
    /// Columns 26 to 28 default to an empty string, so unlike the "NULLSTRING" columns they come
    /// out as empty fields.
    /// </summary>
    [Index(26)] public string C18 { get; set; } = "";
    [Index(27)] public string C19 { get; set; } = "";
    [Index(28)] public string C20 { get; set; } = "";
    [Index(29)] public string C21 { get; set; } = "NULLSTRING";
    [Index(30)] public string C22 { get; set; } = "0";
    [Index(31)] public string C23 { get; set; } = "0";
    [Index(32)] public string C24 { get; set; } = "0";
    [Index(33)] public string C25 { get; set; } = "0";
    [Index(34)] public string C26 { get; set; } = "0";
    [Index(35)] public string C27 { get; set; } = "0";
    [Index(36)] public string C28 { get; set; } = "0";
    [Index(37)] public string C29 { get; set; } = "0";
    [Index(38)] public string C30 { get; set; } = "0";
    [Index(39)] public string C31 { get; set; } = "0";
    [Index(40)] public string C32 { get; set; } = "0";
    [Index(41)] public string C33 { get; set; } = "0";
    [Index(42)] public string C34 { get; set; } = "0";
    [Index(43)] public string C35 { get; set; } = "0";
    [Index(44)] public string C36 { get; set; } = "0";
    [Index(45)] public string C37 { get; set; } = "0";
    [Index(46)] public string C38 { get; set; } = "0";
    [Index(47)] public string C39 { get; set; } = "0";
    [Index(48)] public string C40 { get; set; } = "0";
    [Index(49)] public string C41 { get; set; } = "0";
    [Index(50)] public string C42 { get; set; } = "0";
    [Index(51)] public string C43 { get; set; } = "0";
    [Index(52)] public string C44 { get; set; } = "0";
    [Index(53)] public string C45 { get; set; } = "0";
    [Index(54)] public string C46 { get; set; } = "0";
    [Index(55)] public string C47 { get; set; } = "0";
    [Index(56)] public string C48 { get; set; } = "0";
    [Index(57)] public string C49 { get; set; } = "0";
    [Index(58)] public string C50 { get; set; } = "0";
    [Index(59)] public string C51 { get; set; } = "0";
    [Index(60)] public string C52 { get; set; } = "0";
    [Index(61)] public string C53 { get; set; } = "0";
    [Index(62)] public string C54 { get; set; } = "0";
    [Index(63)] public string C55 { get; set; } = "0";
    [Index(64)] public string C56 { get; set; } = "0";
    [Index(65)] public string C57 { get; set; } = "0";
    [Index(66)] public string C58 { get; set; } = "0";
    [Index(67)] public string C59 { get; set; } = "0";
    [Index(68)] public string C60 { get; set; } = "0";
    [Index(69)] public string C61 { get; set; } = "0";
    [Index(70)] public string C62 { get; set; } = "0";
    [Index(71)] public string C63 { get; set; } = "0";
    [Index(72)] public string C64 { get; set; } = "0";
    [Index(73)] public string C65 { get; set; } = "0";
    /// <summary>
    /// Property names skip C66, but the Index values run 74 then 75 without a gap; the column
    /// position comes from Index alone, so renaming or reordering properties moves nothing, while
    /// changing an Index value shifts the column.
    /// </summary>
    [Index(74)] public string C67 { get; set; } = "NULLSTRING";

    /// <summary>
    /// The final column, Index 75, defaults to a fixed text value that each row carries unless it
    /// is overwritten.
    /// </summary>
    [Index(75)] public string C68 { get; set; } = "CheckWordProducts";
}
