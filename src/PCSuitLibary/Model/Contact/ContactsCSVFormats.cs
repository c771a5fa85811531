/*
 * Tells the contact import and export code which CSV columns hold each Android contact field for
 * every supported file layout. The fixed layouts are built once into a dictionary keyed by
 * ContactImportExportHelper.Type. CSV_OTHERS instead uses the shared CSVOthers instance, whose
 * header must first be set from the file's own header row via SetHeaders. GetItemIndexType picks
 * the layout and asks it for one MIME type. Layout.Get resolves each set's header names to column
 * positions on every call and returns a fresh ItemIndexType. An unknown csv type or MIME type
 * gives null.
 */
using System;
using System.Collections.Generic;
using PCSuitLibary.Properties;
using Type = PCSuitLibary.Model.Contact.ContactImportExportHelper.Type;

namespace PCSuitLibary.Model.Contact
{
    /// <summary>
    /// The CSV layouts of the programs contacts come from and go to: each one's header row, and
    /// for each Android MIME type the sets of columns that hold it, with the Android type number of
    /// each set (phone: 1 home, 2 mobile, 3 work, 4 work fax, 5 home fax, 6 pager, 7 other, ...;
    /// e-mail and address: 1 home, 2 work, 3 other).
    /// </summary>
    internal static class ContactsCSVFormats
    {
        /// <summary>
        /// index[i] and type[i] describe the same set; both arrays hold one entry per set, in the
        /// order the sets were added to the layout.
        /// </summary>
        internal class ItemIndexType
        {
            /// <summary>
            /// Column numbers, one array a set; a set whose columns the file lacks is null.
            /// </summary>
            public int[][] index;

            /// <summary>
            /// The Android type of each set. The CSV writer marks used slots, so every call hands
            /// out a fresh array.
            /// </summary>
            public int[] type;
        }

        /// <summary>
        /// Android data MIME types used as keys of Layout.Items; a layout with no entry for a type
        /// makes Get return null.
        /// </summary>
        private const string NAME = "vnd.android.cursor.item/name";
        private const string NOTE = "vnd.android.cursor.item/note";
        private const string ORGANIZATION = "vnd.android.cursor.item/organization";
        private const string ADDRESS = "vnd.android.cursor.item/postal-address_v2";
        private const string PHONE = "vnd.android.cursor.item/phone_v2";
        private const string EMAIL = "vnd.android.cursor.item/email_v2";
        private const string GROUP = "vnd.android.cursor.item/group_membership";

        /// <summary>
        /// A fixed layout: its header, and the columns of each MIME type by header name.
        /// </summary>
        private class Layout
        {
            public string[] Header;
            /// <summary>
            /// Per MIME type, its sets in order, each an Android type number with the header names
            /// of its columns. Several names in one set give several columns for that one type.
            /// </summary>
            public Dictionary<string, KeyValuePair<int, string[]>[]> Items = new Dictionary<string, KeyValuePair<int, string[]>[]>();

            public Layout Add(string mimeType, params KeyValuePair<int, string[]>[] sets)
            {
                // A later Add for the same MIME type replaces the earlier sets; returning this
                // lets each layout be built as one chained expression.
                Items[mimeType] = sets;
                return this;
            }

            public ItemIndexType Get(string mimeType)
            {
                KeyValuePair<int, string[]>[] sets;
                if (!Items.TryGetValue(mimeType, out sets))
                    return null;
                // Positions are looked up on every call, case-insensitively, and the first
                // matching header cell wins. A name missing from the header gives -1; fixed
                // layouts keep it, and only CSVOthers turns such a set into null.
                ItemIndexType item = new ItemIndexType { index = new int[sets.Length][], type = new int[sets.Length] };
                for (int i = 0; i < sets.Length; i++)
                {
                    item.type[i] = sets[i].Key;
                    // For NAME, "First Name", "Middle Name" and "Last Name" resolve to {1, 2, 3}
                    // under MSOutLook but to {0, 1, 2} under GmailtoOutlook.
                    item.index[i] = Array.ConvertAll(sets[i].Value,
                        column => Array.FindIndex(Header, h => string.Equals(h, column, StringComparison.OrdinalIgnoreCase)));
                }
                return item;
            }
        }

