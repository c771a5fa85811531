/*
 * Reads the default Outlook contacts folder through COM interop and converts each contact into the
 * suite's Contact model, collecting the categories it finds as groups. GetContacts walks the
 * folder item by item, reports progress through a callback and checks a shared static cancel flag
 * that CancelGetContacts sets, possibly from another thread. Failure on one item is logged and
 * skipped, while a failure to reach Outlook ends the read with a false result. IsExistGroup keeps
 * the group list free of duplicate names. Picture attachments are written to disk as files and
 * referenced by path.
 */
using System;
using System.Collections.Generic;
using CoreUtils.Common;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Concept;
using PCSuitLibary.Properties;

namespace PCSuitLibary.Model.Contact
{
    class OutlookTool
    {
        /// <summary>
        /// Prefix for every log line written by this class.
        /// </summary>
        private const string TAG = "[Import]";

        /// <summary>
        /// Volatile so a cancel set on one thread is seen by the reading loop on another; it is
        /// static, so every caller shares it.
        /// </summary>
        private static volatile bool mIsGetContactsCanceled = false;

        /// <summary>
        /// Only raises the flag; the running read notices it at the top of its next item and stops
        /// there.
        /// </summary>
        public static void CancelGetContacts()
        {
            mIsGetContactsCanceled = true;
        }


