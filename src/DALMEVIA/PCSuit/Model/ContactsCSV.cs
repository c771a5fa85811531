/*
 * Moves contacts between CSV files and in-memory Contact and Group lists. Import reads the file
 * into a DataTable whose row 0 holds the header, using the Jet OLE DB text driver for the two
 * Outlook-style kinds and a plain comma split for the others. It then maps each later row to a
 * Contact by asking ContactsCSVFormats which column groups feed each Android data kind. Export
 * builds a table whose row 0 is the format's fixed header, adds one row per contact through the
 * Set* helpers and writes every row to the caller's writer. GetTypeIndex passes slot state between
 * successive Set* calls through the type array it marks.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace DALMEVIA.PCSuit.Model
{
    class ContactsCSV
    {
        /// <summary>
        /// Nothing is added when the file is missing or parsing returns null. Otherwise one contact
        /// per data row is appended to contactsList, which must not be null. New group names go to
        /// groupsList, which InitGroups creates when it is null.
        /// </summary>
        public static void ImportCSV(ContactImportExportHelper.Type type, string csvFilePath, ref List<Contact> contactsList, ref List<Group> groupsList)
        {
            if (System.IO.File.Exists(csvFilePath) == false)
                return;

            DataTable dt = null;
            List<string> csvHeaderString = null;
            // Only the two Outlook-style kinds use the OLE DB reader; every other kind, VCard and
            // Invalid included, goes through the line splitter.
            if (type == ContactImportExportHelper.Type.CSV_MS_OUTLOOK || type == ContactImportExportHelper.Type.CSV_GMAIL_TO_OUTLOOK)
            {
                dt = ContactsCSV.ParseCSV(csvFilePath);
            }
            else
            {
                dt = ContactsCSV.ParseCSVByLine(csvFilePath, type, out csvHeaderString);
                // The headers reach the CSVOthers instance before any row is mapped. A null list
                // is passed when the file was empty or reading failed.
                if (type == ContactImportExportHelper.Type.CSV_OTHERS)
                {
                    ContactsCSVFormats.CSVOthers.GetInstance().SetHeaders(csvHeaderString);
                }
            }

            if (dt != null) 
            {
                // ImportCSVtoContactsList is an instance method, so a throwaway instance carries
                // the call.
                ContactsCSV ccsv = new ContactsCSV();
                ccsv.ImportCSVtoContactsList(dt, type, ref contactsList, ref groupsList);
            }
        }

        /// <summary>
        /// Writes nothing when the list is null or empty, or when the type has no fixed header;
        /// CSV_OTHERS, VCard and Invalid make ParseCSVHeaderTable return null. The writer is
        /// neither flushed nor closed here.
        /// </summary>
        public static void ExportCSV(StreamWriter writer, ContactImportExportHelper.Type type, string csvFilePath, List<Contact> contactsList, List<Group> groupsList)
        {
            if (contactsList != null && contactsList.Count > 0)
            {
                DataTable dtHeader = ContactsCSV.ParseCSVHeaderTable(type);
                if (dtHeader != null)
                {
                    ContactsCSV.ParseContactsListToDataTable(ref dtHeader, type, contactsList, groupsList);
                    ContactsCSV.OutputDatatableToCSV(writer, dtHeader, csvFilePath);
                }
            }
        }

        /// <summary>
        /// Writes every row as one text line, including row 0, which carries the header names.
        /// DBNull cells print as empty because their ToString is empty.
        /// </summary>
        private static void OutputDatatableToCSV(StreamWriter writer, DataTable dt, string csvFilePath)
        {
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Every column except the last is quoted when it has a value and is a bare
                    // comma when empty. Example: cells A, say "hi", DBNull and z give "A","say
                    // ""hi""",,z.
                    for (int i = 0; i < dt.Columns.Count - 1; i++)
                    {
                        if (row[i] != null && row[i].ToString() != "")
                        {
                            // Line breaks inside a value become spaces so each record stays on one
                            // line. Embedded quotes are doubled.
                            writer.Write("\"" + row[i].ToString().Replace('\r', ' ').Replace('\n', ' ').Replace("\"", "\"\"") + "\",");
                        }
                        else
                        {
                            writer.Write(",");
                        }
                    }
                    // The last column is written with no quotes and no quote doubling; only its
                    // line breaks are replaced, and the platform newline ends the record.
                    writer.Write(row[dt.Columns.Count - 1].ToString().Replace('\r', ' ').Replace('\n', ' ') + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Adds one row per contact below the header row. For each Android data kind,
        /// GetItemIndexType gives this format's column groups, or null when the format has none.
        /// Name, note, organization, address and group membership use only the first group, while
        /// phones, emails and IMs get every group together with its type code.
        /// </summary>
        private static void ParseContactsListToDataTable(ref DataTable dt, ContactImportExportHelper.Type csvType, List<Contact> contactsList, List<Group> groupsList)
        {
            if (contactsList != null)
            {
                ContactsCSVFormats.ItemIndexType indexes = null;
                foreach(Contact contact in contactsList)
                {
                    // A new row starts with every cell DBNull, and the Set* helpers treat DBNull
                    // as a free cell.
                    DataRow row = dt.NewRow();
                    dt.Rows.Add(row);

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/name");
                    if (indexes != null)
                    {
                        SetName(ref row, indexes.index[0], contact.name);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/note");
                    if (indexes != null)
                    {
                        SetNote(ref row, indexes.index[0], contact.note);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/organization");
                    if (indexes != null)
                    {
                        SetCompany(ref row, indexes.index[0], contact.companies);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/postal-address_v2");
                    if (indexes != null)
                    {
                        SetAddress(ref row, indexes.index[0], contact.addresses);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/phone_v2");
                    // The lookup is repeated for each contact, and SetPhones, SetEmails and SetIMs
                    // write Int32.MinValue into indexes.type as they claim groups.
                    if (indexes != null)
                    {
                        SetPhones(ref row, indexes.index, indexes.type, contact.phones);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/email_v2");
                    if (indexes != null)
                    {
                        SetEmails(ref row, indexes.index, indexes.type, contact.emails);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/im");
                    if (indexes != null)
                    {
                        SetIMs(ref row, indexes.index, indexes.type, contact.ims);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/group_membership");
                    // Membership is skipped both when the lookup is null and when it lists no
                    // column group.
                    if (indexes != null && indexes.index.Length > 0)
                    {
                        SetGroupMembers(ref row, indexes.index[0], groupsList, contact.groupsMember);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one column per header name plus a first row that repeats those names, so the
        /// header becomes the first output line. CSV_OTHERS, VCard and Invalid reach the
        /// NotSupportedException. A header with a repeated name makes Columns.Add throw
        /// DuplicateNameException. Both cases are logged and return null.
        /// </summary>
        private static DataTable ParseCSVHeaderTable(ContactImportExportHelper.Type csvType)
        {
            try
            {
                string[] header = null;
                switch (csvType)
                {
                    case ContactImportExportHelper.Type.CSV_GMAIL_TO_OUTLOOK:
                        header = ContactsCSVFormats.GmailtoOutlook.Header;
                        break;
                    case ContactImportExportHelper.Type.CSV_MS_OUTLOOK:
                        header = ContactsCSVFormats.MSOutLook.Header;
                        break;
                    case ContactImportExportHelper.Type.CSV_WINDOWS_MAIL:
                        header = ContactsCSVFormats.WindowsMail.Header;
                        break;
                    case ContactImportExportHelper.Type.CSV_NOKIA:
                        header = ContactsCSVFormats.Nokia.Header;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                DataTable dt = null;
                if (header != null)
                {
                    dt = new DataTable();
                    foreach(string p in header)
                    {
                        dt.Columns.Add(p);
                    }

                    DataRow row = dt.NewRow();
                    dt.Rows.Add(row);
                    for (int i = 0; i < header.Length; i++)
                    {
                        row[i] = header[i];
                    }
                }
                return dt;
            }
            catch (Exception ex)
            {
                CoreUtils.Common.LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Row 0 is the header and is skipped. Every later row becomes a Contact appended to
        /// contactsList, even a row with no values. Each contact gets starred and times_contacted
        /// set to "0", and a field stays null when all its columns are DBNull.
        /// </summary>
        private void ImportCSVtoContactsList(DataTable csvData, ContactImportExportHelper.Type csvType, ref List<Contact> contactsList, ref List<Group> groupsList)
        {
            ContactsCSVFormats.ItemIndexType indexes = null;

            for (int i = 1; i < csvData.Rows.Count; i++)
            {
                DataRow row = csvData.Rows[i];
                if (row != null)
                {
                    Contact contact = new Contact();
                    contact.person = new Contact.Person();
                    contact.person.starred = "0";
                    contact.person.times_contacted = "0";

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/name");
                    // index is a jagged array of column groups; name and organization read only
                    // the first group.
                    if (indexes != null && indexes.index != null && indexes.index[0] != null)
                    {
                        InitName(row, indexes.index[0], ref contact.name);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/organization");
                    if (indexes != null && indexes.index != null && indexes.index[0] != null)
                    {
                        InitCompany(row, indexes.index[0], ref contact.companies);
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/postal-address_v2");
                    if (indexes != null && indexes.index != null)
                    {
                        // Each address group becomes its own Address, tagged with the type code at
                        // the same position in indexes.type.
                        for (int j = 0; j < indexes.index.Length; j++)
                        {
                            if (indexes.index[j] != null)
                            {
                                InitAddress(row, indexes.index[j], indexes.type[j], ref contact.addresses);
                            }
                        }
                    }

                    // Phones, emails and IMs walk every group the same way, pairing group j with
                    // type code j.
                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/phone_v2");
                    if (indexes != null && indexes.index != null)
                    {
                        for (int j = 0; j < indexes.index.Length; j++)
                        {
                            if (indexes.index[j] != null)
                            {
                                InitPhones(row, indexes.index[j], indexes.type[j], ref contact.phones);
                            }
                        }
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/email_v2");
                    if (indexes != null && indexes.index != null)
                    {
                        for (int j = 0; j < indexes.index.Length; j++)
                        {
                            if (indexes.index[j]!= null)
                            {
                                InitEmails(row, indexes.index[j], indexes.type[j], ref contact.emails);
                            }
                        }
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/note");
                    if (indexes != null && indexes.index != null)
                    {
                        for (int j = 0; j < indexes.index.Length; j++)
                        {
                            if (indexes.index[0] != null)
                            {
                                InitNote(row, indexes.index[0], ref contact.note);
                            }
                        }
                    }

                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/im");
                    if (indexes != null && indexes.index != null)
                    {
                        for (int j = 0; j < indexes.index.Length; j++)
                        {
                            if (indexes.index[j] != null)
                            {
                                InitIM(row, indexes.index[j], indexes.type[j], ref contact.ims);
                            }
                        }
                    }

                    // Each membership group may add contacts' ids to groupsList as well as to the
                    // contact.
                    indexes = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/group_membership");
                    if (indexes != null && indexes.index != null)
                    {
                        for (int j = 0; j < indexes.index.Length; j++)
                        {
                            if (indexes.index[j] != null)
                            {
                                InitGroupMembers(row, indexes.index[j], ref contact.groupsMember, ref groupsList);
                            }
                        }
                    }

                    contactsList.Add(contact);
                }
            }
        }

        /// <summary>
        /// Returns true when every listed cell is DBNull, and also for an empty index array. The
        /// Init* helpers use it to leave a field untouched when the row has nothing for it.
        /// ParseCSVByLine never stores an empty string, so empty fields reach here as DBNull.
        /// </summary>
        private bool IsAllValueNull(DataRow row, int[] index)
        {
            bool ret = true;
            for (int i = 0; i < index.Length; i++)
            {
                if (row[index[i]] != DBNull.Value)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Joins the non-DBNull cells with single spaces and trims the trailing one. Example: cells
        /// Ann, DBNull and Lee give "Ann Lee"; the first += works because string concatenation
        /// treats the null start as empty.
        /// </summary>
        private void InitName(DataRow row, int[] index, ref Contact.Name name)
        {
            if (!IsAllValueNull(row, index))
            {
                name = new Contact.Name();
                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        name.value += row[index[i]].ToString() + " ";
                    }
                }
                if (name.value != null)
                {
                    name.value = name.value.TrimEnd(' ');
                }
            }
        }

        /// <summary>
        /// Splits on spaces and fills the columns in order, stopping when either list runs out.
        /// Example: "Ann Lee" with three columns puts Ann in the first column and Lee in the
        /// second. A three-word name with two columns drops its last word.
        /// </summary>
        private static void SetName(ref DataRow row, int[] index, Contact.Name name)
        {
            if (name != null && !string.IsNullOrEmpty(name.value))
            {
                string[] names = name.value.Split(' ');
                for (int i = 0; i < names.Length && i < index.Length; i++)
                {
                    row[index[i]] = names[i];
                }
            }
        }
        
        /// <summary>
        /// Joins the non-DBNull cells with commas. Example: cells a, DBNull and b give "a,b".
        /// </summary>
        private void InitNote(DataRow row, int[] index, ref Contact.Note note)
        {
            if (!IsAllValueNull(row, index))
            {
                note = new Contact.Note();
                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        note.value += row[index[i]].ToString() + ",";
                    }
                }
                if (note.value != null)
                {
                    note.value = note.value.TrimEnd(',');
                }
            }
        }

        /// <summary>
        /// Commas inside the note also split it. Example: "x,y" with one column writes only x.
        /// </summary>
        private static void SetNote(ref DataRow row, int[] index, Contact.Note note)
        {
            if (note != null && !string.IsNullOrEmpty(note.value))
            {
                string[] v = note.value.Split(',');
                for (int i = 0; i < v.Length && i < index.Length; i++)
                {
                    row[index[i]] = v[i];
                }
            }
        }
        
        /// <summary>
        /// Replaces the company list with a single Company. Its name joins the non-DBNull cells
        /// with commas, and its type is 1.
        /// </summary>
        private void InitCompany(DataRow row, int[] index, ref List<Contact.Company> company)
        {
            if (!IsAllValueNull(row, index))
            {
                company = new List<Contact.Company>();

                Contact.Company c = new Contact.Company();
                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        c.name += row[index[i]].ToString() + ",";
                        c.type = 1;
                    }
                }
                if (c.name != null)
                {
                    c.name = c.name.TrimEnd(',');
                }
                company.Add(c);
            }
        }

        /// <summary>
        /// Writes the comma-separated parts of each company name into the columns by position.
        /// Example: "Acme,Sales" with two columns writes Acme to the first and Sales to the second.
        /// </summary>
        private static void SetCompany(ref DataRow row, int[] index, List<Contact.Company> company)
        {
            if (company != null && company.Count > 0)
            {
                for (int i = 0; i < company.Count; i++)
                {
                    Contact.Company c = company[i];
                    if (c != null && !string.IsNullOrEmpty(c.name))
                    {
                        string[] cName = c.name.Split(',');
                        for (int j = 0; j < cName.Length && i < index.Length && j < index.Length; j++)
                        {
                            row[index[j]] = cName[j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one Address per call instead of replacing the list, so the address groups of one
        /// row accumulate. The address text joins the group's non-DBNull cells with commas.
        /// </summary>
        private void InitAddress(DataRow row, int[] index, int type, ref List<Contact.Address> addresses)
        {
            if (!IsAllValueNull(row, index))
            {
                if (addresses == null)
                {
                    addresses = new List<Contact.Address>();
                }

                Contact.Address a = new Contact.Address();
                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        a.addr += row[index[i]].ToString() + ",";
                        a.type = type;
                    }
                }
                if (a.addr != null)
                {
                    a.addr = a.addr.TrimEnd(',');
                }
                addresses.Add(a);
            }
        }

        /// <summary>
        /// Uses the same positional split as SetCompany over the first column group, and each
        /// address starts again at that group's first column.
        /// </summary>
        private static void SetAddress(ref DataRow row, int[] index, List<Contact.Address> address)
        {
            if (address != null && address.Count > 0)
            {
                for (int i = 0; i < address.Count; i++)
                {
                    Contact.Address a = address[i];
                    if (a != null && !string.IsNullOrEmpty(a.addr))
                    {
                        string[] aAddr = a.addr.Split(',');
                        for (int j = 0; j < aAddr.Length && i < index.Length && j < index.Length; j++)
                        {
                            row[index[j]] = aAddr[j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each non-DBNull cell becomes its own Phone, tagged with the group's type.
        /// </summary>
        private void InitPhones(DataRow row, int[] index, int type, ref List<Contact.Phone> phones)
        {
            if (!IsAllValueNull(row, index))
            {
                if (phones == null)
                {
                    phones = new List<Contact.Phone>();
                }

                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        Contact.Phone p = new Contact.Phone();
                        // The "0.##" format changes only numeric cells, such as those the Jet
                        // driver types as numbers. These print with no exponent or grouping and at
                        // most two decimals. String cells pass through unchanged.
                        p.number = string.Format("{0:0.##}", row[index[i]]);
                        p.type = type;
                        phones.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the position of the column group for an item of type newType and marks that
        /// entry used by overwriting it with Int32.MinValue. The caller's array changes as a
        /// result. A null or empty array throws ArgumentException.
        /// </summary>
        private static int GetTypeIndex(int[] type, int newType)
        {
            if (type != null && type.Length > 0)
            {
                for (int i = 0; i < type.Length; i++)
                {
                    // First choice is an unused entry equal to the item's type. Example: types
                    // {1,2,3} and a phone of type 2 return 1 and leave {1,MIN,3}.
                    if (type[i] == newType && type[i] != Int32.MinValue)
                    {
                        type[i] = Int32.MinValue;
                        return i;
                    }
                }

                // When no entry matches, the first unused entry is taken. Continuing the example,
                // a second type-2 phone returns 0, and a type-5 phone then returns 2.
                for (int i = 0; i < type.Length; i++)
                {
                    if (type[i] != Int32.MinValue)
                    {
                        type[i] = Int32.MinValue;
                        return i;
                    }
                }

                // Once every entry is used, the last group is returned again.
                return type.Length - 1;
            }
            throw new ArgumentException("type");
        }

        /// <summary>
        /// Picks a column group for each phone through GetTypeIndex and writes the number into the
        /// group's first cell that is still DBNull. When the group has no free cell, the phone is
        /// not written.
        /// </summary>
        private static void SetPhones(ref DataRow row, int[][] indexList, int[] type, List<Contact.Phone> phones)
        {
            if (phones != null && phones.Count > 0)
            {
                for (int i = 0; i < phones.Count; i++)
                {
                    Contact.Phone p = phones[i];
                    int index = GetTypeIndex(type, p.type);
                    int[] indexes = indexList[index];

                    for (int j = 0; j < indexes.Length; j++)
                    {
                        if (row[indexes[j]] == DBNull.Value)
                        {
                            row[indexes[j]] = p.number;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one Email per non-DBNull cell, keeps the text as is and tags it with the group's
        /// type.
        /// </summary>
        private void InitEmails(DataRow row, int[] index, int type, ref List<Contact.Email> emails)
        {
            if (!IsAllValueNull(row, index))
            {
                if (emails == null)
                {
                    emails = new List<Contact.Email>();
                }

                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        Contact.Email e = new Contact.Email();
                        e.address = row[index[i]].ToString();
                        e.type = type;
                        emails.Add(e);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same slot logic as SetPhones, keyed on the email's type.
        /// </summary>
        private static void SetEmails(ref DataRow row, int[][] indexList, int[] type, List<Contact.Email> emails)
        {
            if (emails != null && emails.Count > 0)
            {
                for (int i = 0; i < emails.Count; i++)
                {
                    Contact.Email e = emails[i];
                    int index = GetTypeIndex(type, e.type);
                    int[] indexes = indexList[index];

                    for (int j = 0; j < indexes.Length; j++)
                    {
                        if (row[indexes[j]] == DBNull.Value)
                        {
                            row[indexes[j]] = e.address;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one InstanceMessage per non-DBNull cell. The group's type code is stored in aux
        /// as text; for example, type 3 gives "pre:3".
        /// </summary>
        private void InitIM(DataRow row, int[] index, int type, ref List<Contact.InstanceMessage> ims)
        {
            if (!IsAllValueNull(row, index))
            {
                if (ims == null)
                {
                    ims = new List<Contact.InstanceMessage>();
                }

                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        Contact.InstanceMessage im = new Contact.InstanceMessage();
                        im.msg = row[index[i]].ToString();
                        im.aux = "pre:" + type.ToString();
                        ims.Add(im);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same slot logic as SetPhones, keyed on im.type.
        /// </summary>
        private static void SetIMs(ref DataRow row, int[][] indexList, int[] type, List<Contact.InstanceMessage> ims)
        {
            if (ims != null && ims.Count > 0)
            {
                for (int i = 0; i < ims.Count; i++)
                {
                    Contact.InstanceMessage im = ims[i];    
                    int index = GetTypeIndex(type, im.type);
                    int[] indexes = indexList[index];

                    for (int j = 0; j < indexes.Length; j++)
                    {
                        if (row[indexes[j]] == DBNull.Value)
                        {
                            row[indexes[j]] = im.msg;
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// A cell may hold several ids separated by ":::". Empty pieces are dropped and the rest
        /// are trimmed, so "Friends ::: Work" yields Friends and Work. A piece made only of spaces
        /// survives the split and becomes an empty id after Trim.
        /// </summary>
        private void InitGroupMembers(DataRow row, int[] index, ref List<Contact.GroupMember> members, ref List<Group> groupsList)
        {
            if (!IsAllValueNull(row, index))
            {
                if (members == null)
                {
                    members = new List<Contact.GroupMember>();
                }

                for (int i = 0; i < index.Length; i++)
                {
                    if (row[index[i]] != DBNull.Value)
                    {
                        string[] ids = row[index[i]].ToString().Split(new string[] { ":::" }, StringSplitOptions.RemoveEmptyEntries);

                        if (ids != null)
                        {
                            for (int j = 0; j < ids.Length; j++)
                            {
                                Contact.GroupMember m = new Contact.GroupMember();
                                m.group_id = ids[j].Trim();
                                members.Add(m);

                                // Each id is also passed to InitGroups as a group name, which adds
                                // it to groupsList once.
                                ContactImportExportHelper.InitGroups(ref groupsList, ids[j].Trim());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// i counts filled columns and j walks the members, so writing stops when either runs out.
        /// </summary>
        private static void SetGroupMembers(ref DataRow row, int[] index, List<Group> groupsList, List<Contact.GroupMember> members)
        {
            if (members != null && members.Count > 0)
            {
                for (int i = 0, j = 0; j < members.Count && i < index.Length; j++)
                {
                    Contact.GroupMember member = members[j];
                    // A member whose group has system_id "Contacts" is skipped without using a
                    // column. So is a member whose id has no named group.
                    if (ContactImportExportHelper.GetGroupSystemIDFromID(groupsList, member.group_id) == "Contacts")
                        continue;
                    
                    string name = " ";
                    name = ContactImportExportHelper.GetGroupNameFromID(groupsList, member.group_id);
                    if (member != null && string.IsNullOrEmpty(name) == false)
                    {
                        row[index[i]] = name;
                        i += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Parse csv for MS Outlook format
        /// http://support.microsoft.com/kb/830483
        /// default index starts at 1
        /// </summary>
        public static DataTable ParseCSV(string csvFilePath)
        {
            // The Jet text driver treats a directory as the data source and a file in it as a
            // table. The input is therefore copied to Temp.csv in the temp folder, replacing any
            // earlier copy there.
            try
            {
                string tempFile = System.IO.Path.GetTempPath()
                                 + "Temp.csv";
                System.IO.File.Copy(csvFilePath, tempFile, true);

                string fileName = System.IO.Path.GetFileName(tempFile);
                string path = System.IO.Path.GetDirectoryName(tempFile);
                // With HDR=No the header line comes back as row 0 under generated column names.
                // This matches ImportCSVtoContactsList skipping row 0.
                string connectString = "Provider=Microsoft.Jet.OLEDB.4.0; "
                                      + "Data Source=\"" + path + "\\\"; " +
                                      "Extended Properties='TEXT;HDR=No;FMT=Delimited'";
                string selectString = "SELECT * FROM [" + fileName + "]";
                DataTable dt = new DataTable();
                OleDbDataAdapter da = new OleDbDataAdapter(selectString, connectString);
                // An InvalidOperationException from Fill is swallowed, and whatever the table then
                // holds is returned. Any other exception is logged and returns null, and in that
                // case the delete of the temp copy is not reached.
                try
                {
                    da.Fill(dt);
                }
                catch (InvalidOperationException)
                {

                }

                da.Dispose();
                File.Delete(tempFile);

                return dt;
            }
            catch (System.Exception ex)
            {
                CoreUtils.Common.LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns the first line split on commas, or null for an empty file. The StreamReader lets
        /// a byte-order mark override the detected encoding. Quotes around header names are kept,
        /// and read errors reach the caller because nothing here catches them.
        /// </summary>
        public static string[] GetCSVHeaderStringList(string csvFilePath)
        {
            Encoding encode = CoreUtils.Common.FileEncoding.GetType(csvFilePath);
            using (StreamReader sr = new StreamReader(csvFilePath, encode, true))
            {
                string line;
                string[] arrayStr = null;

                line = sr.ReadLine();

                if (line != null)
                {
                    arrayStr = line.Split(',');

                    return arrayStr;
                }
                else
                    return arrayStr;
            }
        }

        /// <summary>
        /// Row 0 holds the raw header names. An empty file gives a table with no columns or rows
        /// and a null header list. Repeated header names make Columns.Add throw; the exception is
        /// logged and the method returns null.
        /// </summary>
        public static DataTable ParseCSVByLine(string csvPath, ContactImportExportHelper.Type csvType, out List<string> csvHeaderString)
        {
            try
            {
                Encoding encode = CoreUtils.Common.FileEncoding.GetType(csvPath);
                using (StreamReader sr = new StreamReader(csvPath, encode, true))
                {
                    string line;

                    line = sr.ReadLine();

                    DataTable dt = new DataTable();

                    if (line != null)
                    {
                        csvHeaderString = new List<string>();

                        string[] arrayStr = line.Split(',');

                        foreach (string column in arrayStr)
                        {
                            dt.Columns.Add(column);
                            csvHeaderString.Add(column);
                        }

                        DataRow dr = dt.NewRow();
                        dt.Rows.Add(dr);
                        for (int i = 0; i < arrayStr.Length; i++)
                        {
                            dr[i] = arrayStr[i];
                        }
                    }
                    else
                    {
                        csvHeaderString = null;
                    }

                    // Each later line is split on every comma with no quote handling, so a quoted
                    // field that contains a comma spans two columns. Example: "Lee, Ann",x gives
                    // Lee, " Ann" and x. Fields past the header's column count are dropped, and
                    // empty fields stay DBNull.
                    while ((line = sr.ReadLine()) != null)
                    {
                        DataRow dr = dt.NewRow();
                        dt.Rows.Add(dr);

                        string[] arrayStr = line.Split(',');
                        for (int i = 0; i < arrayStr.Length && i < dt.Columns.Count; i++)
                        {
                            // Every leading and trailing quote is stripped, but doubled quotes
                            // inside a value stay doubled.
                            arrayStr[i] =  arrayStr[i].TrimStart('"');
                            arrayStr[i] = arrayStr[i].TrimEnd('"');
                            if (!String.IsNullOrEmpty(arrayStr[i] ))
                            {
                                dr[i] = arrayStr[i];
                            }
                        }
                    }

                    return dt;
                }
            }
            catch (Exception ex)
            {
                CoreUtils.Common.LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
                csvHeaderString = null;
                return null;
            }
        }
    }
}
