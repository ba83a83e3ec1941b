// Stand-in for the string-hiding tool's runtime (StringTable, StringDecoder).
// It decodes nothing: every id gives an empty string. The real tables are not here.

internal static class StringTable
{
    internal static string GetString(int id)
    {
        return string.Empty;
    }
}

internal static class StringDecoder
{
    internal static string cc(int id)
    {
        return string.Empty;
    }
}