        /// <summary>
        /// Returns true when the read finishes or is canceled and false only when Outlook or its
        /// folder fails; on cancel both out lists come back null. Both lists are created only when
        /// first needed, so an empty folder gives true with both lists null.
        /// </summary>
        public static bool GetContacts(ReadingGmailOutlookProgressCallBack progress, out List<PCSuitLibary.DataStruct.Contact> contactsList, out List<PCSuitLibary.DataStruct.Group> groupsList) 
        {

            // The flag is cleared at the start of each call, so a cancel requested before this
            // point is lost.
            mIsGetContactsCanceled = false;
            // Out parameters must be set before any path can leave the method, including the outer
            // catch.
            contactsList = null;
            groupsList = null;
            try
            {
                // Starts or attaches to Outlook; this fails, and lands in the outer catch, when
                // Outlook is not installed or cannot be reached.
                Application outlook = new Application();
                MAPIFolder myContacts = outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                // One Random for the whole run gives the photo file names used below.
                Random rand = new Random();
                // The count is read once, so items added or removed during the loop are not seen.
                int count = myContacts.Items.Count;
                // Outlook item collections are indexed from 1, so the loop runs from 1 to count
                // inclusive.
                for (int i = 1; i <= count; i++)
                {
                    if (progress != null)
                    {
                        // 100 * i is worked out in integers, then divided as a float: with i = 3
                        // and count = 12 the callback gets 300 / 12f = 25.
                        progress(true, true, ResourceLibary.Contact_Import_Reading, 100 * i / (float)count, mIsGetContactsCanceled);
                    }
                    // Cancellation is checked with or without a progress callback.
                    if (mIsGetContactsCanceled)
                    {
                        // A canceled read throws away everything built so far instead of returning
                        // a partial list.
                        contactsList = null;
                        groupsList = null;
                        if (progress != null)
                        {
                            // This second report carries the true flag, so the listener learns of
                            // the cancel even if the report above went out just before it was set.
                            progress(true, true, ResourceLibary.Contact_Import_Reading, 100 * i / (float)count, mIsGetContactsCanceled);
                        }
                        break;
                    }
                    // Made on the first item that is reached, so a folder with no items leaves the
                    // list null.
                    if (contactsList == null)
                    {
                        contactsList = new List<PCSuitLibary.DataStruct.Contact>();
                    }
                    try
                    {
                        // Items that are not contacts fail this cast and are logged and skipped by
                        // the inner catch.
                        ContactItem contactItem = (ContactItem)myContacts.Items[i];
                        PCSuitLibary.DataStruct.Contact p = new PCSuitLibary.DataStruct.Contact();
                        // The contact is added before its fields are filled, so an exception later
                        // in this block leaves a partly filled contact in the list.
                        contactsList.Add(p);

                        // New contacts start unstarred with no contact count, since those values
                        // are not read from Outlook.
                        p.person = new PCSuitLibary.DataStruct.Contact.Person() { starred = "0", times_contacted = "0" };
                        p.name = new PCSuitLibary.DataStruct.Contact.Name() { value = (contactItem.FullName) };

                        // The three Outlook email slots map to types 1, 2 and 3 in slot order; a
                        // null slot adds nothing.
                        if (contactItem.Email1Address != null)
                        {
                            PCSuitLibary.DataStruct.Contact.Email email1 = new PCSuitLibary.DataStruct.Contact.Email();
                            email1.address = contactItem.Email1Address;
                            email1.type = 1;
                            if (p.emails == null)
                            {
                                p.emails = new List<PCSuitLibary.DataStruct.Contact.Email>();
                            }
                            p.emails.Add(email1);
                        }
                        if (contactItem.Email2Address != null)
                        {
                            PCSuitLibary.DataStruct.Contact.Email email2 = new PCSuitLibary.DataStruct.Contact.Email();
                            email2.address = contactItem.Email2Address;
                            email2.type = 2;
                            if (p.emails == null)
                            {
                                p.emails = new List<PCSuitLibary.DataStruct.Contact.Email>();
                            }
                            p.emails.Add(email2);
                        }
                        if (contactItem.Email3Address != null)
                        {
                            PCSuitLibary.DataStruct.Contact.Email email3 = new PCSuitLibary.DataStruct.Contact.Email();
                            email3.address = contactItem.Email3Address;
                            email3.type = 3;
                            if (p.emails == null)
                            {
                                p.emails = new List<PCSuitLibary.DataStruct.Contact.Email>();
                            }
                            p.emails.Add(email3);
                        }

                        // Each non-null Outlook phone field becomes one phone entry, so one
                        // contact can get several entries of the same type, such as both business
                        // numbers as work.
                        if (contactItem.BusinessTelephoneNumber != null)
                        {//公司
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.BusinessTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_WORK;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.Business2TelephoneNumber != null)
                        {//公司
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.Business2TelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_WORK;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.BusinessFaxNumber != null)
                        {//公司
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.BusinessFaxNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_FAX_WORK;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.CallbackTelephoneNumber != null)
                        {//其他
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.CallbackTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_OTHER;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.CarTelephoneNumber != null)
                        {//其他
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.CarTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_OTHER;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.Home2TelephoneNumber != null)
                        {//家庭
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.Home2TelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_HOME;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.HomeTelephoneNumber != null)
                        {//家庭
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.HomeTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_HOME;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.MobileTelephoneNumber != null)
                        {//手机
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.MobileTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_MOBILE;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.PagerNumber != null)
                        {//传呼机
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.PagerNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_PAGER;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        // The primary number is stored as a home phone, so it can sit next to the
                        // two home numbers with the same type.
                        if (contactItem.PrimaryTelephoneNumber != null)
                        {//主要
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.PrimaryTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_HOME;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.RadioTelephoneNumber != null)
                        {//其他
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.RadioTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_OTHER;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.TelexNumber != null)
                        {//其他
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.TelexNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_OTHER;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        if (contactItem.TTYTDDTelephoneNumber != null)
                        {//其他
                            PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone();
                            phone.number = contactItem.TTYTDDTelephoneNumber;
                            phone.type = (int)PhoneType.PHONE_TYPE_OTHER;
                            if (p.phones == null)
                            {
                                p.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                            }
                            p.phones.Add(phone);
                        }
                        // The whole Categories string is used as one group name, so several
                        // categories on one contact form a single combined group.
                        if (contactItem.Categories != null)
                        {
                            // Groups are kept unique by exact name, while each contact in that
                            // category still gets its own membership entry below.
                            if (!IsExistGroup(groupsList, contactItem.Categories))
                            {
                                if (groupsList == null)
                                {
                                    groupsList = new List<PCSuitLibary.DataStruct.Group>();
                                }
                                PCSuitLibary.DataStruct.Group group = new PCSuitLibary.DataStruct.Group()
                                {
                                    name = contactItem.Categories,
                                };
                                groupsList.Add(group);
                            }
                            // group_id holds the category text itself, not a numeric id, so
                            // matching a member to its group goes by name.
                            PCSuitLibary.DataStruct.Contact.GroupMember groupMember = new PCSuitLibary.DataStruct.Contact.GroupMember()
                            {
                                group_id = contactItem.Categories,
                            };
                            if (p.groupsMember == null)
                            {
                                p.groupsMember = new List<PCSuitLibary.DataStruct.Contact.GroupMember>();
                            }
                            p.groupsMember.Add(groupMember);
                        }
                        if (contactItem.BusinessAddress != null)
                        {
                            PCSuitLibary.DataStruct.Contact.Address addr = new PCSuitLibary.DataStruct.Contact.Address();
                            // Parts are joined with single spaces in the order street, city,
                            // country, state, postal code, PO box; a null part adds nothing but
                            // its spaces stay, so a city alone gives " City    ".
                            addr.addr = contactItem.BusinessAddressStreet + " " +
                                        contactItem.BusinessAddressCity + " " +
                                        contactItem.BusinessAddressCountry + " " +
                                        contactItem.BusinessAddressState + " " +
                                        contactItem.BusinessAddressPostalCode + " " +
                                        contactItem.BusinessAddressPostOfficeBox;
                            addr.type = (int)AddressType.ADDRESS_TYPE_WORK;
                            if (p.addresses == null)
                            {
                                p.addresses = new List<PCSuitLibary.DataStruct.Contact.Address>();
                            }
                            p.addresses.Add(addr);
                        }
                        if (contactItem.HomeAddress != null)
                        {
                            PCSuitLibary.DataStruct.Contact.Address addr = new PCSuitLibary.DataStruct.Contact.Address();
                            // Home parts go in a different order: state and country run together
                            // with no space, then two spaces before the city, then street, postal
                            // code and PO box.
                            addr.addr = contactItem.HomeAddressState + contactItem.HomeAddressCountry +
                                        "  " + contactItem.HomeAddressCity + " " +
                                        contactItem.HomeAddressStreet + " " +
                                        contactItem.HomeAddressPostalCode + " " +
                                        contactItem.HomeAddressPostOfficeBox;
                            addr.type = (int)AddressType.ADDRESS_TYPE_HOME;
                            if (p.addresses == null)
                            {
                                p.addresses = new List<PCSuitLibary.DataStruct.Contact.Address>();
                            }
                            p.addresses.Add(addr);
                        }
                        if (contactItem.OtherAddress != null)
                        {
                            PCSuitLibary.DataStruct.Contact.Address addr = new PCSuitLibary.DataStruct.Contact.Address();
                            // Other addresses are joined state first, then country, city, street,
                            // postal code and PO box, each separated by one space.
                            addr.addr = contactItem.OtherAddressState + " " +
                                        contactItem.OtherAddressCountry + " " +
                                        contactItem.OtherAddressCity + " " +
                                        contactItem.OtherAddressStreet + " " +
                                        contactItem.OtherAddressPostalCode + " " +
                                        contactItem.OtherAddressPostOfficeBox;
                            addr.type = (int)AddressType.ADDRESS_TYPE_OTHER;

                            if (p.addresses == null)
                            {
                                p.addresses = new List<PCSuitLibary.DataStruct.Contact.Address>();
                            }
                            p.addresses.Add(addr);
                        }

                        // Company name and job title are merged into one company entry with type
                        // 1; if only the title is set the name starts with a space.
                        if (contactItem.CompanyName != null || contactItem.JobTitle != null)
                        {
                            PCSuitLibary.DataStruct.Contact.Company com = new PCSuitLibary.DataStruct.Contact.Company()
                            {
                                name = contactItem.CompanyName + " " + contactItem.JobTitle,
                                type = 1
                            };
                            if (p.companies == null)
                            {
                                p.companies = new List<PCSuitLibary.DataStruct.Contact.Company>();
                            }
                            p.companies.Add(com);
                        }
                        if (contactItem.IMAddress != null)
                        {
                            // Only one instant-message address is read, and it is always stored
                            // with aux "1".
                            PCSuitLibary.DataStruct.Contact.InstanceMessage im = new PCSuitLibary.DataStruct.Contact.InstanceMessage()
                            {
                                msg = contactItem.IMAddress,
                                aux = "1"
                            };
                            if (p.ims == null)
                            {
                                p.ims = new List<PCSuitLibary.DataStruct.Contact.InstanceMessage>();
                            }
                            p.ims.Add(im);
                        }
                        if (contactItem.Body != null)
                        {
                            // The contact's body text becomes the note as it is.
                            p.note = new PCSuitLibary.DataStruct.Contact.Note() { value = contactItem.Body };
                        }
                        // Every attachment on such a contact is saved as a photo file.
                        if (contactItem.HasPicture == true)
                        {
							Attachments attachments = contactItem.Attachments;
							if (attachments != null)
							{
								foreach (Attachment attachment in attachments)
								{
									// The photo folder path is joined by plain concatenation, so
									// it must already end with a separator for the file to land
									// inside it; the name is a random non-negative number with a
									// .jpg extension.
									string photofilename = Config.GetExternalContactPhotoPath() + rand.Next() + ".jpg";
									attachment.SaveAsFile(photofilename);
									PCSuitLibary.DataStruct.Contact.Photo photo = new PCSuitLibary.DataStruct.Contact.Photo()
									{
										path = photofilename,
									};
									if (p.photos == null)
									{
										p.photos = new List<PCSuitLibary.DataStruct.Contact.Photo>();
									}
									p.photos.Add(photo);
								}
							}
                        }
                    }
                    catch (System.Exception e)
                    {
                        // A failure on one contact is logged and the loop goes on with the next
                        // item; contacts added earlier stay in the list.
                        LogEx.WARN(TAG, e.Message + e.StackTrace);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Reached when Outlook or the folder cannot be opened, or when something outside
                // the per-item block throws, such as the progress callback; the report sends zero
                // progress and the failure message.
                if (progress != null)
                {
                    progress(false, false, ResourceLibary.Contact_Import_Read_Failed, 0, mIsGetContactsCanceled);
                }
                LogEx.WARN(TAG, e.Message + e.StackTrace);
                // The out lists keep whatever had been built when the failure happened.
                return false;
            }
            // Also reached after a cancel, with both lists null, so callers must check the lists
            // as well as the result.
            return true;
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive name comparison; a null list or null entries
        /// simply count as no match.
        /// </summary>
        private static bool IsExistGroup(List<PCSuitLibary.DataStruct.Group> groupsList, string Categories)
        {
            if (groupsList != null)
            {
                foreach (PCSuitLibary.DataStruct.Group group in groupsList)
                {
                    if (group != null && group.name == Categories)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
