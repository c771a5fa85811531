/*
 * Keeps one process-wide in-memory cache of contacts, groups, contact accounts and ringtones, and
 * keeps it in step with the changes reported to it. A full snapshot arrives through
 * ReplaceExistList or is appended through InsertBatchContacts. After that, single inserts, field
 * merges, replacements and deletions edit the cached lists in place. Most list mutations run under
 * one static lock object, which outside code can get from GetLockObject, and most changes that
 * succeed end with a call to the base CallbackEvent with a null argument. The getters return the
 * live list references, so readers see later edits and get null before anything has been loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using System.Diagnostics;

using PCSuitLibary.DataStruct;
namespace PCSuitLibary.Cache
{
    /// <summary>
    /// Singleton cache built on CacheWatcher. It inherits CallbackEvent, which is used here to
    /// announce every change that takes effect.
    /// </summary>
    public class CacheContactsSyn: CacheWatcher
    {
        /// <summary>
        /// The one shared cache, created by the first call to GetInstance.
        /// </summary>
        private static CacheContactsSyn instance = null;

        /// <summary>
        /// Cached contacts. This is null until a list is loaded, and it becomes null again after
        /// the people entries are deleted with a null id. Single inserts place a contact by name
        /// order. Batch appends and replacements keep whatever order the caller gives.
        /// </summary>
        private List<Contact> contactsList = null;
        /// <summary>
        /// Cached groups. This is null until loaded, or after all groups are deleted with a null
        /// id.
        /// </summary>
        private List<Group> groupsList = null;
        /// <summary>
        /// Cached contact accounts. Only ReplaceExistList and InsertBatchContacts set or extend
        /// this list.
        /// </summary>
        private List<ContactAccount> contactAcountsList = null;
        /// <summary>
        /// Every ringtone last supplied by a replace or batch insert.
        /// </summary>
        private List<Contact.Ringtone> mRingtoneList = null;
        /// <summary>
        /// The subset of mRingtoneList whose isInternal flag is set. It is rebuilt on replace and
        /// extended on batch insert, so it follows mRingtoneList only through those two methods.
        /// </summary>
        private List<Contact.Ringtone> mRingtoneInternalList = null;

        /// <summary>
        /// Static, so a single monitor guards the cache's list mutations no matter which reference
        /// to the instance is used.
        /// </summary>
        private static object lockObj = new object();

        #region Methods
        /// <summary>
        /// Creates the instance lazily on first use. Every later call returns that same object, so
        /// all callers share one set of lists.
        /// </summary>
        public static CacheContactsSyn GetInstance()
        {
            if (instance == null)
            {
                instance = new CacheContactsSyn();
            }
            return instance;
        }

        /// <summary>
        /// Private, so GetInstance is the only way to get the cache.
        /// </summary>
        private CacheContactsSyn()
        {
        }


        /// <summary>
        /// Hands out the same static object the cache locks when it mutates lists. Outside code
        /// that holds it while reading the lists is serialized against those locked mutations.
        /// </summary>
        public object GetLockObject()
        {
            return lockObj;
        }
        /// <summary>
        /// Replace the old Contact with the new one.
        /// </summary>
        public void ReplaceExistedCacheContacts(string errorMessage, Contact newContact)
        {
            // A non-null errorMessage means the query that produced newContact reported an error.
            // In that case the cache is left as it is and only a log line is written.
            if (errorMessage == null)
            {
                if (contactsList != null && newContact != null)
                {
                    // Linear scan keyed on person._id. Only the first match is replaced. For
                    // example, if the match sits at index 3, RemoveAt(3) and then Insert(3) put
                    // newContact at index 3, so the contact keeps its position and the list keeps
                    // its length.
                    for (int i = 0; i < contactsList.Count; i++)
                    {
                        if (contactsList[i].person != null && newContact.person != null
                            && contactsList[i].person._id == newContact.person._id)
                        {
                            lock (lockObj)
                            {
                                contactsList.RemoveAt(i);
                                contactsList.Insert(i, newContact);
                            }
                            // The callback fires only when a matching id was found. If no entry
                            // matches, the loop ends and there is no notification.
                            base.CallbackEvent(null);
                            break;
                        }
                    }
                }
                else
                {
                    // Reached when either the cached list or newContact is null. The follow-up
                    // checks log which of the two it was, with the list checked first.
                    LogEx.ERROR("[Cache]", "Query One person may ERROR in AllContactQueryAdapter!");
                    if (contactsList == null)
                    {
                        LogEx.ERROR("[Cache]", "ContactsList is null");
                    }
                    else if (newContact == null)
                    {
                        LogEx.ERROR("[Cache]", "New Contact is Null");
                    }
                }
            }
            else
            {
                LogEx.ERROR("[Cache]", "Error Message show in Query!");
            }
        }
        /// <summary>
        /// Update the Old Contact(update some params the newContact contain value of.)
        /// </summary>
        public void UpdateCacheContacts(string errorMessage, Contact newContact, bool isRemoveRingtone, CoreUtils.Consts.AndroidOS.APILevel apiLevel)
        {

            // A non-null errorMessage leaves the cache unchanged. The message is included in the
            // log so the failing query can be traced.
            if (errorMessage == null)
            {
                if (contactsList != null && newContact != null)
                {
                    // Finds the first cached contact whose person._id equals the incoming one.
                    // Contacts without a person are never matched.
                    for (int i = 0; i < contactsList.Count; i++)
                    {
                        // Contact is a reference type: elsewhere in this file, members of list
                        // elements are assigned through the indexer. So this local refers to the
                        // cached object itself, and merging into it changes the cache in place.
                        Contact oldContact = contactsList[i];
                        if (oldContact.person != null && newContact.person != null && oldContact.person._id == newContact.person._id)
                        {
                            try
                            {
                                lock (lockObj)
                                {
                                    // The merge runs under the lock. If it throws, the exception
                                    // is logged and the callback is skipped. Any fields copied
                                    // before the failure stay copied.
                                    UpdateOneContact(ref oldContact, newContact, isRemoveRingtone, apiLevel);
                                }
                                base.CallbackEvent(null);
                            }
                            catch (Exception ex)
                            {
                                LogEx.ERROR("[Cache]", "Messsage: " + ex.Message + "; Stack: " + ex.StackTrace);
                            }
                            // Stops after the first match, whether or not the merge succeeded.
                            break;
                        }
                    }
                }
                else
                {
                    // Logged when there is no cache yet or newContact is null. The update is
                    // dropped rather than creating a cache entry.
                    LogEx.ERROR("[Cache]", "Not Need to Update");
                }
            }
            else
            {
                LogEx.ERROR("[Cache]", "Error Message show in UpdateCacheContacts! Message: " + errorMessage);
            }
        }

        /// <summary>
        /// Update the Old Contact(update some params the newContact contain value of.)
        /// </summary>
        private void UpdateOneContact(ref Contact oldContact, Contact newContact, bool isRemoveRingtone, CoreUtils.Consts.AndroidOS.APILevel apiLevel)
        {
            // Field-by-field merge. A null scalar in newContact means "keep the old value", and a
            // type of -1 in a detail entry means the same. The person fields assume
            // oldContact.person is not null, which holds for the callers in this file because they
            // only match contacts that have a person.
            if (newContact == null)
            {
                return;
            }

            if (newContact.person != null)
            {
                // Each person field is copied only when newContact supplies it. A partial update
                // such as starred alone leaves the phone, email and account fields untouched.
                if (newContact.person.primary_phone_id != null)
                {
                    oldContact.person.primary_phone_id = newContact.person.primary_phone_id;
                }
                if (newContact.person.primary_email_id != null)
                {
                    oldContact.person.primary_email_id = newContact.person.primary_email_id;
                }
                if (newContact.person.starred != null)
                {
                    oldContact.person.starred = newContact.person.starred;
                }
                if (newContact.person.times_contacted != null)
                {
                    oldContact.person.times_contacted = newContact.person.times_contacted;
                }
                if (newContact.person.account_name != null)
                {
                    oldContact.person.account_name = newContact.person.account_name;
                }
                if (newContact.person.account_type != null)
                {
                    oldContact.person.account_type = newContact.person.account_type;
                }
            }
            if (newContact.ringtone != null)
            {
                // Creates an empty ringtone on the cached contact so the fields below have a
                // target.
                if (oldContact.ringtone == null)
                {
                    oldContact.ringtone = new Contact.Ringtone();
                }
                // When isRemoveRingtone is set, uri_id is copied even if it is null. This is how a
                // ringtone assignment gets cleared. Otherwise a null uri_id means "keep".
                if (isRemoveRingtone || newContact.ringtone.uri_id != null)
                {
                    oldContact.ringtone.uri_id = newContact.ringtone.uri_id;
                }
                if (newContact.ringtone.displayName != null)
                {
                    oldContact.ringtone.displayName = newContact.ringtone.displayName;
                }
                if (newContact.ringtone.title != null)
                {
                    oldContact.ringtone.title = newContact.ringtone.title;
                }
                if (newContact.ringtone.ringtone_id != null)
                {
                    oldContact.ringtone.ringtone_id = newContact.ringtone.ringtone_id;
                }
            }
            if (newContact.name != null)
            {
                // Same rule for name, note and nickname: the sub-object is created if it is
                // missing, then only the non-null fields are copied.
                if (oldContact.name == null)
                {
                    oldContact.name = new Contact.Name();
                }
                if (newContact.name._id != null)
                {
                    oldContact.name._id = newContact.name._id;
                }
                if (newContact.name.value != null)
                {
                    oldContact.name.value = newContact.name.value;
                }
            }
            if (newContact.note != null)
            {
                if (oldContact.note == null)
                {
                    oldContact.note = new Contact.Note();
                }
                if (newContact.note._id != null)
                {
                    oldContact.note._id = newContact.note._id;
                }
                if (newContact.note.value != null)
                {
                    oldContact.note.value = newContact.note.value;
                }
            }
            if (newContact.nickname != null)
            {
                if (oldContact.nickname == null)
                {
                    oldContact.nickname = new Contact.NickName();
                }
                if (newContact.nickname._id != null)
                {
                    oldContact.nickname._id = newContact.nickname._id;
                }
                if (newContact.nickname.name != null)
                {
                    oldContact.nickname.name = newContact.nickname.name;
                }
                if (newContact.nickname.label != null)
                {
                    oldContact.nickname.label = newContact.nickname.label;
                }
                // Unlike the other nickname fields, type is copied unconditionally, so an incoming
                // nickname always sets the type.
                oldContact.nickname.type = newContact.nickname.type;
            }
            // Rule shared by every detail list below. Each incoming entry is matched to a cached
            // entry by _id. On a match, only supplied fields are copied (non-null, and type other
            // than -1). With no match, the incoming object itself is appended. Example: cached
            // addresses ids {"1","2"}, incoming {"2","5"} → entry 2 is merged and entry 5 is
            // added, giving three entries.
            if (newContact.addresses != null && newContact.addresses.Count > 0)
            {
                foreach (Contact.Address a in newContact.addresses)
                {
                    bool isNew = true;
                    if (oldContact.addresses != null)
                    {
                        foreach (Contact.Address oldA in oldContact.addresses)
                        {
                            if (a._id == oldA._id)
                            {
                                if (a.addr != null)
                                {
                                    oldA.addr = a.addr;
                                }
                                if (a.type != -1)
                                {
                                    oldA.type = a.type;
                                }
                                if (a.label != null)
                                {
                                    oldA.label = a.label;
                                }
                                isNew = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The missing list is created here, and because isNew is still true, the
                        // current entry is appended to it just below.
                        oldContact.addresses = new List<Contact.Address>();
                    }

                    if (isNew)
                    {
                        oldContact.addresses.Add(a);
                    }
                }
            }
            // Companies follow the same id-matched merge, with name, type and label as the
            // mergeable fields.
            if (newContact.companies != null && newContact.companies.Count > 0)
            {
                foreach (Contact.Company o in newContact.companies)
                {
                    bool isNew = true;
                    if (oldContact.companies != null)
                    {
                        foreach (Contact.Company oldO in oldContact.companies)
                        {
                            if (o._id == oldO._id)
                            {
                                if (o.name != null)
                                {
                                    oldO.name = o.name;
                                }
                                if (o.type != -1)
                                {
                                    oldO.type = o.type;
                                }
                                if (o.label != null)
                                {
                                    oldO.label = o.label;
                                }
                                isNew = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        oldContact.companies = new List<Contact.Company>();
                    }

                    if (isNew)
                    {
                        oldContact.companies.Add(o);
                    }
                }
            }
            // Emails follow the same merge pattern. primary_email_id is not changed here; it is
            // only set through the person fields.
            if (newContact.emails != null && newContact.emails.Count > 0)
            {
                foreach (Contact.Email e in newContact.emails)
                {
                    bool isNew = true;
                    if (oldContact.emails != null)
                    {
                        foreach (Contact.Email oldE in oldContact.emails)
                        {
                            if (e._id == oldE._id)
                            {
                                if (e.address != null)
                                {
                                    oldE.address = e.address;
                                }
                                if (e.type != -1)
                                {
                                    oldE.type = e.type;
                                }
                                if (e.label != null)
                                {
                                    oldE.label = e.label;
                                }
                                isNew = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        oldContact.emails = new List<Contact.Email>();
                    }

                    if (isNew)
                    {
                        oldContact.emails.Add(e);
                    }
                }
            }
            // Group memberships merge by membership _id. personID and group_id are copied when
            // supplied; there is no type field to check.
            if (newContact.groupsMember != null && newContact.groupsMember.Count > 0)
            {
                foreach (Contact.GroupMember groupMember in newContact.groupsMember)
                {
                    bool isNew = true;
                    if (oldContact.groupsMember != null)
                    {
                        foreach (Contact.GroupMember oldGroupMember in oldContact.groupsMember)
                        {
                            if (groupMember._id == oldGroupMember._id)
                            {
                                if (groupMember.personID != null)
                                {
                                    oldGroupMember.personID = groupMember.personID;
                                }
                                if (groupMember.group_id != null)
                                {
                                    oldGroupMember.group_id = groupMember.group_id;
                                }
                                isNew = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        oldContact.groupsMember = new List<Contact.GroupMember>();
                    }
                    if (isNew)
                    {
                        oldContact.groupsMember.Add(groupMember);
                    }
                }
            }
            if (newContact.ims != null && newContact.ims.Count > 0)
            {
                // Instant-message entries also merge aux, so four fields can change on a match.
                foreach (Contact.InstanceMessage i in newContact.ims)
                {
                    bool isNew = true;
                    if (oldContact.ims != null)
                    {
                        foreach (Contact.InstanceMessage oldI in oldContact.ims)
                        {
                            if (i._id == oldI._id)
                            {
                                if (i.msg != null)
                                {
                                    oldI.msg = i.msg;
                                }
                                if (i.type != -1)
                                {
                                    oldI.type = i.type;
                                }
                                if (i.aux != null)
                                {
                                    oldI.aux = i.aux;
                                }
                                if (i.label != null)
                                {
                                    oldI.label = i.label;
                                }
                                isNew = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        oldContact.ims = new List<Contact.InstanceMessage>();
                    }

                    if (isNew)
                    {
                        oldContact.ims.Add(i);
                    }
                }
            }
            if (newContact.phones != null && newContact.phones.Count > 0)
            {
                // Only for the cupcake and donut API levels: if the cached person has no primary
                // phone yet, the first incoming phone's id becomes primary. Example:
                // primary_phone_id null, incoming phones ids {"7","9"} → primary becomes "7". This
                // happens before the merge loop, even when "7" is already cached.
                if ((apiLevel == CoreUtils.Consts.AndroidOS.APILevel.cupcake
                   || apiLevel == CoreUtils.Consts.AndroidOS.APILevel.donut))
                {
                    if (oldContact.person != null && oldContact.person.primary_phone_id == null)
                        oldContact.person.primary_phone_id = newContact.phones[0]._id;
                }
                foreach (Contact.Phone i in newContact.phones)
                {
                    bool isNew = true;
                    if (oldContact.phones != null)
                    {
                        foreach (Contact.Phone oldI in oldContact.phones)
                        {
                            if (i._id == oldI._id)
                            {
                                if (i.number != null)
                                {
                                    oldI.number = i.number;
                                }
                                if (i.type != -1)
                                {
                                    oldI.type = i.type;
                                }
                                if (i.label != null)
                                {
                                    oldI.label = i.label;
                                }
                                isNew = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        oldContact.phones = new List<Contact.Phone>();
                    }

                    if (isNew)
                    {
                        oldContact.phones.Add(i);
                    }
                }
            }
            // Photos merge data and path only. An unmatched photo is appended as the same object
            // newContact holds.
            if (newContact.photos != null && newContact.photos.Count > 0)
            {
                foreach (Contact.Photo p in newContact.photos)
                {
                    bool isNew = true;
                    if (oldContact.photos != null)
                    {
                        foreach (Contact.Photo oldP in oldContact.photos)
                        {
                            if (p._id == oldP._id)
                            {
                                if (p.data != null)
                                {
                                    oldP.data = p.data;
                                }
                                if (p.path != null)
                                {
                                    oldP.path = p.path;
                                }
                                isNew = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        oldContact.photos = new List<Contact.Photo>();
                    }

                    if (isNew)
                    {
                        oldContact.photos.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches a new membership to the first contact whose person._id equals the membership's
        /// personID. The membership list is created if it is missing. No duplicate check is made,
        /// so adding the same membership twice stores it twice.
        /// </summary>
        public void InsertGroupMembertoCacheContacts(Contact.GroupMember newContactGroupMember)
        {
            if (contactsList != null && newContactGroupMember != null)
            {
                for (int i = 0; i < contactsList.Count; i++)
                {
                    if (contactsList[i] != null && contactsList[i].person != null
                        && newContactGroupMember != null && contactsList[i].person._id == newContactGroupMember.personID)
                    {
                        if (contactsList[i].groupsMember == null)
                        {
                            contactsList[i].groupsMember = new List<Contact.GroupMember>();
                        }
                        lock (lockObj)
                        {
                            contactsList[i].groupsMember.Add(newContactGroupMember);
                        }
                        // The callback fires only when a contact was found. An unknown personID is
                        // dropped silently.
                        base.CallbackEvent(null);
                        break;
                    }
                }
            }
            else
            {
                // Logged only when the cache or the argument is null, not when no contact matches.
                LogEx.ERROR("[Cache]", "UpdateCacheContacts(ref List<Contact> contactsList, List<Contact.GroupMember> newContactGroupMember) ERROR in AllContactQueryAdapter!");
            }
        }
        /// <summary>
        /// Update the Old Group(update some params the newGroup contain value of.)
        /// </summary>
        public void UpdateCacheGroups(Group newGroup)
        {
            // Finds the group by _id and merges into it. When nothing matches, or either side is
            // null, nothing is logged and no callback fires.
            if (groupsList != null && newGroup != null)
            {
                for (int i = 0; i < groupsList.Count; i++)
                {
                    Group oldGroup = groupsList[i];
                    if (oldGroup != null && oldGroup._id == newGroup._id)
                    {
                        lock (lockObj)
                        {
                            UpdateOneGroup(ref oldGroup, newGroup);
                        }
                        base.CallbackEvent(null);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Update the Old Group(update some params the newGroup contain value of.)
        /// </summary>
        private void UpdateOneGroup(ref Group oldGroup, Group newGroup)
        {
            // Same "null means keep" rule as the contact merge, applied to the five group fields.
            // Both arguments are checked for null, so this call cannot fail on a missing group.
            if (newGroup != null && oldGroup != null)
            {
                if (newGroup.account_name != null)
                    oldGroup.account_name = newGroup.account_name;
                if (newGroup.account_type != null)
                    oldGroup.account_type = newGroup.account_type;
                if (newGroup.name != null)
                    oldGroup.name = newGroup.name;
                if (newGroup.should_sync != null)
                    oldGroup.should_sync = newGroup.should_sync;
                if (newGroup.system_id != null)
                    oldGroup.system_id = newGroup.system_id;
            }
        }
        /// <summary>
        /// Add the new contact in CacheContactList.
        /// </summary>
        public string InsertCacheContacts(Contact newContact)
        {
            // The new contact's person id, or null if it has no person. It doubles as the return
            // value and the duplicate key.
            string contactId = null;
            if (newContact != null && newContact.person != null)
                contactId = newContact.person._id;
            // With a non-empty cache, the contact is placed by name. A null or empty cache is
            // replaced with a new list holding only this contact.
            if (contactsList != null && contactsList.Count > 0)
            {
                if (newContact != null && newContact.name != null)
                {
                    // The Hashtable is used as a set of cached person ids. The ContainsKey check
                    // before Add keeps duplicate ids already in the cache from throwing.
                    Hashtable cachedIds = new Hashtable();
                    foreach (Contact contact in contactsList)
                    {
                        if (contact != null && contact.person != null && !cachedIds.ContainsKey(contact.person._id))
                        {
                            cachedIds.Add(contact.person._id, null);
                        }
                    }
                    // If the id is already cached, nothing is inserted and no callback fires. The
                    // caller still gets the id back, as on a real insert.
                    if (contactId != null && cachedIds.ContainsKey(contactId))
                    {
                        return contactId;
                    }
                    bool isInserted = false;
                    // Sorted insert. Find the first cached contact with a name, then step forward
                    // while the cached name compares as -1 against the new one, and insert there.
                    // Example: "Alice","Carol" with new "Bob" → Alice compares -1, so i becomes 1;
                    // Carol does not, so Bob goes in at 1. A contact with no name stops the walk
                    // early.
                    for (int i = 0; i < contactsList.Count; i++)
                    {
                        if (newContact.name != null && contactsList[i].name != null && contactsList[i].name.value != null)
                        {
                            while (i < contactsList.Count && contactsList[i].name != null
                                    && contactsList[i].name.value != null && contactsList[i].name.value.CompareTo(newContact.name.value) == -1)
                            {
                                i++;
                            }
                            lock (lockObj)
                            {
                                isInserted = true;
                                contactsList.Insert(i, newContact);
                            }
                            break;
                        }
                    }
                    // No cached contact had a name, so the contact goes at the end.
                    if (!isInserted)
                    {
                        lock (lockObj)
                        {
                            contactsList.Add(newContact);
                        }
                    }
                    cachedIds.Clear();
                    cachedIds = null;
                }
                else
                {
                    // A contact without a name skips both the duplicate check and the ordering and
                    // is simply appended.
                    contactsList.Add(newContact);
                }
            }
            else
            {
                // A missing or empty cache is replaced by a new list that holds only this contact.
                contactsList = new List<Contact>();
                contactsList.Add(newContact);
            }
            // Reached on every path except the duplicate-id return.
            base.CallbackEvent(null);
            return contactId;
        }


        /// <summary>
        /// Add the new group in CacheContactList.
        /// </summary>
        public void InsertCacheGroups(Group newGroup)
        {
            // Appends the group with no duplicate or null check, creating the list first if
            // needed.
            if (groupsList != null)
            {
                lock (lockObj)
                {
                    groupsList.Add(newGroup);
                }
            }
            else
            {
                lock (lockObj)
                {
                    groupsList = new List<Group>();
                    groupsList.Add(newGroup);
                }
            }
            base.CallbackEvent(null);
        }
        /// <summary>
        /// Delete element in list.
        /// </summary>
        public void DeleteCacheContacts(string mimeType, string[] ids, CoreUtils.Consts.AndroidOS.APILevel apiLevel)
        {
            // Deletes each id in turn and raises one callback after the batch. A null array does
            // nothing and raises no callback.
            if (ids != null)
            {
                foreach (string id in ids)
                {
                    InternalDeleteCacheContacts(mimeType, id, apiLevel);
                }
                base.CallbackEvent(null);
            }
        }

        /// <summary>
        /// Delete element in list.
        /// </summary>
        public void DeleteCacheContacts(string mimeType, string id, CoreUtils.Consts.AndroidOS.APILevel apiLevel)
        {
            // Single-id variant. It always raises the callback, even when nothing matched.
            InternalDeleteCacheContacts(mimeType, id, apiLevel);
            base.CallbackEvent(null);
        }

        /// <summary>
        /// Delete element in lis.
        /// </summary>
        private void InternalDeleteCacheContacts(string mimeType, string id, CoreUtils.Consts.AndroidOS.APILevel apiLevel)
        {
            // "Invalid" is a sentinel mime type that turns the delete into a no-op.
            if (mimeType == "Invalid")
            {
                return;
            }
            if (contactsList != null)
            {
                // Scans contacts and stops after the first deletion that sets isDelete. A null id
                // with a detail mime type never sets isDelete, so that case clears the detail list
                // on every contact.
                for (int i = 0; i < contactsList.Count; i++)
                {
                    Contact oldContact = contactsList[i];
                    bool isDelete = false;
                    // The mime type selects which part of a contact the id refers to. The strings
                    // are Android contacts content types, and the two people types both mean the
                    // whole contact.
                    switch (mimeType)
                    {
                        case "content://contacts/people":
                        case "vnd.android.cursor.item/raw_contact":
                            if (oldContact.person != null)
                            {
                                // A null id with a people mime type drops the whole contact cache.
                                // isDelete then ends the loop before contactsList.Count is read
                                // again.
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        contactsList = null;
                                    }
                                    isDelete = true;
                                }
                                else if (oldContact.person._id == id)
                                {
                                    lock (lockObj)
                                    {
                                        contactsList.Remove(oldContact);
                                    }
                                    isDelete = true;
                                }
                            }
                            break;
                        case "vnd.android.cursor.item/organization":
                            // Organizations are removed from a contact's companies by _id. A null
                            // id clears the list for every contact.
                            if (oldContact.companies != null)
                            {
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        oldContact.companies = null;
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < oldContact.companies.Count; j++)
                                    {
                                        if (oldContact.companies[j]._id == id)
                                        {
                                            lock (lockObj)
                                            {
                                                oldContact.companies.Remove(oldContact.companies[j]);
                                            }
                                            isDelete = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case "vnd.android.cursor.item/phone_v2":
                            if (oldContact.phones != null)
                            {
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        oldContact.phones = null;
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < oldContact.phones.Count; j++)
                                    {

                                        if (oldContact.phones[j]._id == id)
                                        {
                                            lock (lockObj)
                                            {
                                                oldContact.phones.Remove(oldContact.phones[j]);
                                            }
                                            isDelete = true;
                                            break;
                                        }
                                    }
                                    // After a phone id delete, the primary phone is kept
                                    // consistent. An empty list clears primary_phone_id. On
                                    // cupcake or donut, if the deleted phone was primary, the
                                    // first remaining phone takes over. Example: phones {"3","4"},
                                    // primary "3", delete "3" → primary becomes "4". This check
                                    // runs for every contact scanned that has a phone list, not
                                    // only the one that changed.
                                    if (oldContact.phones.Count == 0)
                                    {
                                        oldContact.person.primary_phone_id = null;
                                    }
                                    else if ((apiLevel == CoreUtils.Consts.AndroidOS.APILevel.cupcake || apiLevel == CoreUtils.Consts.AndroidOS.APILevel.donut)
                                        && oldContact.person.primary_phone_id == id && oldContact.phones.Count > 0)
                                    {
                                        lock (lockObj)
                                        {
                                            //set first one as primary.
                                            oldContact.person.primary_phone_id = oldContact.phones[0]._id;
                                        }
                                    }
                                }
                            }
                            break;
                        case "vnd.android.cursor.item/postal-address_v2":
                            // Postal addresses are removed by _id, with the same rules as
                            // organizations.
                            if (oldContact.addresses != null)
                            {
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        oldContact.addresses = null;
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < oldContact.addresses.Count; j++)
                                    {
                                        if (oldContact.addresses[j]._id == id)
                                        {
                                            lock (lockObj)
                                            {
                                                oldContact.addresses.Remove(oldContact.addresses[j]);
                                            }
                                            isDelete = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case "vnd.android.cursor.item/email_v2":
                            if (oldContact.emails != null)
                            {
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        oldContact.emails = null;
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < oldContact.emails.Count; j++)
                                    {
                                        if (oldContact.emails[j]._id == id)
                                        {
                                            lock (lockObj)
                                            {
                                                oldContact.emails.Remove(oldContact.emails[j]);
                                            }
                                            isDelete = true;
                                            break;
                                        }
                                    }
                                    // Once a contact has no emails, primary_email_id is cleared as
                                    // well. Unlike phones, no new primary is chosen when other
                                    // emails remain.
                                    if (oldContact.emails.Count == 0)
                                    {
                                        oldContact.person.primary_email_id = null;
                                    }
                                }
                            }
                            break;
                        case "vnd.android.cursor.item/im":
                            // Instant-message entries, photos and group memberships below follow
                            // the same rule: remove by _id, or clear on every contact when the id
                            // is null.
                            if (oldContact.ims != null)
                            {
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        oldContact.ims = null;
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < oldContact.ims.Count; j++)
                                    {
                                        if (oldContact.ims[j]._id == id)
                                        {
                                            lock (lockObj)
                                            {
                                                oldContact.ims.Remove(oldContact.ims[j]);
                                            }
                                            isDelete = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case "vnd.android.cursor.item/photo":
                            if (oldContact.photos != null)
                            {
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        oldContact.photos = null;
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < oldContact.photos.Count; j++)
                                    {
                                        if (oldContact.photos[j]._id == id)
                                        {
                                            lock (lockObj)
                                            {
                                                oldContact.photos.Remove(oldContact.photos[j]);
                                            }
                                            isDelete = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case "vnd.android.cursor.item/group_membership":
                            if (oldContact.groupsMember != null)
                            {
                                if (id == null)
                                {
                                    lock (lockObj)
                                    {
                                        oldContact.groupsMember = null;
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < oldContact.groupsMember.Count; j++)
                                    {
                                        if (oldContact.groupsMember[j]._id == id)
                                        {
                                            lock (lockObj)
                                            {
                                                oldContact.groupsMember.Remove(oldContact.groupsMember[j]);
                                            }
                                            isDelete = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    // Only a removed entry ends the scan. A contact where nothing matched lets the
                    // next contact be checked.
                    if (isDelete)
                    {
                        break;
                    }
                }
            }
            // Groups are handled after the contact scan and only for the group mime type. A null
            // id drops the whole group cache.
            if (groupsList != null)
            {
                if (mimeType == "vnd.android.cursor.item/group")
                {
                    if (id == null)
                    {
                        lock (lockObj)
                        {
                            groupsList = null;
                        }
                        return;
                    }
                    // Removes every group whose _id equals the given id.
                    for (int i = 0; i < groupsList.Count; i++)
                    {
                        if (groupsList[i]._id == id)
                        {
                            lock (lockObj)
                            {
                                groupsList.Remove(groupsList[i]);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replace the existing contactsList and groupsList with the newContactsList and newGroupsList.
        /// </summary>
        public void ReplaceExistList(List<Contact> newContactsList, List<Group> newGroupsList
            , List<ContactAccount> newContactAccountsList, List<Contact.Ringtone> ringtones)
        {
            // Swaps in all four lists as one locked step, so a reader holding the same lock never
            // sees a mix of old and new lists. The lists are stored by reference, not copied.
            lock (lockObj)
            {
                contactsList = newContactsList;
                groupsList = newGroupsList;
                contactAcountsList = newContactAccountsList;
                mRingtoneList = ringtones;
                // A null ringtone list also clears the internal subset. Otherwise the subset is
                // rebuilt from scratch, reusing the existing list object.
                if (mRingtoneList == null)
                {
                    mRingtoneInternalList = null;
                }
                else
                {
                    if (mRingtoneInternalList == null)
                    {
                        mRingtoneInternalList = new List<Contact.Ringtone>();
                    }
                    mRingtoneInternalList.Clear();
                    // Example: three ringtones, one of them with isInternal set → the internal
                    // list ends up with that one ringtone.
                    foreach (Contact.Ringtone ringtone in ringtones)
                    {
                        if (ringtone.isInternal)
                        {
                            mRingtoneInternalList.Add(ringtone);
                        }
                    }
                }
            }
            base.CallbackEvent(null);
        }
        /// <summary>
        /// Appends each non-null argument to its cached list under one lock, creating any missing
        /// lists. Null arguments leave their list untouched. Nothing is checked for duplicates, so
        /// loading the same batch twice doubles the entries.
        /// </summary>
        public void InsertBatchContacts(List<Contact> newContacts, List<Group> newGroups
            , List<ContactAccount> newAccounts, List<Contact.Ringtone> ringtones)
        {
            lock (lockObj)
            {
                if (newContacts != null)
                {
                    if (contactsList == null)
                        contactsList = new List<Contact>();
                    contactsList.AddRange(newContacts);
                }
                if (newGroups != null)
                {
                    if (groupsList == null)
                        groupsList = new List<Group>();
                    groupsList.AddRange(newGroups);
                }
                if (newAccounts != null)
                {
                    if (contactAcountsList == null)
                    {
                        contactAcountsList = new List<ContactAccount>();

                    }
                    contactAcountsList.AddRange(newAccounts);
                }

                if (ringtones != null)
                {
                    if (mRingtoneList == null)
                    {
                        mRingtoneList = new List<Contact.Ringtone>();
                    }
                    mRingtoneList.AddRange(ringtones);
                    // Only the internal ringtones from this batch are added. Earlier entries in
                    // the subset stay, so the subset keeps matching the full list as batches
                    // accumulate.
                    if (mRingtoneInternalList == null)
                    {
                        mRingtoneInternalList = new List<Contact.Ringtone>();
                    }
                    foreach (Contact.Ringtone ringtone in ringtones)
                    {
                        if (ringtone.isInternal)
                        {
                            mRingtoneInternalList.Add(ringtone);
                        }
                    }
                }
            }
            // One callback per batch, raised even when every argument was null.
            base.CallbackEvent(null);
        }

        /// <summary>
        /// Returns the live list, not a copy. It may be null, and it changes as later inserts and
        /// replaces happen.
        /// </summary>
        public List<PCSuitLibary.DataStruct.Contact.Ringtone> GetRingtoneList()
        {
            return this.mRingtoneList;
        }

        /// <summary>
        /// The live internal subset. It is null until ringtones have been supplied.
        /// </summary>
        public List<PCSuitLibary.DataStruct.Contact.Ringtone> GetRingtoneInternalList()
        {
            return this.mRingtoneInternalList;
        }

        /// <summary>
        /// Returns the cached list itself. Callers that enumerate it while other threads mutate it
        /// can hold GetLockObject's object to serialize with the locked changes.
        /// </summary>
        public List<Contact> GetContactsList()
        {
            return this.contactsList;
        }
        /// <summary>
        /// Live group list, or null if none has been loaded or all groups were deleted.
        /// </summary>
        public List<Group> GetGroupsList()
        {
            return this.groupsList;
        }

        /// <summary>
        /// Live account list. It is only set by replace and batch insert.
        /// </summary>
        public List<ContactAccount> GetContactAccountsList()
        {
            return this.contactAcountsList;
        }

        #endregion
    }
}
