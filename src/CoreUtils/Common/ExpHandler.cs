namespace CoreUtils.Common
{
    /// <summary>
    /// Named by AppMarketHelper's usings; the library's exceptions are caught and logged where they occur.
    /// </summary>
    static class ExpHandler
    {
    }
}
