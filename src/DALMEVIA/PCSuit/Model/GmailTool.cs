/*
 * Signs in to Google Contacts with a user name and password, reads every group and then every
 * contact, and converts them into the program's Group and Contact models, which are returned
 * through out parameters. The group pass fills a table that maps each group's Id to its display
 * name. The contact pass then looks up each membership's HRef in that table, so the groups must be
 * read first. Progress and failures go to the optional callback. A static volatile flag, set by
 * CancelGetContacts, is polled in both loops so the read can stop early. False is returned only
 * from the two exception handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreUtils.Common;
using Google.GData.Client;
using DALMEVIA.PCSuit.Consts;
using DALMEVIA.PCSuit.FileTransfer.ITransferDbWrapper;
using DALMEVIA.PCSuit.Properties;

namespace DALMEVIA.PCSuit.Model
{
    class GmailTool
    {
        /// <summary>
        /// Reset at the start of every GetContacts call and set by CancelGetContacts. It is
        /// volatile so that a cancel made on another thread is seen by the running loops. Because
        /// it is static, one cancel stops whichever call is running.
        /// </summary>
        private static volatile bool mIsGetContactsCanceled = false;

        /// <summary>
        /// 进度条功能
        ///     function 参数定义:
        ///         bool flag: 返回是否读取操作成功
        ///         percentage: 进度百分比
        ///         isCancel:  是否取消
        /// </summary>
        public static bool GetContacts(String userName, String password, ReadingGmailOutlookProgressCallBack progress, out List<Contact> contactsList, out List<Group> groupsList)
        {
            // Cleared first so that a cancel left over from an earlier read does not stop this
            // one. A cancel made before this point is therefore lost.
            mIsGetContactsCanceled = false;
            // Both outputs stay null until the first non-deleted entry arrives, so a caller gets
            // null rather than an empty list when nothing was read.
            contactsList = null;
            groupsList = null;
            Random random = new Random();
            // Maps each group's Id to its display name; memberships are resolved later by looking
            // up their HRef here.
            Hashtable groupIDmaping = new Hashtable();
            try
            {
                // Uses an empty application name and the account's own credentials. With
                // AutoPaging, enumerating a feed's Entries fetches every page, not only the first.
                RequestSettings settings = new RequestSettings(string.Empty, userName, password);
                settings.AutoPaging = true;
                Google.Contacts.ContactsRequest cr = new Google.Contacts.ContactsRequest(settings);

                Google.GData.Client.Feed<Google.Contacts.Group> g = cr.GetGroups();
                foreach (Google.Contacts.Group gp in g.Entries)
                {
                    // Checked before each group. The group loop has no cancel check after its last
                    // entry, so a cancel made later is only caught by the contact loop.
                    if (mIsGetContactsCanceled)
                    {
                        contactsList = null;
                        groupsList = null;
                        break;
                    }
                    if (progress != null)
                    {
                        // Every group is reported at 0 percent; only the contact pass moves the
                        // percentage.
                        progress.Invoke(true, true, ResourceCommunication.Contact_Import_Reading, 0, mIsGetContactsCanceled);
                    }
                    
                            // Deleted groups are left out of both the list and the map, so any
                            // membership that points to one is dropped later.
                            if (!gp.Deleted)
                            {
                                if (groupsList == null)
                                {
                                    groupsList = new List<Group>();
                                }
                                // Hashtable.Add throws on a duplicate key, so a repeated Id is
                                // skipped and the first name is kept.
                                if (!groupIDmaping.Contains(gp.Id))
                                {
                                    groupIDmaping.Add(gp.Id, AndroidMimeType.ChangeGroupShowName(gp.SystemGroup, gp.Title));
                                }
                                // Groups whose system id or title is in UnHandleGroupName are
                                // still in the map, so memberships to them resolve, but they are
                                // not returned as groups.
                                if (!AndroidDataTables.UnHandleGroupName.Contains(gp.SystemGroup) && !AndroidDataTables.UnHandleGroupName.Contains(gp.Title))
                                {
                                    // Each returned group has the fixed account name and type
                                    // "google".
                                    Group group = new Group() { name = AndroidMimeType.ChangeGroupShowName(gp.SystemGroup,gp.Title), system_id = gp.SystemGroup, account_name = "google", account_type = "google" };
                                    groupsList.Add(group);
                                }
                            }
                  
                }

                // Counts the contacts seen so far and drives the progress percentage.
                int i = 0;
                Google.GData.Client.Feed<Google.Contacts.Contact> f = cr.GetContacts();
                // An empty contact feed reports 100 percent and returns true at once. contactsList
                // stays null, while groupsList keeps the groups already read.
                if (f.TotalResults == 0)
                {
                    if (progress != null)
                    {
                        progress.Invoke(true, true, ResourceCommunication.Contact_Import_Reading, 100, mIsGetContactsCanceled);
                    }
                    return true;
                }

                foreach (Google.Contacts.Contact entry in f.Entries)
                {
                    if (progress != null)
                    {
                        // The cast to float gives a fractional percentage. For example, the 3rd of
                        // 200 contacts gives 3*100/200f = 1.5.
                        progress.Invoke(true, true, ResourceCommunication.Contact_Import_Reading, (++i) * 100 / (float)f.TotalResults, mIsGetContactsCanceled);
                    }
                    // Cancellation is checked with or without a progress callback.
                    if (mIsGetContactsCanceled)
                    {
                        // Both outputs are cleared so no partial data is handed back. The loop
                        // then breaks and the method ends by returning true.
                        contactsList = null;
                        groupsList = null;
                        if (progress != null)
                        {
                            progress.Invoke(true, true, ResourceCommunication.Contact_Import_Reading, (++i) * 100 / (float)f.TotalResults, mIsGetContactsCanceled);
                        }
                        break;
                    }

                    // Deleted contacts are skipped entirely.
                    if (!entry.Deleted)
                    {
                        if (contactsList == null)
                        {
                            contactsList = new List<Contact>();
                        }
                        Contact contact = new Contact();
                        // The contact is added before its fields are filled. If a conversion below
                        // throws, the partly filled contact stays in the list.
                        contactsList.Add(contact);

                        // An error in one contact is logged and does not stop the rest of the
                        // import.
                        try
                        {
                            // Starred and times_contacted start at "0". The name comes from the
                            // entry's Title and the note from its Content.
                            contact.person = new Contact.Person { starred = "0", times_contacted = "0" };
                            contact.name = new Contact.Name { value = entry.Title };
                            if (entry.Content != null)
                            {
                                contact.note = new Contact.Note { value = entry.Content };
                            }
                            if (entry.Phonenumbers != null && entry.Phonenumbers.Count > 0)
                            {
                                contact.phones = new List<Contact.Phone>();
                                foreach (Google.GData.Extensions.PhoneNumber pn in entry.Phonenumbers)
                                {
                                    // Precedence is Home, then Work, then Other, then any Label
                                    // (stored as CUSTOM with that label), then a Rel suffix. For
                                    // example, a number with no flags or label whose Rel ends in
                                    // "mobile" becomes MOBILE. A number that matches nothing stays
                                    // HOME.
                                    Contact.Phone.Type type = Contact.Phone.Type.HOME;
                                    string label = null;
                                    if (pn.Home)
                                    {
                                        type = Contact.Phone.Type.HOME;
                                    }
                                    else if (pn.Work)
                                    {
                                        type = Contact.Phone.Type.WORK;
                                    }
                                    else if (pn.Other)
                                    {
                                        type = Contact.Phone.Type.OTHER;
                                    }
                                    else if (pn.Label != null)
                                    {
                                        type = Contact.Phone.Type.CUSTOM;
                                        label = pn.Label;
                                    }
                                    else if (pn.Rel != null)
                                    {
                                        if (pn.Rel.EndsWith("mobile"))
                                        {
                                            type = Contact.Phone.Type.MOBILE;
                                        }
                                        else if (pn.Rel.EndsWith("home_fax"))
                                        {
                                            type = Contact.Phone.Type.FAX_HOME;
                                        }
                                        else if (pn.Rel.EndsWith("work_fax"))
                                        {
                                            type = Contact.Phone.Type.FAX_WORK;
                                        }
                                        else if (pn.Rel.EndsWith("pager"))
                                        {
                                            type = Contact.Phone.Type.PAGER;
                                        }
                                    }
                                    // The type is stored as the enum's int value; label is set
                                    // only for CUSTOM.
                                    Contact.Phone phone = new Contact.Phone { number = pn.Value, type = (int)type, label = label };
                                    contact.phones.Add(phone);
                                }
                            }
                            if (entry.Emails != null && entry.Emails.Count > 0)
                            {
                                contact.emails = new List<Contact.Email>();
                                foreach (Google.GData.Extensions.EMail ma in entry.Emails)
                                {
                                    // Same precedence as for phones but with no Rel step, so an
                                    // e-mail that has no flag and no label is HOME.
                                    Contact.Email.Type type = Contact.Email.Type.HOME;
                                    string label = null;
                                    if (ma.Home)
                                    {
                                        type = Contact.Email.Type.HOME;
                                    }
                                    else if (ma.Work)
                                    {
                                        type = Contact.Email.Type.WORK;
                                    }
                                    else if (ma.Other)
                                    {
                                        type = Contact.Email.Type.OTHER;
                                    }
                                    else if (ma.Label != null)
                                    {
                                        type = Contact.Email.Type.CUSTOM;
                                        label = ma.Label;
                                    }
                                    Contact.Email email = new Contact.Email { address = ma.Address, type = (int)type, label = label };
                                    contact.emails.Add(email);
                                }
                            }
                            if (entry.GroupMembership != null && entry.GroupMembership.Count > 0)
                            {
                                // This list can end up empty if none of the memberships resolves
                                // to a known group.
                                contact.groupsMember = new List<Contact.GroupMember>();
                                foreach (Google.GData.Contacts.GroupMembership gm in entry.GroupMembership)
                                {
                                    String groupName = null;
                                    // A membership whose HRef is not in the map, for example one
                                    // pointing to a deleted group, is dropped.
                                    if (groupIDmaping != null && groupIDmaping.Contains(gm.HRef))
                                    {
                                        groupName = (String)groupIDmaping[gm.HRef];
                                    }
                                    if (groupName != null)
                                    {
                                        // group_id holds the group's display name from the map,
                                        // not the Google group Id.
                                        Contact.GroupMember member = new Contact.GroupMember { group_id = groupName };
                                        contact.groupsMember.Add(member);
                                    }
                                }
                            }
                            if (entry.IMs != null && entry.IMs.Count > 0)
                            {
                                contact.ims = new List<Contact.InstanceMessage>();
                                foreach (Google.GData.Extensions.IMAddress ma in entry.IMs)
                                {
                                    // The protocol is matched by its ending. A null or unmatched
                                    // protocol keeps GOOGLE_TALK.
                                    Contact.InstanceMessage.Aux_Type type = Contact.InstanceMessage.Aux_Type.GOOGLE_TALK;
                                    if (ma.Protocol != null)
                                    {
                                        if (ma.Protocol.EndsWith("GOOGLE_TALK"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.GOOGLE_TALK;
                                        }
                                        else if (ma.Protocol.EndsWith("AIM"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.AIM;
                                        }
                                        else if (ma.Protocol.EndsWith("ICQ"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.ICQ;
                                        }
                                        else if (ma.Protocol.EndsWith("YAHOO"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.YAHOO;
                                        }
                                        else if (ma.Protocol.EndsWith("SKYPE"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.SKYPE;
                                        }
                                        else if (ma.Protocol.EndsWith("QQ"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.QQ;
                                        }
                                        else if (ma.Protocol.EndsWith("MSN"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.MSN;
                                        }
                                        else if (ma.Protocol.EndsWith("JABBER"))
                                        {
                                            type = Contact.InstanceMessage.Aux_Type.JABBER;
                                        }
                                    }
                                    // Every IM is stored with type CUSTOM. The real service goes
                                    // in aux as "pre:" followed by the Aux_Type's int value, so a
                                    // protocol ending in "SKYPE" gives "pre:" plus
                                    // (int)Aux_Type.SKYPE.
                                    Contact.InstanceMessage instanceMessage = new Contact.InstanceMessage { msg = ma.Address, type = (int)Contact.InstanceMessage.Type.CUSTOM, aux = "pre:" + ((int)type).ToString() };
                                    contact.ims.Add(instanceMessage);
                                }
                            }
                            if (entry.Organizations != null && entry.Organizations.Count > 0)
                            {
                                contact.companies = new List<Contact.Company>();
                                foreach (Google.GData.Extensions.Organization org in entry.Organizations)
                                {
                                    // The default is WORK, and there is no Work check. Other wins
                                    // over a Label, and a Label makes the type CUSTOM.
                                    Contact.Company.Type type = Contact.Company.Type.WORK;
                                    string label = null;
                                    if (org.Other)
                                    {
                                        type = Contact.Company.Type.OTHER;
                                    }
                                    else if (org.Label != null)
                                    {
                                        type = Contact.Company.Type.CUSTOM;
                                        label = org.Label;
                                    }
                                    // Name and Title are joined with no separator, so "Sales" and
                                    // "Lead" give "SalesLead". A null part adds nothing.
                                    Contact.Company orgN = new Contact.Company { name = org.Name + org.Title, type = (int)type, label = label };
                                    contact.companies.Add(orgN);
                                }
                            }
                            if (entry.PostalAddresses != null && entry.PostalAddresses.Count > 0)
                            {
                                contact.addresses = new List<Contact.Address>();
                                foreach (Google.GData.Extensions.PostalAddress pa in entry.PostalAddresses)
                                {
                                    // Same Home, Work, Other, Label precedence as for phones,
                                    // defaulting to HOME. The whole address comes from Value.
                                    Contact.Address.Type type = Contact.Address.Type.HOME;
                                    string label = null;
                                    if (pa.Home)
                                    {
                                        type = Contact.Address.Type.HOME;
                                    }
                                    else if (pa.Work)
                                    {
                                        type = Contact.Address.Type.WORK;
                                    }
                                    else if (pa.Other)
                                    {
                                        type = Contact.Address.Type.OTHER;
                                    }
                                    else if (pa.Label != null)
                                    {
                                        type = Contact.Address.Type.CUSTOM;
                                        label = pa.Label;
                                    }
                                    Contact.Address address = new Contact.Address { addr = pa.Value, type = (int)type, label = label };
                                    contact.addresses.Add(address);
                                }
                            }
                        }
                        catch (Exception ea)
                        {
                            // Logs the failed contact, which stays in the list as far as it was
                            // filled, and moves on to the next entry.
                            LogEx.ERROR("[Import]", ea.Message + ea.StackTrace);
                        }
                    }
                }
            }
            catch (InvalidCredentialsException invalidEx)
            {
                // Raised when Google rejects the sign-in. The callback gets true as its second
                // argument here and false in the general handler below, so a caller can tell the
                // two failures apart.
                if (progress != null)
                {
                    progress.Invoke(false, true, ResourceCommunication.Contact_Import_Read_Failed, 0, mIsGetContactsCanceled);
                }
                LogEx.ERROR("[Import]", invalidEx.Message + invalidEx.StackTrace);
                // The outputs keep whatever had been built before the exception.
                return false;
            }
            catch (Exception e)
            {
                // Any other failure, such as a network error, is reported as a read failure and
                // logged.
                if (progress != null)
                {
                    progress.Invoke(false, false, ResourceCommunication.Contact_Import_Read_Failed, 0, mIsGetContactsCanceled);
                }
                LogEx.ERROR("[Import]", e.Message + e.StackTrace);
                return false;
            }
            // Also reached after a cancel, with both outputs set to null.
            return true;
        }
        /// <summary>
        /// Only sets the flag. A running read stops at its next loop check, and a read started
        /// afterwards clears the flag again.
        /// </summary>
        public static void CancelGetContacts()
        {
            mIsGetContactsCanceled = true;
        }
    }
}
