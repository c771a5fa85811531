/*
 * Describes a contact account by name, type, sync flag, visibility and read-only state, and
 * defines fixed account names and an account type shared by callers.
 */
using PCSuitLibary.Properties;

namespace PCSuitLibary.DataStruct
{
    public class ContactAccount : IDAttribute
    {
        public const string ALL_ACCOUNT_TYPE = "com.norvitec";
        public const string SIM_ACCOUNT_NAME = "sim";
        public const string SIM_G_ACCOUNT_NAME = "g-contacts";
        public const string SIM_C_ACCOUNT_NAME = "c-contacts";

        public static string ALL_ACCOUNT_NAME = ResourceLibary.All_Account_Name;

        private static int id = 10000;
        /// <summary>
        /// Each read returns the current counter and then adds one, so the first read gives 10000
        /// and the next gives 10001. The counter is static and shared process-wide.
        /// </summary>
        public static int pririlor_id
        {
            get { return id++; }
        }
        public string account_name;
        public string account_type;
        public string should_sync;
        public bool isVisible;
        public bool isReadOnly;

        /// <summary>
        /// New accounts start visible; isReadOnly keeps the default of false.
        /// </summary>
        public ContactAccount()
        {
            isVisible = true;
        }
    }
}
