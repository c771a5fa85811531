/*
 * Progress callback reporting authentication, success, message, percentage and cancellation while
 * contacts are read.
 */
namespace PCSuitLibary.Model.Contact
{
    public delegate void ReadingGmailOutlookProgressCallBack(bool isAuthenticated, bool isSuccess, string message, float percentage, bool isCanceled);
}
