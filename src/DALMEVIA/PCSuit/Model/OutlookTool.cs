/*
 * Reads every item in the default Outlook contacts folder through COM interop and converts each
 * one into the program's Contact model, collecting category names as Group entries. GetContacts
 * walks the folder by index, reports percentage progress through the callback, and copies emails,
 * phones, addresses, company, IM, note and attached files into list fields that are created on
 * first use. A static volatile flag shared with CancelGetContacts lets another caller stop the
 * loop between items. IsInGroupList keeps group names unique. A failure on one item is logged and
 * that item is skipped, while a failure outside the per-item block makes the call return false.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
using CoreUtils.Common;
using DALMEVIA.PCSuit.Properties;

namespace DALMEVIA.PCSuit.Model
{
    /// <summary>
    /// Holds no per-instance state; all members are static, so the cancel flag is shared by every
    /// caller in the process.
    /// </summary>
    internal class OutlookTool
    {
        /// <summary>
        /// Marked volatile so a write made on another thread is seen by the running loop without
        /// being cached. GetContacts resets it to false on entry, so a cancel requested before a
        /// read starts is discarded.
        /// </summary>
        private static volatile bool mIsGetContactsCanceled = false;

        /// <summary>
        /// Only sets the flag; the running loop notices it at its next per-item check, so the item
        /// being converted at that moment still finishes.
        /// </summary>
        public static void CancelGetContacts()
        {
            mIsGetContactsCanceled = true;
        }

        /// <summary>
        /// Returns true both when the loop completes and when it is cancelled. An empty folder and
        /// a cancelled read both leave contactsList null; groupsList stays null unless some
        /// converted contact has a category. Progress is reported as (true, true, text, percent,
        /// cancelled) while reading and as (false, false, failure text, 0, cancelled) on failure.
        /// </summary>
        public static Boolean GetContacts(
            ReadingGmailOutlookProgressCallBack progress,
            out List<Contact> contactsList, out List<Group> groupsList)
        {
            mIsGetContactsCanceled = false;
            // Out parameters must be assigned before any return path, and null here means nothing
            // has been read yet.
            contactsList = null;
            groupsList = null;
            try
            {
                Outlook.Application theOutlook;
                // Any exception while creating the application object or opening the MAPI
                // namespace and folder falls through to the outer catch and makes the method
                // return false.
                theOutlook = new Outlook.ApplicationClass();
                Outlook.MAPIFolder contactsFolder = theOutlook.GetNamespace("MAPI").
                GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                // A single Random is used for the whole call, so consecutive photo file names come
                // from one sequence instead of reseeded instances.
                Random lRandom = new Random();

                // The count is read once before the loop, and the Outlook Items collection is
                // indexed from 1, which is why i runs from 1 to count inclusive.
                int count = contactsFolder.Items.Count;
                for (int i = 1; i <= count; i++)
                {
                    if (progress != null)
                    {
                        // Both operands are cast to float before dividing so the percentage keeps
                        // its fraction: i = 1, count = 3 gives 33.33 rather than 33, and i = 3,
                        // count = 12 gives 25. With count 0 the loop never runs, so there is no
                        // division by zero.
                        progress(true, true, ResourceCommunication.Contact_Import_Reading, (float)(i * 100) / (float)count, mIsGetContactsCanceled);
                    }
                    // Cancellation is checked once per item, after the progress call, so a
                    // cancel raised from inside the callback takes effect on the same item; it is
                    // checked with or without a callback.
                    if (mIsGetContactsCanceled)
                    {
                        // Partial results are discarded on cancel, so the caller receives null
                        // lists even though the method still returns true.
                        contactsList = null;
                        groupsList = null;
                        if (progress != null)
                        {
                            // Progress is reported a second time with the flag now true, so the
                            // callback learns of the cancel at the same percentage.
                            progress(true, true, ResourceCommunication.Contact_Import_Reading, (float)(i * 100) / (float)count, mIsGetContactsCanceled);
                        }
                        break;
                    }
                    // The list is created on the first non-cancelled item, so with at least one
                    // item it is non-null even if every item then fails to convert.
                    if (contactsList == null)
                    {
                        contactsList = new List<Contact>();
                    }
                    try
                    {
                        // The cast throws for folder items that are not ContactItem, such as
                        // distribution lists; the inner catch logs that and moves on to the next
                        // index.
                        Outlook.ContactItem contact_item = (Outlook.ContactItem)contactsFolder.Items[i];
                        Contact contact = new Contact();
                        // The contact is added before its fields are filled, so if a later
                        // property read throws, the partly filled contact stays in the list.
                        contactsList.Add(contact);
                        // Every imported contact starts with starred and times_contacted set to
                        // the string "0".
                        contact.person = new Contact.Person
                        {
                            starred = "0",
                            times_contacted = "0"
                        };
                        contact.name = new Contact.Name
                        {
                            value = contact_item.FullName
                        };
                        // The three email slots map to types 1, 2 and 3 by slot number, and a slot
                        // with a null address adds no entry.
                        if (contact_item.Email1Address != null)
                        {
                            Contact.Email email = new Contact.Email();
                            email.address = contact_item.Email1Address;
                            email.type = 1;
                            if (contact.emails == null)
                            {
                                contact.emails = new List<Contact.Email>();
                            }
                            contact.emails.Add(email);
                        }
                        
                        if (contact_item.Email2Address != null)
                        {
                            Contact.Email email = new Contact.Email();
                            email.address= contact_item.Email2Address;
                            email.type = 2;
                            if (contact.emails == null)
                            {
                                contact.emails = new List<Contact.Email>();
                            }
                            contact.emails.Add(email);
                        }
                        if (contact_item.Email3Address != null)
                        {
                            Contact.Email email = new Contact.Email();
                            email.address = contact_item.Email3Address;
                            email.type = 3;
                            if (contact.emails == null)
                            {
                                contact.emails = new List<Contact.Email>();
                            }
                            contact.emails.Add(email);
                        }
                        // Each non-null Outlook phone property becomes its own Phone entry with a
                        // fixed type code: business numbers 3, business fax 4, mobile 2, pager 6,
                        // home, home 2 and primary 1, and callback, car, radio, telex and TTY/TDD
                        // 7.
                        if (contact_item.BusinessTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.BusinessTelephoneNumber;
                            phone.type = 3;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.Business2TelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.Business2TelephoneNumber;
                            phone.type = 3;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.BusinessFaxNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.BusinessFaxNumber;
                            phone.type = 4;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.CallbackTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.CallbackTelephoneNumber;
                            phone.type = 7;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }

                        if (contact_item.CarTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.CarTelephoneNumber;
                            phone.type = 7;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.Home2TelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.Home2TelephoneNumber;
                            phone.type = 1;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.HomeTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.HomeTelephoneNumber;
                            phone.type = 1;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.MobileTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.MobileTelephoneNumber;
                            phone.type = 2;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.PagerNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.PagerNumber;
                            phone.type = 6;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.PrimaryTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.PrimaryTelephoneNumber;
                            phone.type = 1;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.RadioTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.RadioTelephoneNumber;
                            phone.type = 7;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.TelexNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.TelexNumber;
                            phone.type = 7;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        if (contact_item.TTYTDDTelephoneNumber != null)
                        {
                            Contact.Phone phone = new Contact.Phone();
                            phone.number = contact_item.TTYTDDTelephoneNumber;
                            phone.type = 7;
                            if (contact.phones == null)
                            {
                                contact.phones = new List<Contact.Phone>();
                            }
                            contact.phones.Add(phone);
                        }
                        // The Categories string is taken whole as one group name; it is not split,
                        // so the same text always maps to the same single group.
                        if (contact_item.Categories != null)
                        {
                            // Dedupe is by exact string match, so two contacts in the same
                            // category yield one Group, while names differing only in case yield
                            // two.
                            if (!IsInGroupList(groupsList, contact_item.Categories))
                            {
                                if (groupsList == null)
                                {
                                    groupsList = new List<Group>();
                                }
                                Group group = new Group();
                                group.name = contact_item.Categories;
                                groupsList.Add(group);
                            }
                            // group_id carries the category name rather than an index, so
                            // membership links to a Group through its name.
                            Contact.GroupMember groupMember = new Contact.GroupMember();
                            groupMember.group_id = contact_item.Categories;
                            if (contact.groupsMember == null)
                            {
                                contact.groupsMember = new List<Contact.GroupMember>();
                            }
                            contact.groupsMember.Add(groupMember);
                        }
                        // The address is built only when the combined business address is
                        // non-null. Parts are joined with single spaces in the order street, city,
                        // country, state, postal code, PO box; a null part concatenates as an
                        // empty string, so street "Main St" and city "Springfield" with the rest
                        // null give "Main St Springfield    ".
                        if (contact_item.BusinessAddress != null)
                        {
                            Contact.Address address = new Contact.Address();
                            address.addr = contact_item.BusinessAddressStreet + " " + contact_item.BusinessAddressCity
                                + " " + contact_item.BusinessAddressCountry + " " + contact_item.BusinessAddressState
                                + " " + contact_item.BusinessAddressPostalCode + " " + contact_item.BusinessAddressPostOfficeBox;
                            address.type = 2;
                            if (contact.addresses == null)
                            {
                                contact.addresses = new List<Contact.Address>();
                            }
                            contact.addresses.Add(address);
                        }
                        if (contact_item.HomeAddress != null)
                        {
                            Contact.Address address = new Contact.Address();
                            // Home parts are joined in a different order from the business
                            // address: state, country, city, street, postal code, PO box.
                            address.addr = contact_item.HomeAddressState + contact_item.HomeAddressCountry
                                + "  " + contact_item.HomeAddressCity + " "
                                + contact_item.HomeAddressStreet + " "
                                + contact_item.HomeAddressPostalCode + " "
                                + contact_item.HomeAddressPostOfficeBox;
                            // The home address gets the home type 1; the business address has 2.
                            address.type = 1;
                            if (contact.addresses == null)
                            {
                                contact.addresses = new List<Contact.Address>();
                            }
                            contact.addresses.Add(address);
                        }
                        if (contact_item.OtherAddress != null)
                        {
                            Contact.Address address = new Contact.Address();
                            address.addr = contact_item.OtherAddressState + " " + contact_item.OtherAddressCountry
                                + " " + contact_item.OtherAddressCity + " "
                                + contact_item.OtherAddressStreet + " "
                                + contact_item.OtherAddressPostalCode + " "
                                + contact_item.OtherAddressPostOfficeBox;
                            // Any other address gets type 3 and the same state, country, city,
                            // street, postal code, PO box order as the home address.
                            address.type = 3;
                            if (contact.addresses == null)
                            {
                                contact.addresses = new List<Contact.Address>();
                            }
                            contact.addresses.Add(address);
                        }
                        // One company entry is made when either field is present; the name joins
                        // both with a space and a null side becomes empty, so company "X" with no
                        // title gives "X ".
                        if (contact_item.CompanyName != null
                            || contact_item.JobTitle != null)
                        {
                            Contact.Company comps = new Contact.Company
                            {
                                name = contact_item.CompanyName + " " + contact_item.JobTitle,
                                type = 1
                            };
                            if (contact.companies == null)
                            {
                                contact.companies = new List<Contact.Company>();
                            }
                            contact.companies.Add(comps);
                        }
                        if (contact_item.IMAddress != null)
                        {
                            Contact.InstanceMessage im = new Contact.InstanceMessage();
                            im.msg = contact_item.IMAddress;
                            // aux is stored as the string "1", not a number.
                            im.aux = 1.ToString();
                            if (contact.ims == null)
                            {
                                contact.ims = new List<Contact.InstanceMessage>();
                            }
                            contact.ims.Add(im);
                        }
                        // The body text becomes the single note; a contact holds at most one note.
                        if (contact_item.Body != null)
                        {
                            contact.note = new Contact.Note
                            {
                                value = contact_item.Body
                            };
                        }
                        // When the contact has a picture, every attachment on the item is saved,
                        // not only the photo, and each one is written with a .jpg extension.
                        if (contact_item.HasPicture)
                        {
                            Outlook.Attachments attachments = contact_item.Attachments;
                            if (attachments != null)
                            {
                                foreach (Outlook.Attachment oe in attachments)
                                {
                                    // The file name is a random non-negative integer in the
                                    // external contact photo directory, for example that directory
                                    // followed by "184467.jpg"; only the path is stored on the
                                    // contact, not the image data.
                                    string path = Config.GetExternalContactPhotoPath() + lRandom.Next().ToString() + ".jpg";
                                    oe.SaveAsFile(path);
                                    Contact.Photo photo = new Contact.Photo();
                                    photo.path = path;
                                    if (contact.photos == null)
                                    {
                                        contact.photos = new List<Contact.Photo>();
                                    }
                                    contact.photos.Add(photo);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure here affects only the current item; the loop continues with
                        // the next index, and anything already added for this contact remains.
                        CoreUtils.Common.LogEx.WARN("[Import]", e.Message + e.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached for failures outside the per-item block, such as opening Outlook or an
                // exception thrown by the progress callback. The out lists keep whatever was
                // collected before the failure, so callers must check the return value before
                // using them.
                if (progress != null)
                {
                    progress(false, false, ResourceCommunication.Contact_Import_Read_Failed, 0, mIsGetContactsCanceled);
                }
                CoreUtils.Common.LogEx.WARN("[Import]", e.Message + e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan by exact name over the groups built so far; a null list returns false, so
        /// the first categorized contact always creates its group, and null entries are skipped.
        /// </summary>
        private static Boolean IsInGroupList(List<Group> groupsList, String groupName)
        {
            if (groupsList != null)
            {
                foreach (Group group in groupsList)
                {
                    if (group != null && group.name == groupName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
