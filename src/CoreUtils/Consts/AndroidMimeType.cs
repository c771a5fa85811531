using PCSuitLibary.Properties;

namespace CoreUtils.Consts
{
    public static class AndroidMimeType
    {
        /// <summary>
        /// The name a contact group is shown by: a system group (Contacts, Friends, Family,
        /// Coworkers) by its localized name, any other group by its title.
        /// </summary>
        public static string ChangeGroupShowName(string systemGroup, string title)
        {
            switch (systemGroup)
            {
                case "Contacts": return ResourceLibary.My_Contacts_Group_Text;
                case "Friends": return ResourceLibary.Friends_Group_Text;
                case "Family": return ResourceLibary.Family_Group_Text;
                case "Coworkers": return ResourceLibary.Coworkers_Group_Text;
                default: return title;
            }
        }
    }
}
