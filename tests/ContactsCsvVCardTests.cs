/*
 * Exports a fixed sample of two contacts and two groups to each CSV layout and to vCard, then
 * reads files back with ContactsCSV and ContactsVCard. The checks cover headers, name splitting,
 * phone, email and address types, quoting, groups, IM fields, quoted-printable notes and photos.
 * Every file goes into a fresh directory from TestPaths.NewDir. Import appends to the contact list
 * passed by ref and fills the group list passed by ref, even when it starts as null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Model.Contact;
using Xunit;
using CsvType = PCSuitLibary.Model.Contact.ContactImportExportHelper.Type;

namespace PCSuit.Tests
{
    public class ContactsCsvVCardTests
    {
        private static List<Contact> Sample(out List<Group> groups)
        {
            // Group "1" carries system_id "Contacts", and the Outlook export is expected to leave
            // it out.
            groups = new List<Group> { new Group { _id = "7", name = "Friends" }, new Group { _id = "1", name = "My Contacts", system_id = "Contacts" } };
            return new List<Contact>
            {
                new Contact
                {
                    // Ann has a three-part name, and Bo Wu a two-part one for the surname check.
                    // The company name holds a quote and a comma to test CSV escaping on the way
                    // back.
                    name = new Contact.Name { value = "Ann Marie Lee" },
                    phones = new List<Contact.Phone>
                    {
                        new Contact.Phone { number = "13800000001", type = 2 },
                        new Contact.Phone { number = "010-5555", type = 1 },
                        new Contact.Phone { number = "010-6666", type = 3 },
                    },
                    emails = new List<Contact.Email> { new Contact.Email { address = "ann@home.example", type = 1 } },
                    companies = new List<Contact.Company> { new Contact.Company { name = "Acme \"Intl\",Engineer", type = 1 } },
                    note = new Contact.Note { value = "met at work" },
                    groupsMember = new List<Contact.GroupMember> { new Contact.GroupMember { group_id = "7" }, new Contact.GroupMember { group_id = "1" } },
                },
                new Contact { name = new Contact.Name { value = "Bo Wu" }, phones = new List<Contact.Phone> { new Contact.Phone { number = "139", type = 2 } } },
            };
        }

        private static string Export(CsvType type)
        {
            List<Group> groups;
            List<Contact> contacts = Sample(out groups);
            string path = Path.Combine(TestPaths.NewDir("csv"), type + ".csv");
            using (StreamWriter writer = new StreamWriter(path))
                ContactsCSV.ExportCSV(writer, type, path, contacts, groups);
            return path;
        }

        [Theory]
        [InlineData(CsvType.CSV_GMAIL_TO_OUTLOOK, "First Name")]
        [InlineData(CsvType.CSV_MS_OUTLOOK, "Title")]
        [InlineData(CsvType.CSV_WINDOWS_MAIL, "First Name")]
        [InlineData(CsvType.CSV_NOKIA, "Title")]
        public void EachLayoutExportsAHeaderAndARowAContact(CsvType type, string firstColumn)
        {
            string[] lines = File.ReadAllLines(Export(type));
            // One header line plus one row per contact gives 3 lines.
            Assert.Equal(3, lines.Length);
            // Header cells are written in double quotes.
            Assert.StartsWith("\"" + firstColumn + "\",", lines[0]);
            Assert.Contains("\"Ann\"", lines[1]);
            Assert.Contains("\"13800000001\"", lines[1]);
            // Of a name of two parts, the second is the surname.
            string[] header = lines[0].Split(',');
            // Finds the Last Name column by a case-insensitive header match and reads the same
            // cell in Bo Wu's row. Splitting on commas works there because that row has no quoted
            // commas.
            Assert.Equal("\"Wu\"", lines[2].Split(',')[Array.FindIndex(header, h => h.Equals("\"Last Name\"", StringComparison.OrdinalIgnoreCase))]);
        }

        [Theory]
        [InlineData(CsvType.CSV_WINDOWS_MAIL)]
        [InlineData(CsvType.CSV_NOKIA)]
        public void LineParserLayoutsReadBackWhatWasExported(CsvType type)
        {
            List<Contact> contacts = new List<Contact>();
            List<Group> groups = null;
            // Import starts from an empty contact list and a null group list.
            ContactsCSV.ImportCSV(type, Export(type), ref contacts, ref groups);

            Assert.Equal(2, contacts.Count);
            Contact ann = contacts[0];
            // The name parts are joined back into the full name.
            Assert.Equal("Ann Marie Lee", ann.name.value);
            Assert.Contains(ann.phones, p => p.number == "13800000001" && p.type == 2);
            Assert.Contains(ann.phones, p => p.number == "010-5555" && p.type == 1);
            Assert.Contains(ann.phones, p => p.number == "010-6666" && p.type == 3);
            // The escaped quote and comma in the company name survive the round trip.
            Assert.Equal("Acme \"Intl\",Engineer", ann.companies.Single().name);
            Assert.Equal("Bo Wu", contacts[1].name.value);
        }

        [Fact]
        public void OthersMatchesTheFilesOwnHeader()
        {
            string path = Path.Combine(TestPaths.NewDir("csv"), "others.csv");
            // The file brings its own header: Email1, a quoted Name, group and Phone2. The group
            // cell holds two names separated by ":::".
            File.WriteAllLines(path, new[] { "Email1,\"Name\",group,Phone2", "a@b.example,\"Sun, Cy\",Family:::Work,555" });
            List<Contact> contacts = new List<Contact>();
            List<Group> groups = null;

            ContactsCSV.ImportCSV(CsvType.CSV_OTHERS, path, ref contacts, ref groups);

            Contact cy = contacts.Single();
            Assert.Equal("Sun, Cy", cy.name.value);
            Assert.Equal("a@b.example", cy.emails.Single().address);
            // Phone2 maps to phone type 1.
            Assert.Equal(1, cy.phones.Single().type);
            // Imported memberships hold the group name as group_id, and a group is created for
            // each name.
            Assert.Equal(new[] { "Family", "Work" }, cy.groupsMember.Select(m => m.group_id));
            Assert.Equal(new[] { "Family", "Work" }, groups.Select(g => g.name));
            // The header list keeps cells as written, quotes included.
            Assert.Equal(new[] { "Email1", "\"Name\"", "group", "Phone2" }, ContactsCSV.GetCSVHeaderStringList(path));
        }

        [Fact]
        public void OutlookExportWritesGroupsButNotTheSystemGroup()
        {
            string[] lines = File.ReadAllLines(Export(CsvType.CSV_MS_OUTLOOK));
            Assert.Contains("\"Friends\"", lines[1]);
            Assert.DoesNotContain("My Contacts", lines[1]);
        }

        [Fact]
        public void VCardImportReadsEachPropertyAndExportsAgain()
        {
            string dir = TestPaths.NewDir("vcf");
            byte[] photo;
            // A 4x4 PNG serves as photo data.
            using (Bitmap bitmap = new Bitmap(4, 4))
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                photo = ms.ToArray();
            }
            // Lines are joined with Environment.NewLine, and the same cards are read again with
            // CRLF further down.
            string nl = Environment.NewLine;
            // Expected phone types are CELL 2, HOME,FAX 5, untyped 7 and WORK;PREF 3. X-QQ becomes
            // an IM entry, ORG and TITLE each become a company entry, and the second note is split
            // by a soft line break ending in "=".
            string vcf = string.Join(nl, new[]
            {
                "BEGIN:VCARD", "VERSION:3.0", "FN:Ann Lee", "X-STARRED:1", "TEL;TYPE=CELL:138", "TEL;TYPE=HOME,FAX:010-1",
                "TEL:99", "EMAIL;TYPE=WORK:ann@work.example", "X-QQ:12345", "ORG;TYPE=WORK:Acme", "TITLE:Engineer",
                "ADR;TYPE=HOME:1 Road", "NOTE;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:=E4=BD=A0=E5=A5=BD",
                "CATEGORIES:Friends", "PHOTO;TYPE=.png;ENCODING=BASE64:" + Convert.ToBase64String(photo), "END:VCARD",
                "BEGIN:VCARD", "VERSION:3.0", "N:Wu;Bo", "TEL;TYPE=WORK;PREF:777", "NOTE;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:=E4=BD=A0=", "=E5=A5=BD",
                "PHOTO;ENCODING=BASE64;TYPE=PNG:" + Convert.ToBase64String(photo), "END:VCARD", "",
            });
            string path = Path.Combine(dir, "in.vcf");
            File.WriteAllText(path, vcf);
            List<Contact> contacts = new List<Contact>();
            List<Group> groups = null;

            ContactsVCard.ImportVCard(path, ref contacts, ref groups);

            Assert.Equal(2, contacts.Count);
            Contact ann = contacts[0];
            Assert.Equal("Ann Lee", ann.name.value);
            Assert.Equal("1", ann.person.starred);
            // The phone types in file order are CELL, HOME,FAX and untyped.
            Assert.Equal(new[] { 2, 5, 7 }, ann.phones.Select(p => p.type));
            Assert.Equal(2, ann.emails.Single().type);
            Assert.Equal("12345", ann.ims.Single().msg);
            // The X-QQ value becomes the IM message, with aux "pre:4".
            Assert.Equal("pre:4", ann.ims.Single().aux);
            Assert.Equal(new[] { "Acme", "Engineer" }, ann.companies.Select(c => c.name));
            Assert.Equal(1, ann.addresses.Single().type);
            // The quoted-printable note, including the copy split across two lines, decodes to the
            // text asserted here.
            Assert.Equal("你好", ann.note.value);
            Assert.Equal("Friends", groups.Single().name);
            // The base64 photo is written to a file, and the contact keeps its path.
            Assert.True(File.Exists(ann.photos.Single().path));
            // "N:Wu;Bo" yields the name "Wu Bo".
            Assert.Equal("Wu Bo", contacts[1].name.value);
            Assert.Equal(3, contacts[1].phones.Single().type);
            Assert.Equal("你好", contacts[1].note.value);
            Assert.True(File.Exists(contacts[1].photos.Single().path));

            // The same cards with CRLF line ends.
            File.WriteAllText(path, vcf.Replace(nl, "\r\n"));
            List<Contact> crlf = new List<Contact>();
            ContactsVCard.ImportVCard(path, ref crlf, ref groups);
            Assert.Equal(new[] { "Ann Lee", "Wu Bo" }, crlf.Select(c => c.name.value));

            // A file sampled past a cut-off UTF-8 character still gives an encoding.
            string sample = Path.Combine(dir, "sample.vcf");
            // The file is 998 ASCII bytes followed by one three-byte UTF-8 character, so the
            // multibyte character sits at the very end.
            File.WriteAllBytes(sample, System.Text.Encoding.ASCII.GetBytes(new string('a', 998)).Concat(System.Text.Encoding.UTF8.GetBytes("中")).ToArray());
            Assert.NotNull(DALMEVIA.PCSuit.FileEncoding.GetType(sample));

            // The group gets an id and the membership points at it, so the export can write
            // CATEGORIES.
            groups[0]._id = "g1";
            ann.groupsMember[0].group_id = "g1";
            string outPath = Path.Combine(dir, "out.vcf");
            using (StreamWriter writer = new StreamWriter(outPath))
                ContactsVCard.ExportVCard(writer, outPath, contacts, groups);
            string exported = File.ReadAllText(outPath);
            Assert.Contains("TEL;TYPE=HOME,FAX:010-1", exported);
            Assert.Contains("X-QQ:12345", exported);
            Assert.Contains("CATEGORIES:Friends", exported);
            // The photo is exported as TYPE=.jpg, even though the input was PNG.
            Assert.Contains("PHOTO;TYPE=.jpg;ENCODING=BASE64:", exported);

            List<Contact> again = new List<Contact>();
            List<Group> groupsAgain = null;
            ContactsVCard.ImportVCard(outPath, ref again, ref groupsAgain);
            // Re-importing the export gives the same phone types and a single photo.
            Assert.Equal(new[] { 2, 5, 7 }, again[0].phones.Select(p => p.type));
            Assert.Single(again[0].photos);
        }

        [Fact]
        public void MissingFilesImportNothing()
        {
            List<Contact> contacts = new List<Contact>();
            List<Group> groups = null;
            // Missing files import nothing and throw nothing, so the list stays empty.
            ContactsVCard.ImportVCard("/nonexistent/x.vcf", ref contacts, ref groups);
            ContactsCSV.ImportCSV(CsvType.CSV_NOKIA, "/nonexistent/x.csv", ref contacts, ref groups);
            Assert.Empty(contacts);
        }
    }
}
