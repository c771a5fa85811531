/*
 * Checks how contacts read from a Google account and from the Outlook contacts folder are mapped
 * into the phone's Contact and Group types. GoogleAccount registers an account under a password in
 * ContactsStore and fills it with groups and contacts that cover each kind of field, plus a
 * deleted entry and a bare one. GmailTool.GetContacts then reads the account back, reporting
 * authentication, progress and cancellation through its callback. The Outlook test puts a single
 * ContactItem with an attached picture into the contacts folder and reads it through
 * OutlookTool.GetContacts.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Google.Contacts;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using PCSuitLibary.Model.Contact;
using Xunit;
using Group = PCSuitLibary.DataStruct.Group;
using PhoneContact = PCSuitLibary.DataStruct.Contact;

namespace PCSuit.Tests
{
    public class GmailOutlookTests
    {
        private static ContactsStore.Account GoogleAccount(string user)
        {
            // The password given here is the one GetContacts must present; any other is rejected,
            // as the wrong-password test shows.
            ContactsStore.Account account = ContactsStore.Add(user, "secret");
            // Three kinds of group: a system group, the Android starred group and a plain user
            // group, each handled differently by the mapper.
            account.Groups.Add(new Google.Contacts.Group { Id = "g/friends", SystemGroup = "Friends", Title = "System Group: Friends" });
            account.Groups.Add(new Google.Contacts.Group { Id = "g/starred", Title = "Starred in Android" });
            account.Groups.Add(new Google.Contacts.Group { Id = "g/club", Title = "Chess club" });
            Google.Contacts.Contact ann = new Google.Contacts.Contact { Title = "Ann Lee", Content = "likes tea" };
            ann.Phonenumbers.Add(new PhoneNumber { Rel = ContactsRelationships.IsMobile, Value = "138" });
            ann.Phonenumbers.Add(new PhoneNumber { Rel = ContactsRelationships.IsWork, Value = "010" });
            ann.Phonenumbers.Add(new PhoneNumber { Rel = ContactsRelationships.IsWorkFax, Value = "011" });
            ann.Phonenumbers.Add(new PhoneNumber { Label = "boat", Value = "012" });
            ann.Emails.Add(new EMail { Rel = ContactsRelationships.IsWork, Address = "ann@work.example" });
            ann.IMs.Add(new IMAddress { Protocol = IMProtocols.QQ, Address = "12345" });
            ann.Organizations.Add(new Organization { Name = "Acme", Title = "Engineer" });
            ann.PostalAddresses.Add(new PostalAddress { Rel = ContactsRelationships.IsHome, Value = "1 Road" });
            ann.GroupMembership.Add(new GroupMembership { HRef = "g/friends" });
            ann.GroupMembership.Add(new GroupMembership { HRef = "g/club" });
            account.Contacts.Add(ann);
            // The deleted contact is skipped, so three added contacts map to two.
            account.Contacts.Add(new Google.Contacts.Contact { Title = "Gone", Deleted = true });
            account.Contacts.Add(new Google.Contacts.Contact { Title = "Bo Wu" });
            return account;
        }

        [Fact]
        public void GoogleContactsAndGroupsAreMapped()
        {
            GoogleAccount("ann@gmail.example");
            List<float> progress = new List<float>();
            List<PhoneContact> contacts;
            List<Group> groups;

            // Each callback reports a percentage, collected here to check that the read ends at
            // 100.
            bool ok = GmailTool.GetContacts("ann@gmail.example", "secret", (auth, success, message, percent, canceled) => progress.Add(percent), out contacts, out groups);

            Assert.True(ok);
            // Only two groups come out: the Friends system group under its mapped name, then the
            // user group under its title; the starred group is left out.
            Assert.Equal(new[] { "朋友", "Chess club" }, groups.Select(g => g.name));
            Assert.Equal(2, contacts.Count);
            PhoneContact ann = contacts[0];
            Assert.Equal("Ann Lee", ann.name.value);
            Assert.Equal("likes tea", ann.note.value);
            // Phone types follow the relation: mobile 2, work 3, work fax 4, and a custom label 0
            // with the label kept.
            Assert.Equal(new[] { 2, 3, 4, 0 }, ann.phones.Select(p => p.type));
            Assert.Equal("boat", ann.phones[3].label);
            Assert.Equal(2, ann.emails.Single().type);
            // The IM protocol is carried in aux as pre:4 rather than in a type field.
            Assert.Equal("pre:4", ann.ims.Single().aux);
            // Organization name and title are joined with a comma here, while the Outlook mapping
            // joins them with a space.
            Assert.Equal("Acme,Engineer", ann.companies.Single().name);
            Assert.Equal(1, ann.addresses.Single().type);
            // Memberships carry the group names, not the Google group ids, so the friends entry
            // uses the mapped name.
            Assert.Equal(new[] { "朋友", "Chess club" }, ann.groupsMember.Select(m => m.group_id));
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void WrongPasswordIsReportedAsNotAuthenticated()
        {
            GoogleAccount("bo@gmail.example");
            bool? authenticated = null;
            List<PhoneContact> contacts;
            List<Group> groups;

            // With the wrong password, the callback's first argument reports false and the call
            // itself returns false.
            bool ok = GmailTool.GetContacts("bo@gmail.example", "wrong", (auth, success, message, percent, canceled) => authenticated = auth, out contacts, out groups);

            Assert.False(ok);
            Assert.False(authenticated);
        }

        [Fact]
        public void CancelStopsTheRead()
        {
            ContactsStore.Account account = GoogleAccount("cy@gmail.example");
            // Twenty more contacts give enough progress steps for a cancel to land in the middle
            // of the read.
            for (int i = 0; i < 20; i++)
                account.Contacts.Add(new Google.Contacts.Contact { Title = "c" + i });
            bool sawCancel = false;
            List<PhoneContact> contacts;
            List<Group> groups;

            GmailTool.GetContacts("cy@gmail.example", "secret", (auth, success, message, percent, canceled) =>
            {
                // Cancelling from inside the callback once past 30 percent; a later callback then
                // reports canceled.
                if (percent > 30)
                    GmailTool.CancelGetContacts();
                sawCancel |= canceled;
            }, out contacts, out groups);

            Assert.True(sawCancel);
            // A cancelled read returns no contact list at all.
            Assert.Null(contacts);
        }

        [Fact]
        public void OutlookContactsAreMappedAndThePictureSaved()
        {
            string picture = Path.Combine(TestPaths.NewDir("outlook"), "me.jpg");
            // A 2x2 bitmap is enough to give the attachment real bytes to compare.
            using (Bitmap bitmap = new Bitmap(2, 2))
                bitmap.Save(picture);
            ContactItem item = new ContactItem
            {
                FullName = "Ann Lee", Email1Address = "a@home.example", Email3Address = "a@other.example",
                BusinessTelephoneNumber = "1", BusinessFaxNumber = "2", CallbackTelephoneNumber = "3", HomeTelephoneNumber = "4",
                MobileTelephoneNumber = "5", PagerNumber = "6", PrimaryTelephoneNumber = "7",
                BusinessAddress = "x", BusinessAddressStreet = "Work St", HomeAddress = "y", HomeAddressStreet = "Home St",
                OtherAddress = "z", OtherAddressCity = "Elsewhere",
                CompanyName = "Acme", JobTitle = "Engineer", IMAddress = "ann@im.example", Body = "note", Categories = "Friends",
                HasPicture = true,
            };
            item.Attachments.Add(picture);
            // The folder is emptied first, so Single can pick out this item.
            Application.ContactsFolder.Items.Clear();
            Application.ContactsFolder.Items.Add(item);
            List<PhoneContact> contacts;
            List<Group> groups;

            Assert.True(OutlookTool.GetContacts(null, out contacts, out groups));

            PhoneContact ann = contacts.Single();
            Assert.Equal("Ann Lee", ann.name.value);
            // Email1 and Email3 map to types 1 and 3; the empty second slot is skipped.
            Assert.Equal(new[] { 1, 3 }, ann.emails.Select(e => e.type));
            // Each number doubles as a marker for its field, so 1:3 reads business phone mapped to
            // type 3, 4:1 home to type 1, and 7:1 primary also to type 1; the order follows the
            // mapper, not the initializer.
            Assert.Equal(new[] { "1:3", "2:4", "3:7", "4:1", "5:2", "6:6", "7:1" }, ann.phones.Select(p => p.number + ":" + p.type));
            // Business, home and other addresses map to 2, 1 and 3, and the home entry is built
            // from its street field.
            Assert.Equal(new[] { 2, 1, 3 }, ann.addresses.Select(a => a.type));
            Assert.Contains("Home St", ann.addresses[1].addr);
            Assert.Equal("Acme Engineer", ann.companies.Single().name);
            Assert.Equal("ann@im.example", ann.ims.Single().msg);
            Assert.Equal("note", ann.note.value);
            Assert.Equal("Friends", groups.Single().name);
            // The photo path points to a saved copy of the attached picture with identical bytes.
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(ann.photos.Single().path));
        }
    }
}
