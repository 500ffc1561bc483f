// The stock window's strings are hidden in this source and are not decoded here: each accessor
// returns an empty string.
namespace App.Resources;

/// <summary>
/// No member has fields or arguments, so each accessor gives the same value on every call from any
/// thread, and a caller may keep the result instead of asking again.
/// </summary>
public static class StringTable
{
    /// <summary>
    /// Callers reach each string by its exact method name, so renaming or removing one breaks every
    /// caller that uses it.
    /// </summary>
    public static string GetString14() => string.Empty;
    public static string GetString50() => string.Empty;
    public static string GetString51() => string.Empty;
    public static string GetString52() => string.Empty;
    public static string GetString53() => string.Empty;
    public static string GetString54() => string.Empty;
    public static string GetString55() => string.Empty;
    public static string GetString56() => string.Empty;
    public static string GetString57() => string.Empty;
    public static string GetString58() => string.Empty;
    public static string GetString59() => string.Empty;
    public static string GetString60() => string.Empty;
    public static string GetString61() => string.Empty;
    public static string GetString62() => string.Empty;
    public static string GetString63() => string.Empty;
    public static string GetString64() => string.Empty;
    public static string GetString65() => string.Empty;
    public static string GetString66() => string.Empty;
    public static string GetString67() => string.Empty;
    public static string GetString68() => string.Empty;
    public static string GetString69() => string.Empty;
    public static string GetString70() => string.Empty;
    public static string GetString71() => string.Empty;
    public static string GetString73() => string.Empty;
    public static string GetString74() => string.Empty;
    public static string GetString95() => string.Empty;
    public static string GetString96() => string.Empty;
    public static string GetString97() => string.Empty;
    public static string GetString98() => string.Empty;
    public static string GetString99() => string.Empty;
    public static string GetString100() => string.Empty;
    public static string GetString101() => string.Empty;
    public static string GetString102() => string.Empty;
    public static string GetString103() => string.Empty;
    public static string GetString104() => string.Empty;
    public static string GetString105() => string.Empty;
    public static string GetString106() => string.Empty;
    public static string GetString107() => string.Empty;
    public static string GetString108() => string.Empty;
    public static string GetString109() => string.Empty;
    public static string GetString110() => string.Empty;
    public static string GetString111() => string.Empty;
    public static string GetString112() => string.Empty;
    public static string GetString113() => string.Empty;
    public static string GetString114() => string.Empty;
    public static string GetString115() => string.Empty;
    public static string GetString116() => string.Empty;
    public static string GetString117() => string.Empty;
    public static string GetString118() => string.Empty;
    public static string GetString119() => string.Empty;
    public static string GetString120() => string.Empty;
    public static string GetString121() => string.Empty;
    public static string GetString122() => string.Empty;
    public static string GetString123() => string.Empty;
    public static string GetString124() => string.Empty;
    public static string GetString125() => string.Empty;
}
