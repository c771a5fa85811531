/*
 * Reads and writes contacts as vCard text. ImportVCard splits a file into cards at each END:VCARD
 * line and passes each card to ParseLines. ParseLines builds one Contact per card and uses
 * ParseHeaderValues to turn each line's parameters into a type code or label, and to decode
 * quoted-printable values; CATEGORIES lines also register groups in the caller's group list.
 * ExportVCard walks the contacts and, through ExportContactLines and ExportOneContact, writes a
 * BEGIN/VERSION/END block per contact, with every property line built by WriteOneLine. The integer
 * type codes chosen on import are the ones export maps back to TYPE parameters, and line breaks
 * inside values travel as a literal \n in both directions. Failures are logged and skip only the
 * card or contact being handled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

using CoreUtils.Common;

namespace DALMEVIA.PCSuit.Model
{
    /// <summary>
    /// Holds only static members; callers supply the writer or file path and the lists, and import
    /// fills those lists in place.
    /// </summary>
    class ContactsVCard
    {
        /// <summary>
        /// Property names, parameters and fixed lines used both for writing cards and for matching
        /// parsed lines. Matching is exact and case-sensitive, so a lower-case or prefixed property
        /// name is not recognised.
        /// </summary>
        private static class VCardProperties
        {
            // 开始和结束，不需要value
            public const string BEGIN = "BEGIN:VCARD";

            /// <summary>
            /// Written as a whole line right after BEGIN; on import the VERSION line reaches the
            /// switch's default case and is ignored.
            /// </summary>
            public const string VERSION = "VERSION:3.0";

            public const string END = "END:VCARD";

            // 联系人常见内容
            public const string FN = "FN";

            public const string N = "N";
            public const string ORG = "ORG";

            public const string TITLE = "TITLE";

            public const string NOTE = "NOTE";

            public const string EMAIL = "EMAIL";

            public const string TEL = "TEL";

            public const string ADR = "ADR";
            // 照片
            public const string PHOTO = "PHOTO";

            // 组ID
            public const string CATEGORIES = "CATEGORIES";

            // 编码
            public const string ENCODING_QUOTED = "ENCODING=QUOTED-PRINTABLE";

            /// <summary>
            /// Written as the last parameter of a PHOTO line. Import treats the value as base64
            /// only when this is the last parameter that ParseHeaderValues does not recognise,
            /// because that parameter becomes the type string.
            /// </summary>
            public const string ENCODING_BASE64 = "ENCODING=BASE64";

            /// <summary>
            /// Used as a prefix: the charset name is the text after CHARSET plus one more character
            /// for the '='.
            /// </summary>
            public const string CHARSET = "CHARSET";

            /// <summary>
            /// Written by WriteOneLineQuotedPrintable, which passes the bare UTF8 name to the
            /// encoder.
            /// </summary>
            public const string CHARSET_UTF8 = "CHARSET=UTF8";

            public const string UTF_8 = "UTF8";

            /// <summary>
            /// Export writes the _FULL forms. ParseHeaderValues accepts either form and reduces
            /// both to the short word, which is what ParseLines compares against.
            /// </summary>
            public static class Type
            {
                //邮箱头使用的一个词
                public const string TYPE = "TYPE=";

                public const string HOME = "HOME";
                public const string HOME_FULL = "TYPE=HOME";

                public const string WORK = "WORK";
                public const string WORK_FULL = "TYPE=WORK";

                public const string CELL = "CELL";
                public const string CELL_FULL = "TYPE=CELL";

                public const string FAX = "FAX";
                public const string FAX_FULL = "TYPE=FAX";

                public const string PAGER = "PAGER";
                public const string PAGER_FULL = "TYPE=PAGER";

                public const string INTERNET = "INTERNET";
                public const string INTERNET_FULL = "TYPE=INTERNET";
            }

            //instanceMessage类型
            public const string X_INSTANCEMESSAGE = "X_INSTANCEMESSAGE";

            //即时消息类型
            public const string X_GTALK = "X-GTALK";

            /// <summary>
            /// Each X- name here maps to a fixed pre number that import stores in the IM's aux text
            /// and export maps back to this name.
            /// </summary>
            public const string X_AIM = "X-AIM";

            public const string X_ICQ = "X-ICQ";

            public const string X_QQ = "X-QQ";

            public const string X_JABBER = "X-JABBER";

            public const string X_MSN = "X-MSN";

            public const string X_YAHOO = "X-YAHOO";

            public const string X_SKYPE = "X-SKYPE";

            //星标联系人
            public const string X_STARRED = "X-STARRED";
        }

        /// <summary>
        /// Appends each card parsed from the file to contactsList, and lets CATEGORIES lines add
        /// groups to grousList. A missing or empty file leaves both lists unchanged, and read
        /// errors are logged rather than thrown.
        /// </summary>
        public static void ImportVCard(string vcardFilePathList, ref List<Contact> contactsList, ref List<Group> grousList)
        {
            try
            {
                if (!File.Exists(vcardFilePathList))
                {
                    return;
                }

                // The detected encoding is a first guess; the true flag lets a byte-order mark in
                // the file override it.
                Encoding ifileEncoding = CoreUtils.Common.FileEncoding.GetType(vcardFilePathList);
                using (StreamReader sr = new StreamReader(vcardFilePathList, ifileEncoding, true))
                {
                    string avcardContent = sr.ReadToEnd();
                    if (!string.IsNullOrEmpty(avcardContent))
                    {
                        // Cards are separated by END:VCARD followed by Environment.NewLine, so
                        // every piece loses its terminator and must have it re-appended before
                        // parsing. A file whose line breaks differ from Environment.NewLine is not
                        // divided here. Empty pieces, such as the one after the final terminator,
                        // are dropped.
                        string[] vcards = avcardContent.Split(new string[] { VCardProperties.END + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        // One generator serves the whole import and names the temporary photo
                        // files of all cards.
                        Random random = new Random();
                        if (vcards.Length > 0)
                        {
                            for (int k = 0; k < vcards.Length; k++)
                            {
                                try
                                {
                                    string vcardItem = vcards[k];
                                    Contact contact = null;

                                    // Blank lines between cards leave the next piece starting with
                                    // a line break; trimming it lets the BEGIN:VCARD check in
                                    // ParseLines succeed.
                                    if (vcardItem != null && vcardItem.StartsWith(Environment.NewLine))
                                    {
                                        vcardItem = vcardItem.TrimStart();
                                    }

                                    try
                                    {
                                        // END:VCARD is appended back so the EndsWith check in
                                        // ParseLines passes. A last card with no line break after
                                        // its terminator keeps its own END and gets a second one
                                        // on the same line, which ParseLines ignores as an unknown
                                        // key. ParseLines creates the contact before reading
                                        // fields, so if it throws part-way, the fields read so far
                                        // are kept and the contact is still added below.
                                        ParseLines(random, vcardItem + VCardProperties.END, ref contact, ref grousList);
                                    }
                                    catch (Exception exception)
                                    {
                                        LogEx.WARN("[Import]", exception.Message + exception.StackTrace);
                                    }
                                    // ParseLines leaves contact null when the piece does not start
                                    // with BEGIN:VCARD; such a piece adds nothing, even if a card
                                    // follows stray text in it.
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

        /// <summary>
        /// Writes one card per non-null contact to writer, which the caller opens and closes. A
        /// null list writes nothing.
        /// </summary>
        public static void ExportVCard(StreamWriter writer, string vcardFilePath, List<Contact> contactsList, List<Group> groupsList)
        {
            try
            {
                if (contactsList != null)
                {
                    foreach (Contact contact in contactsList)
                    {
                        try
                        {
                            ExportContactLines(writer, contact, groupsList);
                            // Flushing after each contact means cards already written reach the
                            // stream even if a later contact fails.
                            writer.Flush();
                        }
                        catch (Exception ex)
                        {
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

        /// <summary>
        /// Writes the lines between BEGIN and END in a fixed order: star, name, note, companies,
        /// phones, addresses, emails, IMs, photos, then group categories. Each list item gets
        /// either a TYPE parameter chosen from its code or, for code 0, TYPE= followed by its own
        /// label; any other code gets neither. An exception stops the remaining lines of this
        /// contact, and ExportContactLines still closes the card.
        /// </summary>
        private static void ExportOneContact(StreamWriter stream, Contact contact, List<Group> groupsList)
        {
            string type = null;
            string lable = null;

            // Only a starred contact gets this line, and its value is written unescaped because it
            // is always 1 here.
            if ((contact.person != null) && (contact.person.starred == "1"))
                WriteOneLine(stream, VCardProperties.X_STARRED, null, null, contact.person.starred, false);

            // Only FN is written for the name, so a name imported from an N line comes back as FN
            // on the next import.
            if ((contact.name != null) && !String.IsNullOrEmpty(contact.name.value))
                WriteOneLine(stream, VCardProperties.FN, null, null, contact.name.value, true);

            if ((contact.note != null) && !String.IsNullOrEmpty(contact.note.value))
                WriteOneLine(stream, VCardProperties.NOTE, null, null, contact.note.value, true);

            if (contact.companies != null)
            {
                foreach (Contact.Company company in contact.companies)
                {
                    // Reset for each item so a parameter from the previous item is never reused.
                    type = lable = null;

                    if (company != null)
                    {
                        // Codes match ParseLines for ORG and TITLE: 1 is work and 0 carries a
                        // label. Code 2, which import gives to an untyped ORG, is written with no
                        // parameter. Companies imported from TITLE are written back as ORG.
                        if (company.type == 1)
                            type = VCardProperties.Type.WORK_FULL;
                        else if (company.type == 0)
                            lable = VCardProperties.Type.TYPE + company.label;

                        WriteOneLine(stream, VCardProperties.ORG, type, lable, company.name, true);
                    }
                }
            }

            if (contact.phones != null)
            {

                foreach (Contact.Phone phone in contact.phones)
                {
                    type = lable = null;


                    if (phone != null)
                    {
                        //是否显示TYPE后为结尾的
                        if (phone.type == 1)
                            type = VCardProperties.Type.HOME_FULL;
                        else if (phone.type == 2)
                            type = VCardProperties.Type.CELL_FULL;
                        else if (phone.type == 3)
                            type = VCardProperties.Type.WORK_FULL;
                        else if (phone.type == 6)
                            type = VCardProperties.Type.PAGER_FULL;
                        else if (phone.type == 5)
                            type = VCardProperties.Type.HOME_FULL + "," + VCardProperties.Type.FAX;
                        else if (phone.type == 4)
                            type = VCardProperties.Type.WORK_FULL + "," + VCardProperties.Type.FAX;
                        else if (phone.type == 0)
                            lable = VCardProperties.Type.TYPE + phone.label;
                        else
                            LogEx.WARN("[Import]", "VCard type Unknowed, it = " + phone.type);

                        WriteOneLine(stream, VCardProperties.TEL, type, lable, phone.number, true);
                    }
                }
            }

            if (contact.addresses != null)
            {
                foreach (Contact.Address address in contact.addresses)
                {
                    type = lable = null;

                    if (address != null)
                    {
                        // Address and email codes are 1 home, 2 work and 0 labelled; the 3 that
                        // import gives to an untyped line is written with no parameter.
                        if (address.type == 1)
                            type = VCardProperties.Type.HOME_FULL;
                        else if (address.type == 2)
                            type = VCardProperties.Type.WORK_FULL;
                        else if (address.type == 0)
                            lable = VCardProperties.Type.TYPE + address.label;

                        WriteOneLine(stream, VCardProperties.ADR, type, lable, address.addr, true);
                    }
                }
            }

            if (contact.emails != null)
            {
                foreach (Contact.Email email in contact.emails)
                {
                    type = lable = null;

                    if (email != null)
                    {
                        if (email.type == 1)
                            type = VCardProperties.Type.HOME_FULL;
                        else if (email.type == 2)
                            type = VCardProperties.Type.WORK_FULL;
                        else if (email.type == 0)
                            lable = VCardProperties.Type.TYPE + email.label;

                        WriteOneLine(stream, VCardProperties.EMAIL, type, lable, email.address, true);
                    }
                }
            }

            if (contact.ims != null)
            {
                foreach (Contact.InstanceMessage instanceMessage in contact.ims)
                {
                    type = lable = null;

                    if (instanceMessage != null)
                    {
                        string propertys = null;

                        // Code 0 skips the lookup and uses the EMAIL form below. Otherwise aux
                        // must hold a number after its first colon, as in the pre:4 that
                        // ParseLines stores for X-QQ; that number is cast to Aux_Type. Text
                        // without a number there makes Convert throw and ends this contact's
                        // remaining lines.
                        if (instanceMessage.type != 0)
                        {
                            Contact.InstanceMessage.Aux_Type aux_type = (Contact.InstanceMessage.Aux_Type)Convert.ToInt32(instanceMessage.aux.Substring((instanceMessage.aux.IndexOf(":") + 1)));
                            switch (aux_type)
                            {
                                case Contact.InstanceMessage.Aux_Type.NETMEETING:
                                    //有类型的邮箱类型写入没有意义
                                    break;
                                case Contact.InstanceMessage.Aux_Type.AIM:
                                    propertys = VCardProperties.X_AIM;
                                    break;
                                case Contact.InstanceMessage.Aux_Type.MSN:
                                    propertys = VCardProperties.X_MSN;
                                    break;
                                case Contact.InstanceMessage.Aux_Type.YAHOO:
                                    propertys = VCardProperties.X_YAHOO;
                                    break;
                                case Contact.InstanceMessage.Aux_Type.SKYPE:
                                    propertys = VCardProperties.X_SKYPE;
                                    break;
                                case Contact.InstanceMessage.Aux_Type.QQ:
                                    propertys = VCardProperties.X_QQ;
                                    break;
                                case Contact.InstanceMessage.Aux_Type.GOOGLE_TALK:
                                    propertys = VCardProperties.X_GTALK;
                                    break;
                                case Contact.InstanceMessage.Aux_Type.ICQ:
                                    propertys = VCardProperties.X_ICQ;
                                    break;
                                case Contact.InstanceMessage.Aux_Type.JABBER:
                                    propertys = VCardProperties.X_JABBER;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // An IM with no X- property (code 0, NETMEETING or an unlisted value) is
                        // written as EMAIL;TYPE=INTERNET. On import such a line becomes an email
                        // labelled INTERNET rather than an IM.
                        if (propertys != null)
                        {
                            WriteOneLine(stream, propertys, type, lable, instanceMessage.msg, true);
                        }
                        else
                        {
                            type = VCardProperties.Type.INTERNET_FULL;
                            WriteOneLine(stream, VCardProperties.EMAIL, type, lable, instanceMessage.msg, true);
                        }
                    }
                }
            }

            if (contact.photos != null)
            {
                foreach (Contact.Photo photo in contact.photos)
                {
                    type = lable = null;

                    // Only photos whose file still exists are written. The TYPE parameter is the
                    // extension including its dot, e.g. TYPE=.jpg.
                    if ((photo != null) && File.Exists(photo.path))
                    {
                        string extension = Path.GetExtension(photo.path);

                        type = VCardProperties.Type.TYPE + extension;
                        lable = VCardProperties.ENCODING_BASE64;
                        //图片base64编码
                        byte[] imgBytes;
                        // The image file is held open only long enough to get its bytes; disposing
                        // the Image releases the file.
                        using (Image img = Image.FromFile(photo.path))
                        {
                            imgBytes = TypeConvert.Image2Bytes(img);
                        }

                        // valueLength ends as the index of the last non-zero byte, so trailing
                        // zero bytes are not encoded. Example: bytes {7, 9, 0, 0} stop the loop at
                        // j = 1, and 1 + 1 = 2 bytes are encoded. Index 0 is never tested: a
                        // one-byte array is encoded whole, and an array that is zero after its
                        // first byte encodes two bytes.
                        int valueLength = 0;

                        if (imgBytes != null)
                        {
                            for (int j = imgBytes.Length - 1; j > 0; j--)
                            {
                                valueLength = j;
                                if (imgBytes[j] != 0)
                                {
                                    break;
                                }
                            }
                        }

                        // 获取真实的字节长度
                        String photoContent = Convert.ToBase64String(imgBytes, 0, valueLength + 1, Base64FormattingOptions.InsertLineBreaks);
                        // InsertLineBreaks breaks the base64 text every 76 characters. Prefixing
                        // each following line with a tab folds it, and the PHOTO case in
                        // ParseLines appends tab-led lines back onto the value. isCheckNewLine is
                        // false below so these breaks are not escaped.
                        photoContent = photoContent.Replace(Environment.NewLine, Environment.NewLine + "\t");

                        WriteOneLine(stream, VCardProperties.PHOTO, type, lable, photoContent, false);
                    }
                }
            }

            // Memberships whose group system ID is Contacts are not written. Any other group name
            // is cut after its first colon (x:Friends becomes Friends) and written as one
            // CATEGORIES line per membership.
            if (contact.groupsMember != null)
            {
                foreach (Contact.GroupMember groupMember in contact.groupsMember)
                {
                    if (groupMember != null && ContactImportExportHelper.GetGroupSystemIDFromID(groupsList, groupMember.group_id) != "Contacts")
                    {
                        string groupStr = ContactImportExportHelper.GetGroupNameFromID(groupsList, groupMember.group_id);

                        if (groupStr != null && groupStr.Contains(":"))
                        {
                            groupStr = groupStr.Substring(groupStr.IndexOf(":") + 1);
                        }

                        if (groupStr != null)
                        {
                            WriteOneLine(stream, VCardProperties.CATEGORIES, null, null, groupStr, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brackets the body with BEGIN:VCARD, VERSION:3.0 and END:VCARD. The body runs in its own
        /// try, so an exception inside it is logged and the card is still closed, keeping the
        /// following card parseable. A null contact writes nothing.
        /// </summary>
        private static void ExportContactLines(StreamWriter stream, Contact contact, List<Group> groupsList)
        {
            if (contact != null)
            {
                stream.WriteLine(VCardProperties.BEGIN);
                stream.WriteLine(VCardProperties.VERSION);
                try
                {
                    ExportOneContact(stream, contact, groupsList);
                }
                catch (Exception ex)
                {
                    LogEx.EXCEPT("[Import]", ex.Message + ex.StackTrace);
                }
                stream.WriteLine(VCardProperties.END);
            }
        }

        /// <summary>
        /// Builds name[;type][;label]:value, e.g. TEL with TYPE=CELL, no label and 123 gives
        /// TEL;TYPE=CELL:123. With isCheckNewLine, each Environment.NewLine in the value becomes
        /// the two characters \n, which ParseLines turns back into a line break. A null value
        /// leaves nothing after the colon.
        /// </summary>
        private static void WriteOneLine(StreamWriter stream, string properties, string typeString, string lableString, string value, bool isCheckNewLine)
        {
            string head = properties;
            if (typeString != null)
                head = head + ";" + typeString;
            if (lableString != null)
                head = head + ";" + lableString;
            if (isCheckNewLine && value != null && value.Contains(Environment.NewLine))
                value = value.Replace(Environment.NewLine, "\\n");
            stream.WriteLine(head + ":" + value);
        }

        /// <summary>
        /// Uses the same head as WriteOneLine, followed by the quoted-printable and UTF8 charset
        /// parameters. The value is encoded as a whole; ParseHeaderValues reads the charset back as
        /// UTF8 by cutting after CHARSET=.
        /// </summary>
        private static void WriteOneLineQuotedPrintable(StreamWriter stream, string properties, string typeString, string lableString, string value)
        {
            string head = properties;
            if (typeString != null)
                head = head + ";" + typeString;
            if (lableString != null)
                head = head + ";" + lableString;
            stream.WriteLine(head + ";" + VCardProperties.ENCODING_QUOTED + ";" + VCardProperties.CHARSET_UTF8 + ":" + QuotedPrintable.Encode(value, VCardProperties.UTF_8));
        }

        /// <summary>
        /// Scans the parameters after the property name at index 0, in order. A quoted-printable
        /// parameter decodes values with the charset from the first CHARSET parameter, or UTF-8 if
        /// there is none, and returns at once, so type parameters after it are not read. Otherwise
        /// each recognised parameter sets typeString in turn, so the last one wins.
        /// </summary>
        private static void ParseHeaderValues(string[] headers, ref string values, ref string typeString)
        {
            string charsetString = null;

            for (int i = 1; i < headers.Length; i++)
            {
                string eachHeaders = headers[i];

                if (eachHeaders != null)
                {
                    if (eachHeaders.Equals(VCardProperties.ENCODING_QUOTED))
                    {
                        // i is reset so the charset search also covers parameters before the
                        // encoding one; the pre-increment starts the search at index 1.
                        i = 0;

                        //获取CHARSET值
                        while (++i < headers.Length && !headers[i].StartsWith(VCardProperties.CHARSET))
                        {
                        }
                        if (i < headers.Length)
                        {
                            // 加上一个等号，截取时"="
                            charsetString = headers[i].Substring(VCardProperties.CHARSET.Length + 1);
                        }
                        else
                        {
                            //Note备注中保存HTML，结尾UTF-8要大写
                            charsetString = "UTF-8";
                        }

                        //解码
                        if (charsetString != null)
                        {
                            values = QuotedPrintable.Decode(values, charsetString);
                            return;
                        }
                    }
                    else if (eachHeaders.Equals(VCardProperties.Type.HOME) || eachHeaders.Equals(VCardProperties.Type.HOME_FULL))
                    {
                        typeString = VCardProperties.Type.HOME;
                    }
                    else if (eachHeaders.Equals(VCardProperties.Type.WORK) || eachHeaders.Equals(VCardProperties.Type.WORK_FULL))
                    {
                        typeString = VCardProperties.Type.WORK;
                    }
                    else if (eachHeaders.Equals(VCardProperties.Type.CELL) || eachHeaders.Equals(VCardProperties.Type.CELL_FULL))
                    {
                        typeString = VCardProperties.Type.CELL;
                    }
                    else if (eachHeaders.Equals(VCardProperties.Type.INTERNET) || eachHeaders.Equals(VCardProperties.Type.INTERNET_FULL))
                    {
                        typeString = VCardProperties.Type.INTERNET;
                    }
                    else if (eachHeaders.StartsWith(VCardProperties.CHARSET) || eachHeaders.Equals("PREF") || eachHeaders.Equals("TYPE=PREF"))
                    {
                        // A charset or preference parameter names no type.
                    }
                    else
                    {
                        int typeIndex = eachHeaders.LastIndexOf(VCardProperties.Type.TYPE);
                        if (typeIndex != -1)
                        {
                            // Takes the text after the last TYPE=, so TYPE=HOME,FAX gives
                            // HOME,FAX. A parameter without TYPE= is taken whole, so
                            // TEL;TYPE=WORK;VOICE ends with VOICE.
                            typeString = eachHeaders.Substring(typeIndex + VCardProperties.Type.TYPE.Length);
                        }
                        else
                        {
                            typeString = eachHeaders;
                        }
                    }
                }
            }
        }

        //解析数据
        private static void ParseLines(Random rand, string contents, ref Contact contact, ref List<Group> groupsList)
        {
            // Only text that starts with BEGIN:VCARD and ends with END:VCARD yields a contact;
            // anything else leaves contact null.
            if (contents.StartsWith(VCardProperties.BEGIN) && contents.EndsWith(VCardProperties.END))
            {
                //联系人一些基本信息
                contact = new Contact();
                // Every parsed contact starts unstarred with times_contacted 0; an X-STARRED line
                // changes the star.
                contact.person = new Contact.Person() { starred = "0", times_contacted = "0" };

                // Lines are split on Environment.NewLine only, and empty ones are dropped.
                string[] lines = contents.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < lines.Length; i++)
                {
                    string eachLine = lines[i];

                    // The key is everything before the first colon, so colons inside the value are
                    // kept. A line with no colon is ignored unless a PHOTO case consumes it as
                    // continuation.
                    int index = eachLine.IndexOf(':');

                    if (index != -1)
                    {
                        string key = eachLine.Substring(0, index);
                        string value = string.Empty;
                        if (index < eachLine.Length)
                        {
                            value = eachLine.Substring(index + 1);
                        }

                        int type = 0;

                        // A line is used only when both key and value are non-empty, except PHOTO
                        // lines, whose data may start on the next line.
                        if ((!String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(key)) || (!String.IsNullOrEmpty(key) && key.StartsWith(VCardProperties.PHOTO)))
                        {
                            string[] options = key.Split(new char[] { ';' });
                            // A quoted-printable line ending in "=" (a soft line break) goes on
                            // in the next line.
                            if (Array.IndexOf(options, VCardProperties.ENCODING_QUOTED) != -1)
                            {
                                // Each joined line advances i so it is not parsed again. Example:
                                // NOTE value ab= followed by the line cd becomes abcd before
                                // decoding.
                                while (value.EndsWith("=") && i + 1 < lines.Length)
                                {
                                    value = value.Substring(0, value.Length - 1) + lines[++i];
                                }
                            }
                            string typeString = null;
                            string labelString = null;
                            int pre = 0;
                            // Runs after soft breaks are joined, so decoding sees the whole value.
                            // It may replace value and sets typeString.
                            ParseHeaderValues(options, ref value, ref typeString);

                            // Dispatch is on the exact property name; BEGIN, VERSION, END and
                            // unknown properties fall to default.
                            switch (options[0])
                            {
                                // Any X-STARRED value marks the contact starred.
                                case VCardProperties.X_STARRED:
                                    contact.person.starred = "1";
                                    break;
                                // FN and N both set the name, and whichever comes first in the
                                // card wins. Semicolons become spaces and trailing spaces are cut,
                                // so N:Doe;John;;; gives Doe John. A literal \n becomes a real
                                // line break, undoing WriteOneLine.
                                case VCardProperties.FN:
                                    if (contact.name == null)
                                    {
                                        contact.name = new Contact.Name() { value = value.Replace(';', ' ').TrimEnd(';').TrimEnd(' ').Replace("\\n", Environment.NewLine) };
                                    }
                                    break;
                                case VCardProperties.N:
                                    if (contact.name == null)
                                    {
                                        contact.name = new Contact.Name() { value = value.Replace(';', ' ').TrimEnd(';').TrimEnd(' ').Replace("\\n", Environment.NewLine) };
                                    }
                                    break;
                                // Codes are 1 home, 2 work, 0 with the type text as label, and 3
                                // when the line has no type. The value keeps its ';' separators.
                                case VCardProperties.ADR:
                                    if (contact.addresses == null)
                                    {
                                        contact.addresses = new List<Contact.Address>();
                                    }
                                    if (typeString != null)
                                    {
                                        if (typeString.Equals(VCardProperties.Type.HOME))
                                        {
                                            type = 1;
                                        }
                                        else if (typeString.Equals(VCardProperties.Type.WORK))
                                        {
                                            type = 2;
                                        }
                                        else
                                        {
                                            type = 0;
                                            labelString = typeString;
                                        }
                                    }
                                    else
                                    {
                                        if (labelString == null)
                                            type = 3;
                                    }

                                    Contact.Address ifix_address = new Contact.Address() { addr = value.Replace("\\n", Environment.NewLine), type = type, label = labelString };

                                    contact.addresses.Add(ifix_address);
                                    break;
                                // Uses the same codes as ADR. TYPE=INTERNET reduces to INTERNET
                                // and therefore becomes code 0 labelled INTERNET.
                                case VCardProperties.EMAIL:
                                    if (contact.emails == null)
                                    {
                                        contact.emails = new List<Contact.Email>();
                                    }
                                    if (typeString != null)
                                    {
                                        if (typeString.Equals(VCardProperties.Type.HOME))
                                        {
                                            type = 1;
                                        }
                                        else if (typeString.Equals(VCardProperties.Type.WORK))
                                        {
                                            type = 2;
                                        }
                                        else
                                        {
                                            type = 0;
                                            labelString = typeString;
                                        }
                                    }
                                    else
                                    {
                                        if (labelString == null)
                                            type = 3;
                                    }

                                    Contact.Email ifix_email = new Contact.Email() { address = value.Replace("\\n", Environment.NewLine), type = type, label = labelString };

                                    contact.emails.Add(ifix_email);
                                    break;
                                // Only the first NOTE in a card is kept.
                                case VCardProperties.NOTE:
                                    if (contact.note == null)
                                    {
                                        contact.note = new Contact.Note() { value = value.Replace("\\n", Environment.NewLine) };
                                    }
                                    break;
                                // Codes are 1 work, 0 labelled and 2 untyped. TITLE below fills
                                // the same list with the same codes, so a title becomes a separate
                                // company entry.
                                case VCardProperties.ORG:
                                    if (contact.companies == null)
                                    {
                                        contact.companies = new List<Contact.Company>();
                                    }
                                    if (typeString != null)
                                    {
                                        if (typeString.Equals(VCardProperties.Type.WORK))
                                        {
                                            type = 1;
                                        }
                                        else
                                        {
                                            type = 0;
                                            labelString = typeString;
                                        }
                                    }
                                    else
                                    {
                                        if (labelString == null)
                                            type = 2;
                                    }

                                    Contact.Company ifix_company = new Contact.Company() { name = value.Replace("\\n", Environment.NewLine), type = type, label = labelString };

                                    contact.companies.Add(ifix_company);
                                    break;
                                case VCardProperties.TITLE:
                                    if (contact.companies == null)
                                    {
                                        contact.companies = new List<Contact.Company>();
                                    }
                                    if (typeString != null)
                                    {
                                        if (typeString.Equals(VCardProperties.Type.WORK))
                                        {
                                            type = 1;
                                        }
                                        else
                                        {
                                            type = 0;
                                            labelString = typeString;
                                        }
                                    }
                                    else
                                    {
                                        if (labelString == null)
                                            type = 2;
                                    }

                                    Contact.Company ifix_company2 = new Contact.Company() { name = value.Replace("\\n", Environment.NewLine), type = type, label = labelString };

                                    contact.companies.Add(ifix_company2);
                                    break;
                                // Each messaging property sets its pre number and jumps to the
                                // shared case, which stores it as aux text; X-QQ gives pre:4, and
                                // a bare X_INSTANCEMESSAGE line gets pre:0. ExportOneContact reads
                                // this number back to choose the property.
                                case VCardProperties.X_GTALK:
                                    pre = 5;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_AIM:
                                    pre = 0;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_ICQ:
                                    pre = 6;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_JABBER:
                                    pre = 7;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_MSN:
                                    pre = 1;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_QQ:
                                    pre = 4;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_SKYPE:
                                    pre = 3;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_YAHOO:
                                    pre = 2;
                                    goto case VCardProperties.X_INSTANCEMESSAGE;
                                case VCardProperties.X_INSTANCEMESSAGE:
                                    if (contact.ims == null)
                                    {
                                        contact.ims = new List<Contact.InstanceMessage>();
                                    }
                                    Contact.InstanceMessage ims = new Contact.InstanceMessage() { msg = value.Replace("\\n", Environment.NewLine), aux = "pre:" + pre, type = (int)Contact.InstanceMessage.Type.HOME_WORK };

                                    contact.ims.Add(ims);
                                    break;
                                // Exact HOME, WORK and CELL are checked first, and combined values
                                // use Contains, so TYPE=HOME,FAX gives code 5. Separate parameters
                                // overwrite each other: TEL;HOME;FAX leaves only FAX, which no
                                // branch matches, so it becomes code 0 labelled FAX. A line with
                                // no type gives 7.
                                case VCardProperties.TEL:
                                    if (contact.phones == null)
                                    {
                                        contact.phones = new List<Contact.Phone>();
                                    }
                                    if (typeString != null)
                                    {
                                        if (typeString.Equals(VCardProperties.Type.HOME))
                                        {
                                            type = 1;
                                        }
                                        else if (typeString.Equals(VCardProperties.Type.WORK))
                                        {
                                            type = 3;
                                        }
                                        else if (typeString.Equals(VCardProperties.Type.CELL))
                                        {
                                            type = 2;
                                        }
                                        else if (typeString.Contains(VCardProperties.Type.HOME) && typeString.Contains(VCardProperties.Type.FAX))
                                        {
                                            type = 5;
                                        }
                                        else if (typeString.Contains(VCardProperties.Type.WORK) && typeString.Contains(VCardProperties.Type.FAX))
                                        {
                                            type = 4;
                                        }
                                        else if (typeString.Contains(VCardProperties.Type.PAGER))
                                        {
                                            type = 6;
                                        }
                                        else
                                        {
                                            type = 0;
                                            labelString = typeString;
                                        }
                                    }
                                    else
                                    {
                                        if (labelString == null)
                                            type = 7;
                                    }

                                    Contact.Phone ifix_phone = new Contact.Phone() { number = value.Replace("\\n", Environment.NewLine), type = type, label = labelString };
                                    contact.phones.Add(ifix_phone);
                                    break;
                                case VCardProperties.PHOTO:
                                    if (contact.photos == null)
                                    {
                                        contact.photos = new List<Contact.Photo>();
                                    }
                                    while (++i < lines.Length)
                                    {
                                        if (lines[i].StartsWith("    "))
                                        {
                                            value += lines[i].Trim(' ');
                                        }
                                        else if (lines[i].StartsWith("\t"))
                                        {
                                            value += lines[i].TrimStart('\t');
                                        }
                                        else if (lines[i].StartsWith(" "))
                                        {
                                            value += lines[i].TrimStart(' ');
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    i--;
                                    //文件path的情况还是base64编码结果的情况
                                    if (typeString == VCardProperties.ENCODING_BASE64)
                                    {
                                        byte[] imgBytes = Convert.FromBase64String(value);
                                        using (Image img = TypeConvert.Bytes2Image(imgBytes))
                                        {
                                            //文件存放目录暂时存temp目录中
                                            string file = Path.GetTempPath() + rand.Next() + ".jpg";
                                            img.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
                                            Contact.Photo ifix_photo = new Contact.Photo() { path = file };
                                            contact.photos.Add(ifix_photo);
                                        }
                                    }
                                    else
                                    {
                                        Contact.Photo path = new Contact.Photo() { path = value };
                                        contact.photos.Add(path);
                                    }
                                    break;
                                case VCardProperties.CATEGORIES:
                                    if (contact.groupsMember == null)
                                    {
                                        contact.groupsMember = new List<Contact.GroupMember>();
                                    }
                                    // The category text goes to InitGroups and is also stored as
                                    // group_id, so the membership refers to the text itself. A
                                    // comma-separated list stays one string.
                                    ContactImportExportHelper.InitGroups(ref groupsList, value.Replace("\\n", Environment.NewLine));
                                    Contact.GroupMember ifix_groupMember = new Contact.GroupMember() { group_id = value.Replace("\\n", Environment.NewLine) };
                                    contact.groupsMember.Add(ifix_groupMember);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
