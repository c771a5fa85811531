/*
 * Converts between Contact objects and vCard 3.0 text in both directions. Import reads a whole
 * file, normalises its line ends, cuts it into cards at each END:VCARD line and hands each card to
 * ImportVCardLine. ImportVCardLine walks the card's property lines and relies on deQuoted to
 * decode quoted-printable values and reduce the parameters to one type word. Export sends each
 * contact through ExportVCardLine, which wraps the property lines from exportContact in BEGIN,
 * VERSION and END, and every property goes out through writeOneLineVcard. Both sides use the same
 * integer type codes for each field, so a code changed on one side must change on the other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

using CoreUtils.Common;

using PCSuitLibary.DataStruct;
using PCSuitLibary.Model.Common;

namespace PCSuitLibary.Model.Contact
{
    /// <summary>
    /// Holds only static helpers and keeps no state between calls; the caller owns the contact and
    /// group lists and the output writer. Every public entry logs and swallows exceptions, so
    /// callers get partial results rather than failures.
    /// </summary>
    internal class ContactsVCard
    {
        #region Method.Import
        /// <summary>
        /// Import contacts from a vCard file.
        /// </summary>
        /// <param name="vcardFilePathList"></param>
        /// <param name="contactsList"></param>
        /// <param name="grousList"></param>
        public static void ImportVCard(string vcardFilePathList, ref List<PCSuitLibary.DataStruct.Contact> contactsList,ref List<Group> grousList)
        {
            // Failures are caught at three levels: here for the file as a whole, once per card,
            // and once around the parsing call. A card whose parsing throws part-way is still
            // added, because ImportVCardLine assigns the new contact through ref before it reads
            // any property line, so whatever was filled in before the exception is kept. A missing
            // file returns with both lists untouched.
            try
            {
                if (!File.Exists(vcardFilePathList))
                    return;

                // FileEncoding.GetType picks the encoding to read with. The reader is also told to
                // detect byte order marks, so a BOM in the file takes precedence over that choice.
                Encoding encoding = FileEncoding.GetType(vcardFilePathList);
                using (StreamReader sw =
                    new StreamReader(vcardFilePathList, encoding, true))
                {
                    // Lines may end in CRLF or LF, whatever the system's own line end is.
                    string itemString = sw.ReadToEnd().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                    // The card separator below and the line split in ImportVCardLine both search
                    // for the exact Environment.NewLine sequence, which is why every line end is
                    // normalised to it first. Collapsing CRLF to LF before widening LF keeps
                    // existing CRLF pairs from turning into CR CR LF.
                    if (!string.IsNullOrEmpty(itemString))
                    {
                        // Splitting on END:VCARD plus a line end removes that terminator from
                        // every card, so it is appended back before parsing. For a file holding
                        // BEGIN:VCARD, FN:A and END:VCARD lines followed by a second card, the
                        // first piece is the BEGIN and FN lines alone. A last card whose END:VCARD
                        // has no line end after it keeps that text and ends in END:VCARDEND:VCARD
                        // after the append; that line parses as an unknown END property and is
                        // ignored.
                        string[] vcardlist = itemString.Split(
                            new string[] { VCardDefinition.END + Environment.NewLine },
                            StringSplitOptions.RemoveEmptyEntries);

                        // One generator serves every card in the file. Its only use is to supply
                        // the numbers that name the temporary JPEG files written for embedded
                        // photos.
                        Random rnd = new Random();

                        if (vcardlist.Length > 0)
                        {
                            for (int itemIndex = 0; itemIndex < vcardlist.Length; itemIndex++)
                            {
                                try
                                {
                                    string item = vcardlist[itemIndex];
                                    PCSuitLibary.DataStruct.Contact contact = null;
                                    // Blank lines between cards leave a leading line end on the
                                    // next piece, which would stop it matching BEGIN:VCARD. Only a
                                    // piece that starts with a line end is trimmed. Any other text
                                    // before BEGIN makes ImportVCardLine leave contact null, so
                                    // that piece is dropped. A trailing blank line after the last
                                    // card becomes a piece of just a line end, then just
                                    // END:VCARD, and is dropped the same way.
                                    if (!string.IsNullOrEmpty(item) && item.StartsWith(Environment.NewLine))
                                    {
                                        item = item.TrimStart();
                                    }

                                    try
                                    {
                                        // The groups list is passed by ref so that CATEGORIES
                                        // lines can register their group names in the caller's
                                        // list while the card is parsed.
                                        ImportVCardLine(rnd, item + VCardDefinition.END, ref contact,ref grousList);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
                                    }


                                    // contact is still null when the piece did not both start with
                                    // BEGIN:VCARD and end with END:VCARD.
                                    if (contact != null)
                                    {
                                        contactsList.Add(contact);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
            }
        }
        #endregion

        #region Method.Export
        /// <summary>
        /// Export contacts to a vCard stream.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vcardFilePath"></param>
        /// <param name="contactsList"></param>
        /// <param name="groupsList"></param>
        public static void ExportVCard(StreamWriter writer, string vcardFilePath, List<PCSuitLibary.DataStruct.Contact> contactsList, List<Group> groupsList)
        {

            // Contacts are written in list order, and a null list writes nothing. The writer
            // belongs to the caller and is flushed, not closed, after each contact, so cards
            // written before a later failure are already in the stream.
            try
            {
                if (contactsList != null)
                {
                    foreach (PCSuitLibary.DataStruct.Contact contact in contactsList)
                    {
                        try
                        {
                            ExportVCardLine(writer, contact,groupsList);
                            writer.Flush();
                        }
                        catch (Exception ex)
                        {
                            // A failure for one contact is logged and the loop goes on to the
                            // next. ExportVCardLine already catches errors raised inside a card,
                            // so what reaches here comes from writing the BEGIN, VERSION or END
                            // lines or from the flush.
                            LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
            }
        }
        #endregion

        #region Method.Import Export Helper
        /// <summary>
        /// Writes the property lines of one card in a fixed order: X-STARRED, FN, NOTE, ORG, TEL,
        /// ADR, EMAIL, the instant-message fields, PHOTO and CATEGORIES. Each list field maps its
        /// integer type code to a TYPE parameter. Code 0 means a custom label, written as TYPE=
        /// plus the label, and any code with no mapping writes the property without a parameter.
        /// type and label are reset before every entry so that one entry's parameter never carries
        /// over into the next.
        /// </summary>
        private static void exportContact(StreamWriter w, PCSuitLibary.DataStruct.Contact contact,List<Group> groupsList)
        {
            string type = null;
            string label = null;

            // Only a starred value of exactly 1 is written, and it goes out as it is. On import,
            // the mere presence of an X-STARRED line sets starred to 1, whatever its value.
            if (contact.person != null && contact.person.starred == "1")
            {
                writeOneLineVcard(w, VCardDefinition.X_STARRED, null, null, contact.person.starred, false);
            }

            if (contact.name != null && !string.IsNullOrEmpty(contact.name.value))
            {
                // With coexp true, embedded line ends become the two characters backslash and n,
                // so the name stays on one vCard line. Surrounding whitespace is trimmed first.
                writeOneLineVcard(w, VCardDefinition.FN, null, null, contact.name.value.TrimStart().TrimEnd(), true);
            }

            if (contact.note != null && !string.IsNullOrEmpty(contact.note.value))
            {
                writeOneLineVcard(w, VCardDefinition.NOTE, null, null, contact.note.value.TrimStart().TrimEnd(), true);
            }

            if (contact.companies != null)
            {
                foreach (PCSuitLibary.DataStruct.Contact.Company company in contact.companies)
                {
                    type = null;
                    label = null;
                    if (company != null)
                    {
                        // Company codes: 1 writes TYPE=WORK, 0 writes TYPE= plus the custom label,
                        // and 2 (what import gives an ORG or TITLE with no type) writes a plain
                        // ORG line. TITLE lines are imported as companies too, so they are written
                        // back as ORG.
                        if (company.type == 1)
                        {
                            type = VCardDefinition.Type.WORK_FULL;
                        }
                        else if (company.type == 0)
                        {
                            label = VCardDefinition.Type.TYPE + company.label;
                        }
                        writeOneLineVcard(w, VCardDefinition.ORG, type, label, company.name, true);
                    }
                }
            }
            if (contact.phones != null)
            {
                foreach (PCSuitLibary.DataStruct.Contact.Phone phone in contact.phones)
                {
                    type = null;
                    label = null;
                    if (phone != null)
                    {
                        // Phone codes mirror the TEL branch of ImportVCardLine: 1 home, 2 cell, 3
                        // work, 4 work fax, 5 home fax, 6 pager, 0 custom label. The fax pairs go
                        // out as one comma-joined parameter. For example, code 5 gives
                        // TEL;TYPE=HOME,FAX:number, which deQuoted reduces to HOME,FAX and the
                        // importer reads as home fax again.
                        if (phone.type == 1)
                        {
                            type = VCardDefinition.Type.HOME_FULL;
                        }
                        else if (phone.type == 2)
                        {
                            type = VCardDefinition.Type.CELL_FULL;
                        }
                        else if (phone.type == 3)
                        {
                            type = VCardDefinition.Type.WORK_FULL;
                        }
                        else if (phone.type == 6)
                        {
                            type = VCardDefinition.Type.PAGER_FULL;
                        }
                        else if (phone.type == 5)
                        {
                            type = VCardDefinition.Type.HOME_FULL + "," + VCardDefinition.Type.FAX;
                        }
                        else if (phone.type == 4)
                        {
                            type = VCardDefinition.Type.WORK_FULL + "," + VCardDefinition.Type.FAX;
                        }
                        else if (phone.type == 0)
                        {
                            label = VCardDefinition.Type.TYPE + phone.label;
                        }
                        else
                        {
                            // Code 7, which import assigns to a TEL with no type, lands here. The
                            // warning is logged and the number is still written with no parameter,
                            // for example TEL:12345.
                            LogEx.WARN("[Import]", "VCard type Unknowed, it = " + phone.type);
                        }
                        writeOneLineVcard(w, VCardDefinition.TEL, type, label, phone.number, true);
                    }
                }
            }
            if (contact.addresses != null)
            {
                foreach (PCSuitLibary.DataStruct.Contact.Address address in contact.addresses)
                {
                    type = null;
                    label = null;
                    if (address != null)
                    {
                        // Address and email codes: 1 home, 2 work, 0 custom label. Code 3, which
                        // import gives when no type is present, writes no parameter. The address
                        // text is written as stored, so structured ADR values keep their
                        // semicolons.
                        if (address.type == 1)
                        {
                            type = VCardDefinition.Type.HOME_FULL;
                        }
                        else if (address.type == 2)
                        {
                            type = VCardDefinition.Type.WORK_FULL;
                        }
                        else if (address.type == 0)
                        {
                            label = VCardDefinition.Type.TYPE + address.label;
                        }
                        writeOneLineVcard(w, VCardDefinition.ADR, type, label, address.addr, true);
                    }
                }
            }

            if (contact.emails != null)
            {
                foreach (PCSuitLibary.DataStruct.Contact.Email email in contact.emails)
                {
                    type = null;
                    label = null;
                    if (email != null)
                    {
                        // An imported EMAIL;TYPE=INTERNET arrives as code 0 with the label
                        // INTERNET, so the label branch writes it back out as EMAIL;TYPE=INTERNET.
                        if (email.type == 1)
                        {
                            type = VCardDefinition.Type.HOME_FULL;
                        }
                        else if (email.type == 2)
                        {
                            type = VCardDefinition.Type.WORK_FULL;
                        }
                        else if (email.type == 0)
                        {
                            label = VCardDefinition.Type.TYPE + email.label;
                        }
                        writeOneLineVcard(w, VCardDefinition.EMAIL, type, label, email.address, true);
                    }
                }
            }

            if (contact.ims != null)
            {
                foreach (PCSuitLibary.DataStruct.Contact.InstanceMessage ims in contact.ims)
                {
                    type = null;
                    label = null;
                    if (ims != null)
                    {
                        string newTypeString = null;
                        // Code 0 skips the protocol lookup. newTypeString stays null, so the entry
                        // falls through to the EMAIL fallback below with TYPE=INTERNET.
                        if (ims.type == 0)
                        {
                            type = VCardDefinition.Type.INTERNET_FULL;
                        }
                        else
                        {
                            // Every other code reads the protocol number after the first colon of
                            // aux. Import stores aux as pre: followed by that number, so pre:4
                            // gives 4, which is cast to Aux_Type. A null aux or a non-numeric tail
                            // throws here. ExportVCardLine catches that, so the card ends after
                            // the properties already written.
                            PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type newType = (PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type)Convert.ToInt32(ims.aux.Substring(ims.aux.IndexOf(":") + 1));
                            switch (newType)
                            {
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.GOOGLE_TALK:
                                    newTypeString = VCardDefinition.X_GTALK;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.AIM:
                                    newTypeString = VCardDefinition.X_AIM;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.ICQ:
                                    newTypeString = VCardDefinition.X_ICQ;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.QQ:
                                    newTypeString = VCardDefinition.X_QQ;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.JABBER:
                                    newTypeString = VCardDefinition.X_JABBER;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.MSN:
                                    newTypeString = VCardDefinition.X_MSN;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.YAHOO:
                                    newTypeString = VCardDefinition.X_YAHOO;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.SKYPE:
                                    newTypeString = VCardDefinition.X_SKYPE;
                                    break;
                                case PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.NETMEETING:
                                default:
                                    break;
                            }

                        }
                        // A recognised protocol is written under its own X- property with no
                        // parameters, since type and label are still null on this path, for
                        // example X-SKYPE:name.
                        if (newTypeString != null)
                        {
                            writeOneLineVcard(w, newTypeString, type, label, ims.msg, true);
                        }
                        else
                        {
                            //VCF文件不支持保存QQ、MSN，只能存为X_INSTANCEMESSAGE这种格式，因为X_INSTANCEMESSAGE不能被windows自带的联系人应用程序识别，所以降为email
                            type = VCardDefinition.Type.INTERNET_FULL;
                            writeOneLineVcard(w, VCardDefinition.EMAIL, type, label, ims.msg, true);
                        }
                    }
                }
            }

            if (contact.photos != null)
            {
                foreach (PCSuitLibary.DataStruct.Contact.Photo photo in contact.photos)
                {
                    type = null;
                    label = null;
                    if (photo != null)
                    {
                        // A photo whose file is missing is skipped without any log entry. The TYPE
                        // parameter uses the extension exactly as Path.GetExtension returns it,
                        // dot included, so a.jpg gives TYPE=.jpg. Import ignores this parameter.
                        if (File.Exists(photo.path))
                        {
                            string fileTypeString = System.IO.Path.GetExtension(photo.path);
                            type = VCardDefinition.Type.TYPE + fileTypeString;

                            //使用base64编码的图片写入文件，与vcf格式匹配。
                            label = VCardDefinition.ENCODING_BASE64;
                            string base64String = TypeConvert.ConvertFiletoBase64(photo.path);
                            // A tab is added after every line end inside the Base64 text, so each
                            // continuation line is folded, and ImportVCardLine's tab branch joins
                            // them back. coexp is false here so those line ends are kept rather
                            // than turned into the backslash-n escape.
                            base64String = base64String.Replace(Environment.NewLine, Environment.NewLine + "\t");
                            writeOneLineVcard(w, VCardDefinition.PHOTO, type, label, base64String, false);
                        }
                    }
                }
            }

            if (contact.groupsMember != null)
            {
                foreach (PCSuitLibary.DataStruct.Contact.GroupMember group in contact.groupsMember)
                {
                    if (group != null)
                    {
                        // Membership in the group whose system ID is Contacts is not exported, so
                        // only the other groups become CATEGORIES lines.
                        if (ContactImportExportHelper.GetGroupSystemIDFromID(groupsList, group.group_id) == "Contacts")
                        {
                            //skip default group 
                            continue;
                        }

                        string label2 = ContactImportExportHelper.GetGroupNameFromID(groupsList, group.group_id);

                        // Only the text after the first colon is kept, so Family:Cousins becomes
                        // Cousins. A group id that yields no name writes nothing.
                        if (label2 != null && label2.Contains(":"))
                        {
                            label2 = label2.Substring(label2.IndexOf(":") + 1);   //在vcard中不支持多级结构，所以使用最后一级的名称作为分组标识。
                        }
                        if (label2 != null)
                        {
                            writeOneLineVcard(w, VCardDefinition.CATEGORIES, null, null, label2, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one complete card, and a null contact writes nothing at all. BEGIN and VERSION
        /// come first, and END is written outside the try. Even when exportContact throws part-way,
        /// the card is closed and the next card in the stream starts cleanly.
        /// </summary>
        private static void ExportVCardLine(StreamWriter o, PCSuitLibary.DataStruct.Contact x, List<Group> groupsList)
        {
            if (x != null)
            {
                o.WriteLine(VCardDefinition.BEGIN);
                o.WriteLine(VCardDefinition.VERSION);

                try
                {
                    exportContact(o, x, groupsList);
                }
                catch (Exception ex)
                {
                    LogEx.EXCEPT("[Import]", ex.Message + ex.StackTrace);
                }

                o.WriteLine(VCardDefinition.END);

            }
        }
        #region old diplicated codes
        /// <summary>
        /// Builds item;type;label:content and leaves out any null parameter. For example, TEL with
        /// TYPE=CELL, a null label and 123 gives TEL;TYPE=CELL:123. With coexp true, each
        /// Environment.NewLine in the content becomes backslash-n, which the importer turns back
        /// into a line end. A null content writes the item followed by a bare colon. No other
        /// characters in the content are escaped.
        /// </summary>
        private static void writeOneLineVcard(StreamWriter w, string item, string type, string label, string content, bool coexp)
        {
            string value = item;
            if (type != null)
            {
                value += ";" + type;
            }
            if (label != null)
            {
                value += ";" + label;
            }

            if (coexp && content != null && content.Contains(Environment.NewLine))
            {
                content = content.Replace(Environment.NewLine, VCardDefinition.NEW_LINE);
            }
            w.WriteLine(value + ":" + content);
        }


        /// <summary>
        /// Uses the same header layout as writeOneLineVcard. It always adds the quoted-printable
        /// encoding and CHARSET=UTF8 parameters, and writes the content through
        /// QuotedPrintable.Encode with UTF8.
        /// </summary>
        private static void writeEncodeVcard(StreamWriter w, string item, string type, string label, string content)
        {
            string value = item;
            if (type != null)
            {
                value += ";" + type;
            }
            if (label != null)
            {
                value += ";" + label;
            }
            w.WriteLine(value + ";" + VCardDefinition.ENCODING_QUOTED + ";" + VCardDefinition.CHARSET_UTF8 + ":" +

                                    QuotedPrintable.Encode(content, VCardDefinition.UTF_8));
        }
        #endregion
        #endregion

        #region Method.ImportHelper
        /// <summary>
        /// Scans the parameters after the property name in splits[0] and reports at most one type
        /// word through type. Each matching parameter overwrites the one before, so
        /// TEL;TYPE=CELL;TYPE=HOME ends as HOME. HOME, WORK, CELL and INTERNET are accepted bare or
        /// with TYPE=, and charset and PREF parameters are ignored. Anything else keeps the text
        /// after its last TYPE=, so TYPE=HOME,FAX gives HOME,FAX and X-OTHER is kept whole.
        /// </summary>
        private static void deQuoted(string[] splits, ref string content, ref string type)
        {
            string charSet = null;
            for (int i = 1; i < splits.Length; i++)
            {
                string str = splits[i];
                if (str != null)
                {
                    // On the quoted-printable parameter the method decodes content and returns at
                    // once, so no parameter after it is read for a type.
                    // TEL;CELL;ENCODING=QUOTED-PRINTABLE yields CELL, while with the two
                    // parameters swapped type stays null.
                    if (str.Equals(VCardDefinition.ENCODING_QUOTED))
                    {
                        {
                            // The charset search restarts from the first parameter, so a CHARSET
                            // placed before the encoding parameter is still found. Reusing the
                            // loop index has no effect because the method returns right after.
                            // CHARSET=UTF-8 yields UTF-8 by skipping the name and the equals sign,
                            // and when no charset is given UTF-8 is assumed.
                            i = 0;
                            do
                            {
                                i++;
                            }
                            while (i < splits.Length && (!splits[i].StartsWith(VCardDefinition.CHARSET)));

                            if (i < splits.Length)
                            {
                                charSet = splits[i].Substring(VCardDefinition.CHARSET.Length + 1);
                            }
                            else
                            {
                                charSet = "UTF-8";
                            }
                        }

                        if (charSet != null)
                        {
                            content = QuotedPrintable.Decode(content, charSet);
                        }

                        return;
                    }
                    else if (str.Equals(VCardDefinition.Type.HOME) || str.Equals(VCardDefinition.Type.HOME_FULL))
                    {
                        type = VCardDefinition.Type.HOME;
                    }
                    else if (str.Equals(VCardDefinition.Type.WORK) || str.Equals(VCardDefinition.Type.WORK_FULL))
                    {
                        type = VCardDefinition.Type.WORK;
                    }
                    else if (str.Equals(VCardDefinition.Type.CELL) || str.Equals(VCardDefinition.Type.CELL_FULL))
                    {
                        type = VCardDefinition.Type.CELL;
                    }
                    else if (str.Equals(VCardDefinition.Type.INTERNET) || str.Equals(VCardDefinition.Type.INTERNET_FULL))
                    {
                        type = VCardDefinition.Type.INTERNET;
                    }
                    else if (str.StartsWith(VCardDefinition.CHARSET) || str.Equals("PREF") || str.Equals("TYPE=PREF"))
                    {
                        // A charset or preference parameter names no type.
                    }
                    else
                    {
                        int index = str.LastIndexOf(VCardDefinition.Type.TYPE);
                        if (index != -1)
                            type = str.Substring(index + VCardDefinition.Type.TYPE.Length);
                        else
                            type = str;
                    }
                }
            }
        }

        /// <summary>
        /// Parses one card into a new contact. itemString must start with BEGIN:VCARD and end with
        /// END:VCARD; otherwise contact is left as it was passed in. Each property line is split at
        /// its first colon into the name with its parameters and the value, then dispatched on the
        /// bare property name. Lines without a colon, unknown properties such as BEGIN, VERSION and
        /// END, and lines with an empty value (other than PHOTO) are skipped.
        /// </summary>
        private static void ImportVCardLine(Random rnd, string itemString, ref PCSuitLibary.DataStruct.Contact contact,ref List<Group>groups)
        {
            #region Import
            if (itemString.StartsWith(VCardDefinition.BEGIN) && itemString.EndsWith(VCardDefinition.END))
            {
                // contact is assigned before any line is read, which is why the caller keeps a
                // partly filled contact when parsing throws. Starred and the contact count start
                // at 0.
                contact = new PCSuitLibary.DataStruct.Contact();
                contact.person = new PCSuitLibary.DataStruct.Contact.Person();
                contact.person.starred = "0";
                contact.person.times_contacted = "0";
                string[] lines = itemString.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                int lineIndex = 0;
                while (lineIndex < lines.Length)
                {
                    string line = lines[lineIndex];
                    int i = line.IndexOf(':');
                    if (i == -1)
                    {
                        lineIndex++;
                        continue;
                    }
                    else
                    {
                        //parse item
                        string item = line.Substring(0, i);

                        //parse content
                        string content = string.Empty;
                        if (i < line.Length)
                        {
                            content = line.Substring(i + 1);
                        }
                        // type starts at 0 for every line, and only the field branches below
                        // change it.
                        int type = 0;// NORMAL;
                        // PHOTO is let through even with an empty value, because its data may
                        // start on the folded lines that follow.
                        if (
                            (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(item)) ||
                            (!string.IsNullOrEmpty(item) && item.StartsWith(VCardDefinition.PHOTO))
                            )
                        {
                            string[] splits = item.Split(';');

                            // A quoted-printable line ending in "=" (a soft line break) goes on
                            // in the next line.
                            if (Array.IndexOf(splits, VCardDefinition.ENCODING_QUOTED) != -1)
                            {
                                // Soft line breaks: while the value ends with = and another line
                                // follows, the = is dropped and the next whole line is appended,
                                // so ab= followed by cd becomes abcd before decoding. Consumed
                                // lines advance lineIndex so they are not parsed again as
                                // properties.
                                while (content.EndsWith("=") && lineIndex + 1 < lines.Length)
                                {
                                    content = content.Substring(0, content.Length - 1) + lines[++lineIndex];
                                }
                            }

                            string deqType = null;
                            string dequotedContentType = null;
                            int imType = 0;
                            // deQuoted runs before the switch, so every branch sees the decoded
                            // content and the reduced type word in deqType.
                            deQuoted(splits, ref content, ref deqType);
                            switch (splits[0])
                            {
                                case VCardDefinition.X_STARRED:
                                    contact.person.starred = "1";
                                    break;
                                // FN and N fill the same name field, and whichever comes first in
                                // the card wins. Semicolons become spaces and trailing spaces are
                                // trimmed, so N:Doe;John;;; gives Doe John. A backslash-n escape
                                // becomes a real line end.
                                case VCardDefinition.FN:
                                    if (contact.name == null)
                                        contact.name = new PCSuitLibary.DataStruct.Contact.Name()
                                        {
                                            value = content.Replace(';', ' ').TrimEnd(';').TrimEnd(' ').Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        };
                                    break;
                                case VCardDefinition.N:
                                    if (contact.name == null)
                                        contact.name = new PCSuitLibary.DataStruct.Contact.Name()
                                        {
                                            value = content.Replace(';', ' ').TrimEnd(';').TrimEnd(' ').Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        };
                                    break;
                                // Only the first NOTE is kept, and later ones are ignored.
                                case VCardDefinition.NOTE:
                                    if (contact.note == null)
                                        contact.note = new PCSuitLibary.DataStruct.Contact.Note()
                                        {
                                            value = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        };
                                    break;

                                case VCardDefinition.ADR:
                                    if (contact.addresses == null)
                                    {
                                        contact.addresses = new List<PCSuitLibary.DataStruct.Contact.Address>();
                                    }
                                    // Address codes: HOME gives 1, WORK gives 2, any other type
                                    // word gives 0 with that word kept as the label, and no type
                                    // at all gives 3. dequotedContentType is declared fresh for
                                    // each line, so the else-if branch always applies when deqType
                                    // is null.
                                    if (deqType != null)
                                    {
                                        if (deqType.Equals(VCardDefinition.Type.HOME))
                                        {
                                            type = 1;
                                        }
                                        else if (deqType.Equals(VCardDefinition.Type.WORK))
                                        {
                                            type = 2;
                                        }
                                        else
                                        {
                                            type = 0;
                                            dequotedContentType = deqType;
                                        }
                                    }
                                    else if (dequotedContentType == null)
                                    {
                                        type = 3;
                                    }

                                    PCSuitLibary.DataStruct.Contact.Address address = new PCSuitLibary.DataStruct.Contact.Address()
                                    {
                                        addr = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        type = type,
                                        label = dequotedContentType,
                                    };
                                    contact.addresses.Add(address);
                                    break;
                                case VCardDefinition.EMAIL:
                                    if (contact.emails == null)
                                    {
                                        contact.emails = new List<PCSuitLibary.DataStruct.Contact.Email>();
                                    }
                                    // Uses the same codes as ADR: home 1, work 2, custom 0, none
                                    // 3.
                                    if (deqType != null)
                                    {
                                        if (deqType.Equals(VCardDefinition.Type.HOME))
                                        {
                                            type = 1;
                                        }
                                        else if (deqType.Equals(VCardDefinition.Type.WORK))
                                        {
                                            type = 2;
                                        }
                                        else
                                        {
                                            type = 0;
                                            dequotedContentType = deqType;
                                        }
                                    }
                                    else if (dequotedContentType == null)
                                    {
                                        type = 3;
                                    }

                                    PCSuitLibary.DataStruct.Contact.Email email = new PCSuitLibary.DataStruct.Contact.Email()
                                    {
                                        address = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        type = type,
                                        label = dequotedContentType,
                                    };
                                    contact.emails.Add(email);
                                    break;
                                // ORG and TITLE both become Company entries: WORK gives 1, any
                                // other type word gives 0 with the word as the label, and no type
                                // gives 2. A card with both lines yields two companies.
                                case VCardDefinition.ORG:
                                    if (contact.companies == null)
                                    {
                                        contact.companies = new List<PCSuitLibary.DataStruct.Contact.Company>();
                                    }
                                    if (deqType != null)
                                    {
                                        if (deqType.Equals(VCardDefinition.Type.WORK))
                                        {
                                            type = 1;
                                        }
                                        else
                                        {
                                            type = 0;
                                            dequotedContentType = deqType;
                                        }
                                    }
                                    else if (dequotedContentType == null)
                                    {
                                        type = 2;
                                    }

                                    PCSuitLibary.DataStruct.Contact.Company org = new PCSuitLibary.DataStruct.Contact.Company()
                                    {
                                        name = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        type = type,
                                        label = dequotedContentType,
                                    };
                                    contact.companies.Add(org);
                                    break;
                                case VCardDefinition.TITLE:
                                    if (contact.companies == null)
                                    {
                                        contact.companies = new List<PCSuitLibary.DataStruct.Contact.Company>();
                                    }
                                    if (deqType != null)
                                    {
                                        if (deqType.Equals(VCardDefinition.Type.WORK))
                                        {
                                            type = 1;
                                        }
                                        else
                                        {
                                            type = 0;
                                            dequotedContentType = deqType;
                                        }
                                    }
                                    else if (dequotedContentType == null)
                                    {
                                        type = 2;
                                    }

                                    PCSuitLibary.DataStruct.Contact.Company title = new PCSuitLibary.DataStruct.Contact.Company()
                                    {
                                        name = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        type = type,
                                        label = dequotedContentType,
                                    };
                                    contact.companies.Add(title);
                                    break;
                                // Each protocol property sets its own number, which is stored in
                                // aux as pre:N, and jumps to the shared branch. exportContact
                                // reads N back and casts it to Aux_Type, so these numbers together
                                // with that enum decide which X- property is written back. A bare
                                // X_INSTANCEMESSAGE line keeps imType 0.
                                case VCardDefinition.X_GTALK:
                                    imType = 5;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;
                                case VCardDefinition.X_AIM:
                                    imType = 0;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;
                                case VCardDefinition.X_ICQ:
                                    imType = 6;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;
                                case VCardDefinition.X_JABBER:
                                    imType = 7;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;
                                case VCardDefinition.X_MSN:
                                    imType = 1;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;

                                case VCardDefinition.X_QQ:
                                    imType = 4;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;

                                case VCardDefinition.X_SKYPE:
                                    imType = 3;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;
                                case VCardDefinition.X_YAHOO:
                                    imType = 2;
                                    goto case VCardDefinition.X_INSTANCEMESSAGE;
                                case VCardDefinition.X_INSTANCEMESSAGE:    //X_INSTANCEMESSAGE只用于将那些不被Windows原生Contact程序识别的字段暂时先放到这个字段，并不是为了兼容以X_INSTANCEMESSAGE出现的字段
                                    if (contact.ims == null)
                                    {
                                        contact.ims = new List<PCSuitLibary.DataStruct.Contact.InstanceMessage>();
                                    }

                                    // Every imported instant-message entry gets type 3, which
                                    // sends export down the aux lookup instead of the code-0 EMAIL
                                    // path.
                                    PCSuitLibary.DataStruct.Contact.InstanceMessage ims = new PCSuitLibary.DataStruct.Contact.InstanceMessage()
                                    {
                                        msg = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        aux = "pre:" + imType.ToString(),
                                        type = 3
                                    };
                                    contact.ims.Add(ims);
                                    break;
                                case VCardDefinition.TEL:
                                    if (contact.phones == null)
                                    {
                                        contact.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                                    }
                                    // Phone codes: HOME 1, WORK 3, CELL 2, a word containing both
                                    // HOME and FAX 5, WORK and FAX 4, PAGER 6, anything else 0
                                    // with the word as the label, no type 7. Exact matches are
                                    // tried before the contains tests, so HOME alone gives 1 and
                                    // HOME,FAX gives 5.
                                    if (deqType != null)
                                    {
                                        if (deqType.Equals(VCardDefinition.Type.HOME))
                                        {
                                            // Home phone
                                            type = 1;
                                        }
                                        else if (deqType.Equals(VCardDefinition.Type.WORK))
                                        {
                                            // Work phone
                                            type = 3;
                                        }
                                        else if (deqType.Equals(VCardDefinition.Type.CELL))
                                        {
                                            // Mobile phone
                                            type = 2;
                                        }
                                        else if (deqType.Contains(VCardDefinition.Type.HOME) && deqType.Contains(VCardDefinition.Type.FAX))
                                        {
                                            //Home FAX
                                            type = 5;
                                        }
                                        else if (deqType.Contains(VCardDefinition.Type.WORK) && deqType.Contains(VCardDefinition.Type.FAX))
                                        {
                                            //Work FAX
                                            type = 4;
                                        }
                                        else if (deqType.Contains(VCardDefinition.Type.PAGER))
                                        {
                                            type = 6;
                                        }
                                        else
                                        {
                                            type = 0;
                                            dequotedContentType = deqType;
                                        }
                                    }
                                    else if (dequotedContentType == null)
                                    {
                                        type = 7;
                                    }

                                    PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone()
                                    {
                                        number = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine),
                                        type = type,
                                        label = dequotedContentType,
                                    };
                                    contact.phones.Add(phone);
                                    break;
                                case VCardDefinition.PHOTO:
                                    if (contact.photos == null)
                                    {
                                        contact.photos = new List<PCSuitLibary.DataStruct.Contact.Photo>();
                                    }

                                    // Folded photo data: each following line that starts with four
                                    // spaces, a tab or a space is appended without its leading
                                    // whitespace, and the four-space case also trims trailing
                                    // spaces. The loop stops at the first line with no leading
                                    // whitespace, normally the card's closing END:VCARD line.
                                    while (lineIndex < lines.Length)
                                    {
                                        ++lineIndex;
                                        if (lines[lineIndex].StartsWith(VCardDefinition.NEW_LINE_1SPACE))
                                        {
                                            content += lines[lineIndex].Trim(' ');
                                        }
                                        else if (lines[lineIndex].StartsWith("\t"))
                                        {
                                            content += lines[lineIndex].TrimStart('\t');
                                        }
                                        else if (lines[lineIndex].StartsWith(" "))
                                        {
                                            content += lines[lineIndex].TrimStart(' ');
                                        }
                                        else
                                        {
                                            break;
                                        }


                                    }


                                    // Only a parameter equal to ENCODING=BASE64 marks embedded
                                    // data. The joined text is decoded, turned into an image and
                                    // saved as a JPEG in the temp folder, named by the shared
                                    // random number, and the contact keeps that path. Without that
                                    // parameter, the value is taken as a file path exactly as
                                    // written.
                                    if (Array.IndexOf(splits, VCardDefinition.ENCODING_BASE64) != -1)
                                    {
                                        byte[] temBytes = Convert.FromBase64String(content);
                                        using (Image image = TypeConvert.Bytes2Image(temBytes))
                                        {
                                            string path = Path.GetTempPath() + rnd.Next().ToString() + ".jpg";
                                            image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                                            PCSuitLibary.DataStruct.Contact.Photo photouuu = new PCSuitLibary.DataStruct.Contact.Photo()
                                            {
                                                path = path
                                            };
                                            contact.photos.Add(photouuu);
                                        }
                                    }
                                    else        //Not base64, treat it as file path.
                                    {
                                        PCSuitLibary.DataStruct.Contact.Photo photoee = new PCSuitLibary.DataStruct.Contact.Photo()
                                        {
                                            path = content
                                        };
                                        contact.photos.Add(photoee);
                                    }
                                    // continue skips the lineIndex++ at the bottom, because the
                                    // folding loop already stopped on the next unread line. That
                                    // line must still be parsed as a property of its own.
                                    continue;
                                case VCardDefinition.CATEGORIES:
                                    if (contact.groupsMember == null)
                                    {
                                        contact.groupsMember = new List<PCSuitLibary.DataStruct.Contact.GroupMember>();
                                    }

                                    // The category text, with backslash-n turned into a line end,
                                    // is given to InitGroups together with the caller's group
                                    // list. The same text is also stored directly as the member's
                                    // group_id.
                                    ContactImportExportHelper.InitGroups(ref groups, content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine));
                                    PCSuitLibary.DataStruct.Contact.GroupMember groupsMember = new PCSuitLibary.DataStruct.Contact.GroupMember()
                                    {
                                        group_id = content.Replace(VCardDefinition.NEW_LINE, Environment.NewLine)
                                    };
                                    contact.groupsMember.Add(groupsMember);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    lineIndex++;

                }
            }
            #endregion
        }
        #endregion

        #region Constants.import
        /// <summary>
        /// Holds the literal property names, parameters and separators shared by the import and
        /// export paths. Matching against them is exact and case-sensitive, because the code
        /// compares with Equals, StartsWith, EndsWith and Array.IndexOf.
        /// </summary>
        private static class VCardDefinition
        {
            public const string BEGIN = "BEGIN:VCARD";
            /// <summary>
            /// Written as the second line of every exported card. Import does not check the
            /// version.
            /// </summary>
            public const string VERSION = "VERSION:3.0";
            public const string END = "END:VCARD";


            public const string FN = "FN";
            public const string N = "N";
            public const string ORG = "ORG";
            public const string TITLE = "TITLE";
            public const string NOTE = "NOTE";
            public const string EMAIL = "EMAIL";
            public const string TEL = "TEL";
            public const string ADR = "ADR";
            public const string PHOTO = "PHOTO";
            public const string CATEGORIES = "CATEGORIES";

            /// <summary>
            /// deQuoted and the soft-break loop in ImportVCardLine both match this exact parameter
            /// text.
            /// </summary>
            public const string ENCODING_QUOTED = "ENCODING=QUOTED-PRINTABLE";
            public const string ENCODING_BASE64 = "ENCODING=BASE64";
            public const string CHARSET = "CHARSET";
            /// <summary>
            /// CHARSET_UTF8 and UTF_8 are used only by writeEncodeVcard: the first as the written
            /// parameter, the second as the encoder's charset name.
            /// </summary>
            public const string CHARSET_UTF8 = "CHARSET=UTF8";
            public const string UTF_8 = "UTF8";

            /// <summary>
            /// Two characters, a backslash and n, that stand for a line end inside a single-line
            /// value. writeOneLineVcard produces them and the importer turns them back into line
            /// ends.
            /// </summary>
            public const string NEW_LINE = @"\n";


            /* Not in the spec, but phone managers give these */
            public const string X_INSTANCEMESSAGE = "X_INSTANCEMESSAGE";
            public const string X_GTALK = "X-GTALK";
            public const string X_AIM = "X-AIM";
            public const string X_ICQ = "X-ICQ";
            public const string X_QQ = "X-QQ";
            public const string X_JABBER = "X-JABBER";
            public const string X_MSN = "X-MSN";
            public const string X_YAHOO = "X-YAHOO";
            public const string X_SKYPE = "X-SKYPE";
            public const string X_STARRED = "X-STARRED";

            /// <summary>
            /// Each _FULL form is TYPE= followed by the bare word. Export always writes the full
            /// form, and deQuoted accepts either form for HOME, WORK, CELL and INTERNET.
            /// </summary>
            public static class Type
            {
                public const string TYPE = "TYPE=";
                public const string HOME = "HOME";
                public const string HOME_FULL = TYPE + HOME;
                public const string WORK = "WORK";
                public const string WORK_FULL = TYPE + WORK;
                public const string CELL = "CELL";
                public const string CELL_FULL = TYPE + CELL;
                public const string FAX = "FAX";
                public const string FAX_FULL = TYPE + FAX;
                public const string PAGER = "PAGER";
                public const string PAGER_FULL = TYPE + PAGER;
                public const string INTERNET = "INTERNET";
                public const string INTERNET_FULL = TYPE + INTERNET;
            }

            /// <summary>
            /// Four spaces. The PHOTO folding loop tests this prefix before the tab and
            /// single-space cases.
            /// </summary>
            public const string NEW_LINE_1SPACE = @"    ";
        }
        #endregion
    }
}