        /// <summary>
        /// Pairs one Android type number with the column names that carry it.
        /// </summary>
        private static KeyValuePair<int, string[]> Set(int type, params string[] columns)
        {
            return new KeyValuePair<int, string[]>(type, columns);
        }

        public static class MSOutLook
        {
            /// <summary>
            /// The header row in column order. Layout.Get derives every position from it, so
            /// reordering a cell moves that field and renaming it loses the field.
            /// </summary>
            public static readonly string[] Header =
            {
                "Title", "First Name", "Middle Name", "Last Name", "Suffix", "Company", "Department", "Job Title",
                "Business Street", "Business Street 2", "Business Street 3", "Business City", "Business State",
                "Business Postal Code", "Business Country/Region", "Home Street", "Home Street 2", "Home Street 3",
                "Home City", "Home State", "Home Postal Code", "Home Country/Region", "Other Street", "Other Street 2",
                "Other Street 3", "Other City", "Other State", "Other Postal Code", "Other Country/Region",
                "Assistant's Phone", "Business Fax", "Business Phone", "Business Phone 2", "Callback", "Car Phone",
                "Company Main Phone", "Home Fax", "Home Phone", "Home Phone 2", "ISDN", "Mobile Phone", "Other Fax",
                "Other Phone", "Pager", "Primary Phone", "Radio Phone", "TTY/TDD Phone", "Telex", "Account",
                "Anniversary", "Assistant's Name", "Billing Information", "Birthday", "Business Address PO Box",
                "Categories", "Children", "Directory Server", "E-mail Address", "E-mail Type", "E-mail Display Name",
                "E-mail 2 Address", "E-mail 2 Type", "E-mail 2 Display Name", "E-mail 3 Address", "E-mail 3 Type",
                "E-mail 3 Display Name", "Gender", "Government ID Number", "Hobby", "Home Address PO Box", "Initials",
                "Internet Free Busy", "Keywords", "Language", "Location", "Manager's Name", "Mileage", "Notes",
                "Office Location", "Organizational ID Number", "Other Address PO Box", "Priority", "Private",
                "Profession", "Referred By", "Sensitivity", "Spouse", "User 1", "User 2", "User 3", "User 4", "Web Page"
            };
        }

        public static class GmailtoOutlook
        {
            public static readonly string[] Header =
            {
                "First Name", "Middle Name", "Last Name", "Title", "Suffix", "Initials", "Web Page", "Gender",
                "Birthday", "Anniversary", "Location", "Language", "Internet Free Busy", "Notes", "E-mail Address",
                "E-mail 2 Address", "E-mail 3 Address", "Primary Phone", "Home Phone", "Home Phone 2", "Mobile Phone",
                "Pager", "Home Fax", "Home Address", "Home Street", "Home Street 2", "Home Street 3",
                "Home Address PO Box", "Home City", "Home State", "Home Postal Code", "Home Country", "Spouse",
                "Children", "Manager's Name", "Assistant's Name", "Referred By", "Company Main Phone",
                "Business Phone", "Business Phone 2", "Business Fax", "Assistant's Phone", "Company", "Job Title",
                "Department", "Office Location", "Organizational ID Number", "Profession", "Account",
                "Business Address", "Business Street", "Business Street 2", "Business Street 3",
                "Business Address PO Box", "Business City", "Business State", "Business Postal Code",
                "Business Country", "Other Phone", "Other Fax", "Other Address", "Other Street", "Other Street 2",
                "Other Street 3", "Other Address PO Box", "Other City", "Other State", "Other Postal Code",
                "Other Country", "Callback", "Car Phone", "ISDN", "Radio Phone", "TTY/TDD Phone", "Telex", "User 1",
                "User 2", "User 3", "User 4", "Keywords", "Mileage", "Hobby", "Billing Information",
                "Directory Server", "Sensitivity", "Priority", "Private", "Categories"
            };
        }

        public static class WindowsMail
        {
            public static readonly string[] Header =
            {
                "First Name", "Last Name", "Middle Name", "Name", "Nickname", "E-mail Address", "Home Street",
                "Home City", "Home Postal Code", "Home State", "Home Country/Region", "Home Phone", "Home Fax",
                "Mobile Phone", "Personal Web Page", "Business Street", "Business City", "Business Postal Code",
                "Business State", "Business Country/Region", "Business Web Page", "Business Phone", "Business Fax",
                "Pager", "Company", "Job Title", "Department", "Office Location", "Notes"
            };
        }

