/*
 * Downloads a Google account's contact groups and contacts through the Google Data contacts API
 * and converts them into the library's DataStruct Group and Contact records, tagged with account
 * type "com.google". GetContacts makes two passes: it reads the groups first, building a table
 * from each group entry's Id to a display name, and then reads the contacts, using that table to
 * turn each group membership link into a group name. CancelGetContacts only raises a shared static
 * volatile flag. GetContacts clears that flag when it starts and polls it inside both loops, so a
 * cancel can come from another thread while a read is running.
 */
using System;
using System.Collections.Generic;
using CoreUtils.Common;
using CoreUtils.Consts;

namespace PCSuitLibary.Model.Contact
{
    /// <summary>
    /// 从服务器获取Google联系人的交互操作类
    /// </summary>
    class GmailTool
    {
        /// <summary>
        /// Fills both out lists and returns true when reading finishes or is cancelled, and returns
        /// false after logging when any exception escapes. Either list stays null when the server
        /// returns no non-deleted entries of that kind, and both are null after a cancel. Callers
        /// must check each list for null even when the result is true. The progress callback is
        /// optional; every use of it is guarded by a null check.
        /// </summary>
        public static bool GetContacts(string userName, string password, ReadingGmailOutlookProgressCallBack progress, out List<PCSuitLibary.DataStruct.Contact> contactsList, out List<PCSuitLibary.DataStruct.Group> groupsList)
        {
            // Clears any cancel left from an earlier call, so a CancelGetContacts made before this
            // call starts has no effect on it.
            mIsGetContactsCanceled = false;
            contactsList = null;
            groupsList = null;
            //20130328添加这个用来获取Group的名字
            System.Collections.Hashtable hashGroupTable = new System.Collections.Hashtable();
            try
            {
                // With AutoPaging on, the Google Data client keeps fetching further pages while
                // the feed is enumerated, so the loops below see every entry and not just the
                // first page.
                var requestSettings = new Google.GData.Client.RequestSettings(string.Empty, userName, password) { AutoPaging = true };
                var gmailManager = new Google.Contacts.ContactsRequest(requestSettings);
                // Groups must be read before contacts, because the membership lookup in the
                // contact pass depends on hashGroupTable being filled here.
                var groups = gmailManager.GetGroups();

                foreach (var entry in groups.Entries)
                {
                    // A cancel during the group pass clears both outputs and leaves this loop; the
                    // contact pass below stops at its first contact.
                    if (mIsGetContactsCanceled)
                    {
                        contactsList = null;
                        groupsList = null;
                       break;
                    }
                    if (progress != null)
                    {
                        // In the group pass the callback is called once per group with a fixed
                        // percentage of zero, so it only signals that reading is under way.
                        progress(true, true, PCSuitLibary.Properties.ResourceLibary.Contact_Import_Reading, 0,mIsGetContactsCanceled);
                    }
                    // Groups marked as deleted are skipped entirely: they are neither added to the
                    // lookup table nor returned.
                    if (false == entry.Deleted)
                    {
                        // The list is created lazily, so groupsList stays null when no non-deleted
                        // group exists.
                        if (null == groupsList)
                        {                          
                            groupsList = new List<PCSuitLibary.DataStruct.Group>();                            
                        }
                        // The lookup table is filled before the UnHandleGroupName filter below. A
                        // group excluded from groupsList can therefore still be resolved for
                        // contact memberships. Duplicate Ids keep the first name stored.
                        if (!hashGroupTable.Contains(entry.Id))
                        {
                            hashGroupTable.Add(entry.Id, AndroidMimeType.ChangeGroupShowName(entry.SystemGroup, entry.Title));
                            
                        }
                        // A group is skipped when either its system group or its title appears in
                        // UnHandleGroupName. The name stored in the record is the same converted
                        // name placed in the lookup table, so the membership group_id values
                        // written later match these group names.
                        if (!AndroidDataTables.UnHandleGroupName.Contains(entry.SystemGroup) && !AndroidDataTables.UnHandleGroupName.Contains(entry.Title))
                        {
                            PCSuitLibary.DataStruct.Group group = new PCSuitLibary.DataStruct.Group()
                            {
                                name = AndroidMimeType.ChangeGroupShowName(entry.SystemGroup, entry.Title),
                                system_id = entry.SystemGroup,
                                account_name = userName,
                                account_type = "com.google"
                            };
                            groupsList.Add(group);
                        }
                    }
                }

                int index = 0;
                // Contacts are fetched only after the group pass ends, including when that pass
                // was left because of a cancel.
                var feedContacts = gmailManager.GetContacts();
                // An empty contact feed returns right away with a final 100 percent report. On
                // this path both lists keep whatever the group pass left, so groupsList may be
                // filled while contactsList is null.
                if(feedContacts.TotalResults == 0)
                {
                    if (progress != null)
                    {
                        progress(true, true, PCSuitLibary.Properties.ResourceLibary.Contact_Import_Reading, 100, mIsGetContactsCanceled);
                    }
                    return true;
                }
                foreach (var contact in feedContacts.Entries)
                {
                    if (progress != null)
                    {
                        // Percent is the 1-based position of the entry over TotalResults, computed
                        // in float arithmetic. For example, the 3rd entry of 8 gives 300 / 8 =
                        // 37.5. Deleted entries still count toward the index, because it advances
                        // before the deleted check.
                        progress(true, true, PCSuitLibary.Properties.ResourceLibary.Contact_Import_Reading, (float)((++index) * 100) / feedContacts.TotalResults, mIsGetContactsCanceled);
                    }
                    // Cancellation is checked with or without a progress callback, so a cancel
                    // during the group pass also stops here at the first contact.
                    if (mIsGetContactsCanceled)
                    {                       
                        // Contacts already converted are discarded, not returned in part. The
                        // method still returns true after the loop exits.
                        contactsList = null;
                        groupsList = null;
                        if (progress != null)
                        {
                            // This extra report advances the index once more and passes the raised
                            // flag to the callback, which lets the receiver see that the read
                            // stopped.
                            progress(true, true, PCSuitLibary.Properties.ResourceLibary.Contact_Import_Reading, (float)((++index) * 100) / feedContacts.TotalResults, mIsGetContactsCanceled);
                        }
                        break;
                    }
                    // Deleted contacts produce no record, and contactsList stays null if every
                    // entry is deleted.
                    if (false == contact.Deleted)
                    {
                        if (null == contactsList)
                        {
                            contactsList = new List<PCSuitLibary.DataStruct.Contact>();
                        }
                        PCSuitLibary.DataStruct.Contact newContact = new PCSuitLibary.DataStruct.Contact();
                        // The record is added to the list before its fields are filled. If a
                        // conversion below throws, the contact stays in the list with only the
                        // fields set so far, and the loop moves on to the next entry.
                        contactsList.Add(newContact);
                        try
                        {                     
                            // Each contact is attached to the signed-in account and starts with
                            // zero stars and zero contact count.
                            newContact.person = new PCSuitLibary.DataStruct.Contact.Person(){starred = "0", times_contacted = "0", account_name = userName, account_type = "com.google"};
                            // The entry title is used as the whole name value; no given or family
                            // name is split out here.
                            newContact.name = new PCSuitLibary.DataStruct.Contact.Name(){value = contact.Title};
                            if (contact.Content != null)
                            {
                                newContact.note = new PCSuitLibary.DataStruct.Contact.Note() { value = contact.Content };
                            }
                            
                            if (null != contact.Phonenumbers && contact.Phonenumbers.Count > 0)
                            {
                                newContact.phones = new List<PCSuitLibary.DataStruct.Contact.Phone>();
                                foreach (var item in contact.Phonenumbers)
                                {
                                    
                                    // The phone type is picked in a fixed order: Home, Work,
                                    // Other, then a custom label, then a suffix of the Rel value.
                                    // HOME is the default. An entry with both a label and a Rel
                                    // becomes CUSTOM. A Rel ending in "mobile" becomes MOBILE, and
                                    // a Rel ending in anything not tested here keeps HOME.
                                    PCSuitLibary.DataStruct.Contact.Phone.Type type = PCSuitLibary.DataStruct.Contact.Phone.Type.HOME;
                                    string label = null;
                                    if (item.Home)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Phone.Type.HOME;
                                    }
                                    else if (item.Work)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Phone.Type.WORK;
                                    }
                                    else if (item.Other)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Phone.Type.OTHER;
                                    }
                                    else if (item.Label != null)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Phone.Type.CUSTOM;
                                        label = item.Label;
                                    }
                                    else if (item.Rel != null)
                                    {
                                        if (item.Rel.EndsWith("mobile"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.Phone.Type.MOBILE;
                                        }
                                        else if (item.Rel.EndsWith("home_fax"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.Phone.Type.FAX_HOME;
                                        }
                                        else if (item.Rel.EndsWith("work_fax"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.Phone.Type.FAX_WORK;
                                        }
                                        else if (item.Rel.EndsWith("pager"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.Phone.Type.PAGER;
                                        }
                                    }
                                    // The label is set only in the CUSTOM case and is null for
                                    // every other type.
                                    PCSuitLibary.DataStruct.Contact.Phone phone = new PCSuitLibary.DataStruct.Contact.Phone()
                                    {
                                        number = item.Value,
                                        type = (int)type,
                                        label = label
                                    };
                                    newContact.phones.Add(phone);
                                }
                            }

                            if (null != contact.Emails && contact.Emails.Count > 0)
                            {
                                newContact.emails = new List<PCSuitLibary.DataStruct.Contact.Email>();
                                foreach (var item in contact.Emails)
                                {
                                    
                                    // Emails use the same Home, Work, Other, label order as
                                    // phones, but Rel is never checked, so an unflagged and
                                    // unlabelled address is stored as HOME.
                                    PCSuitLibary.DataStruct.Contact.Email.Type type = PCSuitLibary.DataStruct.Contact.Email.Type.HOME;
                                    string label = null;
                                    if (item.Home)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Email.Type.HOME;
                                    }
                                    else if (item.Work)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Email.Type.WORK;
                                    }
                                    else if (item.Other)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Email.Type.OTHER;
                                    }
                                    else if (item.Label != null)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Email.Type.CUSTOM;
                                        label = item.Label;
                                    }
                                    PCSuitLibary.DataStruct.Contact.Email email = new PCSuitLibary.DataStruct.Contact.Email()
                                    {                                    
                                        address = item.Address,
                                        type = (int)type,
                                        label = label
                                    };
                                    newContact.emails.Add(email);
                                }
                            }


                            // Each membership link is looked up in the table built during the
                            // group pass. A link not found there is dropped silently, so
                            // groupsMember can end up empty but not null once the contact has any
                            // memberships.
                            if (null != contact.GroupMembership && contact.GroupMembership.Count > 0)
                            {
                                newContact.groupsMember = new List<PCSuitLibary.DataStruct.Contact.GroupMember>();
                                foreach (var item in contact.GroupMembership)
                                {   
                                    string systemId = null;
                                    if (hashGroupTable != null && hashGroupTable.Contains(item.HRef))
                                    {
                                        // The value read here is the converted group display name
                                        // that was stored in the table, not the raw system group
                                        // id, despite the variable's name.
                                        systemId = (string)(hashGroupTable[item.HRef]);
                                    }
                            
                                    if (systemId != null)
                                    {
                                        PCSuitLibary.DataStruct.Contact.GroupMember groupMember = new PCSuitLibary.DataStruct.Contact.GroupMember()
                                        {
                                            group_id = systemId
                                        };
                                        newContact.groupsMember.Add(groupMember);
                                    }
                                }
                            }

                            if (null != contact.IMs && contact.IMs.Count > 0)
                            {
                                newContact.ims = new List<PCSuitLibary.DataStruct.Contact.InstanceMessage>();
                                foreach (var item in contact.IMs)
                                {
                                    
                                    // The protocol is matched on its ending text. A null protocol,
                                    // or one matching none of the listed suffixes, is recorded as
                                    // GOOGLE_TALK.
                                    PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.GOOGLE_TALK;
                                    if (item.Protocol != null)
                                    {
                                        if (item.Protocol.EndsWith("GOOGLE_TALK"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.GOOGLE_TALK;
                                        }
                                        else if (item.Protocol.EndsWith("AIM"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.AIM;
                                        }
                                        else if (item.Protocol.EndsWith("ICQ"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.ICQ;
                                        }
                                        else if (item.Protocol.EndsWith("YAHOO"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.YAHOO;
                                        }
                                        else if (item.Protocol.EndsWith("SKYPE"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.SKYPE;
                                        }
                                        else if (item.Protocol.EndsWith("QQ"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.QQ;
                                        }
                                        else if (item.Protocol.EndsWith("MSN"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.MSN;
                                        }
                                        else if (item.Protocol.EndsWith("JABBER"))
                                        {
                                            type = PCSuitLibary.DataStruct.Contact.InstanceMessage.Aux_Type.JABBER;
                                        }
                                    }

                                    // Every IM record gets the same fixed type of 3. The protocol
                                    // goes into aux as the integer value of the chosen Aux_Type
                                    // written after the "pre:" prefix.
                                    PCSuitLibary.DataStruct.Contact.InstanceMessage instanceMessage = new PCSuitLibary.DataStruct.Contact.InstanceMessage()
                                    {
                                        msg = item.Address,
                                        type = 3,
                                        aux = "pre:" + ((int)type).ToString()

                                    };
                                    newContact.ims.Add(instanceMessage);
                                }
                            }

                            if (null != contact.Organizations && contact.Organizations.Count > 0)
                            {
                                newContact.companies = new List<PCSuitLibary.DataStruct.Contact.Company>();
                                foreach (var item in contact.Organizations)
                                {
                                   
                                    // Organizations default to WORK and only become OTHER or
                                    // CUSTOM. Their Home and Work flags are not checked, unlike
                                    // the other fields.
                                    PCSuitLibary.DataStruct.Contact.Company.Type type = PCSuitLibary.DataStruct.Contact.Company.Type.WORK;
                                    string label = null;
                                    if (item.Other)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Company.Type.OTHER;
                                    }
                                    else if (item.Label != null)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Company.Type.CUSTOM;
                                        label = item.Label;
                                    }
                                    // For example, Name "Acme" with Title "Engineer" gives
                                    // "Acme,Engineer", and an empty Title gives just "Acme". A
                                    // null Name with a non-empty Title gives ",Engineer", because
                                    // C# string concatenation treats null as empty.
                                    PCSuitLibary.DataStruct.Contact.Company company = new PCSuitLibary.DataStruct.Contact.Company()
                                    {
                                        // Company and title are joined with a comma, as the CSV
                                        // layouts keep them.
                                        name = string.IsNullOrEmpty(item.Title) ? item.Name : item.Name + "," + item.Title,
                                        type = (int)type,
                                        label = label
                                    };
                                    newContact.companies.Add(company);
                                }
                            }

                            if (null != contact.PostalAddresses && contact.PostalAddresses.Count > 0)
                            {
                                newContact.addresses = new List<PCSuitLibary.DataStruct.Contact.Address>();
                                foreach (var item in contact.PostalAddresses)
                                {                                   
                                    // Postal addresses use the same type order as emails, and the
                                    // formatted Value is kept as one string without being split
                                    // into parts.
                                    PCSuitLibary.DataStruct.Contact.Address.Type type = PCSuitLibary.DataStruct.Contact.Address.Type.HOME;
                                    string label = null;
                                    if (item.Home)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Address.Type.HOME;
                                    }
                                    else if (item.Work)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Address.Type.WORK;
                                    }
                                    else if (item.Other)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Address.Type.OTHER;
                                    }
                                    else if (item.Label != null)
                                    {
                                        type = PCSuitLibary.DataStruct.Contact.Address.Type.CUSTOM;
                                        label = item.Label;
                                    }
                                    PCSuitLibary.DataStruct.Contact.Address address = new PCSuitLibary.DataStruct.Contact.Address()
                                    {                                      
                                        addr = item.Value,
                                        type = (int)type,
                                        label = label
                                    };
                                    newContact.addresses.Add(address);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures while converting a single contact are logged but not
                            // rethrown, so the rest of the feed is still read and the method can
                            // still return true.
                            LogEx.ERROR("[Import]", ex.Message + ex.StackTrace);
                        }
                        
                    }                    
                }                
            }          
            catch (Google.GData.Client.InvalidCredentialsException exIC)
            {            
                // The credential failure reports true as the second callback argument. The general
                // catch below reports false in that position, which lets the callback tell a bad
                // username or password apart from other failures.
                if (progress != null)
                {
                    progress(false, true, PCSuitLibary.Properties.ResourceLibary.Contact_Import_Read_Failed, 0,mIsGetContactsCanceled);
                }
                LogEx.ERROR("[Import]", exIC.Message + exIC.StackTrace);
                // On any failure path the out lists keep what was built before the exception, so
                // they may be partly filled even though the method returns false.
                return false;
            }
            catch (Exception ex)
            {               
                // Because credential errors are caught first, this branch handles network, parsing
                // and other unexpected errors. Each is reported with a zero percentage and logged
                // with its stack trace.
                if (progress != null)
                {
                    progress(false, false, PCSuitLibary.Properties.ResourceLibary.Contact_Import_Read_Failed, 0, mIsGetContactsCanceled);
                }
                LogEx.ERROR("[Import]", ex.Message + ex.StackTrace);
                return false;
            }

            // This point is reached both after a full read and after a cancel. A cancelled call is
            // told apart by its null lists, not by the return value.
            return true;
        }

        /// <summary>
        /// Can be called from another thread while GetContacts runs. It takes effect at the next
        /// group or contact that GetContacts checks, not immediately.
        /// </summary>
        public static void CancelGetContacts()
        {
            mIsGetContactsCanceled = true;
        }

        /// <summary>
        /// Shared by every caller because it is static. Volatile makes a write from the cancelling
        /// thread visible to the reading loop without locking. Two overlapping GetContacts calls
        /// would reset and cancel each other through this single flag.
        /// </summary>
        private static volatile bool mIsGetContactsCanceled = false;
    }
}
