namespace DALMEVIA.PCSuit.Model
{
    /// <summary>
    /// 回调委托进程回调
    /// </summary>
    /// <param name="isAuthenticated">是否已认证</param>
    /// <param name="isSuccess">是否成功</param>
    /// <param name="message">消息</param>
    /// <param name="percentage">百分比</param>
    /// <param name="isCanceled">是否取消</param>
    public delegate void ReadingGmailOutlookProgressCallBack(bool isAuthenticated, bool isSuccess, string message, float percentage, bool isCanceled);
}