        public static class Nokia
        {
            public static readonly string[] Header =
            {
                "Title", "First name", "Middle name", "Last name", "Suffix", "Nickname", "General mobile",
                "General phone", "General fax", "Home mobile", "Home phone", "Home fax", "Business mobile",
                "Business phone", "Business fax", "Pager", "E-mail", "Home e-mail", "Business e-mail", "Company",
                "Job title", "Home street", "Home city", "Home state/province", "Home postal code", "Home country",
                "Business street", "Business city", "Business state/province", "Business postal code",
                "Business country", "Note"
            };
        }

        /// <summary>
        /// Both Outlook-style headers share this layout and differ only in the country column's
        /// suffix, passed in as country: "Home Country/Region" for MSOutLook and "Home Country" for
        /// GmailtoOutlook.
        /// </summary>
        private static Layout OutlookLayout(string[] header, string country)
        {
            // Type 0 marks the MIME types that have a single set. Two-column phone sets, such as
            // Home Phone with Home Phone 2, give both columns the same Android type.
            return new Layout { Header = header }
                .Add(NAME, Set(0, "First Name", "Middle Name", "Last Name"))
                .Add(NOTE, Set(0, "Notes"))
                .Add(ORGANIZATION, Set(1, "Company", "Job Title"))
                .Add(ADDRESS,
                    Set(1, "Home Street", "Home City", "Home State", "Home Postal Code", "Home " + country),
                    Set(2, "Business Street", "Business City", "Business State", "Business Postal Code", "Business " + country),
                    Set(3, "Other Street", "Other City", "Other State", "Other Postal Code", "Other " + country))
                .Add(PHONE,
                    Set(1, "Home Phone", "Home Phone 2"), Set(2, "Mobile Phone"), Set(3, "Business Phone", "Business Phone 2"),
                    Set(4, "Business Fax"), Set(5, "Home Fax"), Set(6, "Pager"), Set(7, "Other Phone"), Set(8, "Callback"),
                    Set(9, "Car Phone"), Set(10, "Company Main Phone"), Set(11, "ISDN"), Set(12, "Primary Phone"),
                    Set(13, "Other Fax"), Set(14, "Radio Phone"), Set(15, "Telex"), Set(16, "TTY/TDD Phone"),
                    Set(19, "Assistant's Phone"))
                .Add(EMAIL, Set(1, "E-mail Address"), Set(2, "E-mail 2 Address"), Set(3, "E-mail 3 Address"))
                .Add(GROUP, Set(0, "Categories"));
        }

        /// <summary>
        /// Built once when the class initializes. Windows Mail and Nokia have no GROUP entry, so
        /// group lookups give null for them. Nokia's phone and e-mail sets are not in type order,
        /// and the returned type array follows the order listed; its phone types are {2, 1, 3, 17,
        /// 4, 5, 6}.
        /// </summary>
        private static readonly Dictionary<Type, Layout> mLayouts = new Dictionary<Type, Layout>
        {
            { Type.CSV_MS_OUTLOOK, OutlookLayout(MSOutLook.Header, "Country/Region") },
            { Type.CSV_GMAIL_TO_OUTLOOK, OutlookLayout(GmailtoOutlook.Header, "Country") },
            {
                Type.CSV_WINDOWS_MAIL, new Layout { Header = WindowsMail.Header }
                    .Add(NAME, Set(0, "First Name", "Middle Name", "Last Name"))
                    .Add(NOTE, Set(0, "Notes"))
                    .Add(ORGANIZATION, Set(1, "Company", "Job Title"))
                    .Add(ADDRESS,
                        Set(1, "Home Street", "Home City", "Home State", "Home Postal Code", "Home Country/Region"),
                        Set(2, "Business Street", "Business City", "Business State", "Business Postal Code", "Business Country/Region"))
                    .Add(PHONE, Set(1, "Home Phone"), Set(2, "Mobile Phone"), Set(3, "Business Phone"), Set(4, "Business Fax"),
                        Set(5, "Home Fax"), Set(6, "Pager"))
                    .Add(EMAIL, Set(1, "E-mail Address"))
            },
            {
                Type.CSV_NOKIA, new Layout { Header = Nokia.Header }
                    .Add(NAME, Set(0, "First name", "Middle name", "Last name"))
                    .Add(NOTE, Set(0, "Note"))
                    .Add(ORGANIZATION, Set(1, "Company", "Job title"))
                    .Add(ADDRESS,
                        Set(1, "Home street", "Home city", "Home state/province", "Home postal code", "Home country"),
                        Set(2, "Business street", "Business city", "Business state/province", "Business postal code", "Business country"))
                    .Add(PHONE, Set(2, "General mobile", "Home mobile"), Set(1, "General phone", "Home phone"),
                        Set(3, "Business phone"), Set(17, "Business mobile"), Set(4, "Business fax"),
                        Set(5, "General fax", "Home fax"), Set(6, "Pager"))
                    .Add(EMAIL, Set(3, "E-mail"), Set(1, "Home e-mail"), Set(2, "Business e-mail"))
            },
        };

