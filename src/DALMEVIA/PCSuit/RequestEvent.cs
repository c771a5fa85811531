namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// the delegate used for json.
    /// </summary>
    internal delegate void JSONCallback(int msgid,int cmd, int errcode, string obj);

    /// <summary>
    /// the delegate used for json.
    /// </summary>
    internal delegate void JSONDataCallback(string cmd, int errcode, string obj);
}
