namespace PCSuitLibary.Concept
{
    /// <summary>
    /// Android's phone types, as OutlookTool maps Outlook's numbers to them.
    /// </summary>
    public enum PhoneType
    {
        PHONE_TYPE_HOME = 1,
        PHONE_TYPE_MOBILE = 2,
        PHONE_TYPE_WORK = 3,
        PHONE_TYPE_FAX_WORK = 4,
        PHONE_TYPE_PAGER = 6,
        PHONE_TYPE_OTHER = 7,
    }

    /// <summary>
    /// Android's postal address types.
    /// </summary>
    public enum AddressType
    {
        ADDRESS_TYPE_HOME = 1,
        ADDRESS_TYPE_WORK = 2,
        ADDRESS_TYPE_OTHER = 3,
    }
}