        public static ItemIndexType GetItemIndexType(Type csvType, string mimeType)
        {
            // The shared CSVOthers layout must have been set for the current file first. Before
            // any SetHeaders call its header is empty, so every set comes back null.
            if (csvType == Type.CSV_OTHERS)
                return CSVOthers.GetInstance().Get(mimeType);
            Layout layout;
            // A csv type with no fixed layout, or a MIME type the layout lacks, gives null.
            return mLayouts.TryGetValue(csvType, out layout) ? layout.Get(mimeType) : null;
        }

        /// <summary>
        /// A file of no known program: its own header row, matched by the CSVOthers_* names, tells
        /// where each field is.
        /// </summary>
        public class CSVOthers
        {
            /// <summary>
            /// One instance for the process; its layout is whatever the last SetHeaders call built,
            /// and all callers share it.
            /// </summary>
            private static readonly CSVOthers mInstance = new CSVOthers();
            private Layout mLayout = new Layout { Header = new string[0] };

            public static CSVOthers GetInstance()
            {
                return mInstance;
            }

            public void SetHeaders(List<string> headers)
            {
                // Each cell is trimmed of blanks, then of quotes, then of blanks again, so a cell
                // written as  " Mobile "  becomes Mobile. Null cells stay null, and a null list
                // gives an empty header.
                string[] header = headers == null
                    ? new string[0]
                    : headers.ConvertAll(h => h == null ? null : h.Trim().Trim('"').Trim()).ToArray();
                // The whole layout is rebuilt on every call, so sets from an earlier file's header
                // never carry over. The column names come from ResourcesContactImportExport, one
                // name per set.
                mLayout = new Layout { Header = header }
                    .Add(NAME, Set(0, ResourcesContactImportExport.CSVOthers_Name))
                    .Add(NOTE, Set(0, ResourcesContactImportExport.CSVOthers_Notes))
                    .Add(ORGANIZATION, Set(1, ResourcesContactImportExport.CSVOthers_Company))
                    .Add(ADDRESS, Set(1, ResourcesContactImportExport.CSVOthers_Address1),
                        Set(2, ResourcesContactImportExport.CSVOthers_Address2), Set(3, ResourcesContactImportExport.CSVOthers_Address3))
                    .Add(PHONE, Set(2, ResourcesContactImportExport.CSVOthers_Phone1), Set(1, ResourcesContactImportExport.CSVOthers_Phone2),
                        Set(3, ResourcesContactImportExport.CSVOthers_Phone3), Set(4, ResourcesContactImportExport.CSVOthers_Phone4),
                        Set(5, ResourcesContactImportExport.CSVOthers_Phone5), Set(7, ResourcesContactImportExport.CSVOthers_Phone6))
                    .Add(EMAIL, Set(1, ResourcesContactImportExport.CSVOthers_Email1), Set(2, ResourcesContactImportExport.CSVOthers_Email2))
                    .Add(GROUP, Set(0, ResourcesContactImportExport.CSVOthers_Group));
            }

            internal ItemIndexType Get(string mimeType)
            {
                // A set becomes null as soon as any of its columns is missing. A header holding
                // only the Phone1 name gives phone index {{k}, null, null, null, null, null}, with
                // types {2, 1, 3, 4, 5, 7}.
                ItemIndexType item = mLayout.Get(mimeType);
                if (item != null)
                {
                    for (int i = 0; i < item.index.Length; i++)
                    {
                        if (Array.IndexOf(item.index[i], -1) >= 0)
                            item.index[i] = null;
                    }
                }
                return item;
            }
        }
    }
}
