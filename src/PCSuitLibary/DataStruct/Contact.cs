/*
 * Holds one address-book contact as public fields and nested record types, and decides whether two
 * contacts carry the same data. Contact.ValueEquals first asks IsValueNullOrEmpty whether each
 * side holds anything. It then hands each part to the nested type's static ValueEquals, where list
 * overloads compare entries by position and item overloads compare fields. Each nested
 * IsValueEmptyOrNull except Name's and Note's compares the item against a newly constructed
 * instance, so default field values define emptiness. The isCheckId flag passes through every call
 * and decides whether _id values count; CleanContactsInfoId sets those _id values to null in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CoreUtils.Common;

namespace PCSuitLibary.DataStruct
{
    /// <summary>
    /// Every field is public and may be null. The static helpers treat a null list, a zero-length
    /// list and a list of only empty items as carrying no data when judging emptiness. nickname and
    /// ringtone play no part in ValueEquals or IsValueNullOrEmpty.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Any non-null raw_id makes the contact non-empty even when nothing else is set.
        /// ValueEquals compares it only when isCheckId is true.
        /// </summary>
        public string raw_id;
        public Person person;
        public Ringtone ringtone;
        public Name name;
        public Note note;
        public NickName nickname;
        /// <summary>
        /// The list fields are compared by index, so the same entries in a different order make two
        /// contacts unequal.
        /// </summary>
        public List<Company> companies;
        public List<Phone> phones;
        public List<Email> emails;
        public List<Address> addresses;
        public List<InstanceMessage> ims;
        public List<Photo> photos;
        public List<GroupMember> groupsMember;

        /// <summary>
        /// Returns true when both contacts are null or empty, or when they match in every compared
        /// part. A null contact equals a non-null one only when that one is empty. The nested
        /// comparisons run in a fixed order, and the first mismatch returns false.
        /// </summary>
        public static bool ValueEquals(Contact itemA, Contact itemB, bool isCheckId)
        {
            if (itemA != null && itemB != null)
            {
                bool contactEmptyA = IsValueNullOrEmpty(itemA, isCheckId);
                bool contactEmptyB = IsValueNullOrEmpty(itemB, isCheckId);
                // Two empty contacts are equal even when their lists differ in shape. Example with
                // isCheckId false: one side has a null phones list, the other a list holding one
                // Phone with null number and label and type 0. The Phone list comparison alone
                // would return false here, because null against a count of 1 fails.
                if (contactEmptyA && contactEmptyB)
                {
                    return true;
                }
                // This point is reached only when at least one side holds data. With isCheckId
                // false, raw_id is ignored, so contacts that differ only in raw_id compare equal.
                if (isCheckId && (itemA.raw_id != itemB.raw_id))
                    return false;
                if (!Address.ValueEquals(itemA.addresses, itemB.addresses, isCheckId))
                    return false;
                if (!Company.ValueEquals(itemA.companies, itemB.companies, isCheckId))
                    return false;
                if (!Email.ValueEquals(itemA.emails, itemB.emails, isCheckId))
                    return false;
                if (!GroupMember.ValueEquals(itemA.groupsMember, itemB.groupsMember, isCheckId))
                    return false;
                if (!InstanceMessage.ValueEquals(itemA.ims, itemB.ims, isCheckId))
                    return false;
                // Name, Note and Person take single objects rather than lists. Their ValueEquals
                // treat null on one side as equal to an empty object on the other.
                if (!Name.ValueEquals(itemA.name, itemB.name, isCheckId))
                    return false;
                if (!Note.ValueEquals(itemA.note, itemB.note, isCheckId))
                    return false;
                if (!Person.ValueEquals(itemA.person, itemB.person, isCheckId))
                    return false;
                if (!Phone.ValueEquals(itemA.phones, itemB.phones, isCheckId))
                    return false;
                if (!Photo.ValueEquals(itemA.photos, itemB.photos, isCheckId))
                    return false;
                // All compared parts matched; nickname and ringtone were never examined.
                return true;
            }
            else if (itemA == null && itemB == null)
            {
                return true;
            }
            else if (itemA != null)
            {
                // itemB is null: the two are equal only when itemA holds nothing.
                bool contactEmptyA = IsValueNullOrEmpty(itemA, isCheckId);
                if (contactEmptyA)
                {
                    return true;
                }
                return false;
            }
            else
            {
                // itemA is null: the two are equal only when itemB holds nothing.
                bool contactEmptyB = IsValueNullOrEmpty(itemB, isCheckId);
                if (contactEmptyB)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false at the first compared part that holds data. Null lists are skipped, and
        /// each list item is judged by its own type's IsValueEmptyOrNull, so a list holding only
        /// empty entries counts as empty. isCheckId decides whether nested _id values count as
        /// data.
        /// </summary>
        public static bool IsValueNullOrEmpty(Contact contact, bool isCheckId)
        {
            if (contact == null)
            {
                return true;
            }
            // raw_id counts as data whatever isCheckId is, unlike the nested _id values.
            if (contact.raw_id != null)
                return false;
            if (contact.addresses != null)
                foreach (Address im in contact.addresses)
                {
                    if (!Address.IsValueEmptyOrNull(im, isCheckId))
                        return false;
                }
            if (contact.companies != null)
                foreach (Company im in contact.companies)
                {
                    if (!Company.IsValueEmptyOrNull(im, isCheckId))
                        return false;
                }
            if (contact.emails != null)
                foreach (Email im in contact.emails)
                {
                    if (!Email.IsValueEmptyOrNull(im, isCheckId))
                        return false;
                }
            if (contact.groupsMember != null)
                foreach (GroupMember im in contact.groupsMember)
                {
                    if (!GroupMember.IsValueEmptyOrNull(im, isCheckId))
                        return false;
                }
            if (contact.ims != null)
                foreach (InstanceMessage im in contact.ims)
                {
                    if(!InstanceMessage.IsValueEmptyOrNull(im,isCheckId))
                        return false;
                }
            // The Name, Note and Person helpers return true for null, so no null guard is needed
            // here. With isCheckId true, a Name or Note holding only an _id makes the contact
            // non-empty.
            if (!Name.IsValueEmptyOrNull(contact.name, isCheckId))
                return false;
            if (!Note.IsValueEmptyOrNull(contact.note, isCheckId))
                return false;
            if (!Person.IsValueEmptyOrNull(contact.person, isCheckId))
                return false;
            if (contact.phones != null)
                foreach (Phone im in contact.phones)
                {
                    if (!Phone.IsValueEmptyOrNull(im, isCheckId))
                        return false;
                }
            if (contact.photos != null)
                foreach (Photo im in contact.photos)
                {
                    if (!Photo.IsValueEmptyOrNull(im, isCheckId))
                        return false;
                }
            return true;
        }

        /// <summary>
        /// Sets person and the seven list fields to null. raw_id, ringtone, name, note and nickname
        /// keep their values, so IsValueNullOrEmpty can still return false after Clear when raw_id,
        /// name or note holds data.
        /// </summary>
        public void Clear()
        {
            person = null;
            companies = null;
            phones = null;
            emails = null;
            addresses = null;
            ims = null;
            photos = null;
            groupsMember = null;
        }

        /// <summary>
        /// Sets _id to null in place on every nested item, skipping null list entries, and includes
        /// nickname although equality ignores it. raw_id and ringtone are left as they are, and a
        /// null contact is a no-op. An exception is caught and logged through LogEx.TRACE with its
        /// message and stack trace, so the contact may be left partly cleaned.
        /// </summary>
        public static void CleanContactsInfoId(ref Contact contact)
        {
            try
            {
                if (contact != null)
                {
                    if (contact.addresses != null)
                        foreach (Address im in contact.addresses)
                        {
                            if(im!=null)
                                im._id = null;
                        }
                    if (contact.companies != null)
                        foreach (Company im in contact.companies)
                        {
                            if (im != null)
                                im._id = null;
                        }
                    if (contact.emails != null)
                        foreach (Email im in contact.emails)
                        {
                            if (im != null)
                                im._id = null;
                        }
                    if (contact.groupsMember != null)
                        foreach (GroupMember im in contact.groupsMember)
                        {
                            if (im != null)
                                im._id = null;
                        }
                    if (contact.ims != null)
                        foreach (InstanceMessage im in contact.ims)
                        {
                            if (im != null)
                                im._id = null;
                        }
                    if (contact.name != null)
                        contact.name._id = null;
                    if (contact.nickname != null)
                        contact.nickname._id = null;
                    if (contact.note != null)
                        contact.note._id = null;
                    if (contact.person != null)
                        contact.person._id = null;
                    if (contact.phones != null)
                        foreach (Phone im in contact.phones)
                        {
                            if (im != null)
                                im._id = null;
                        }
                    if (contact.photos != null)
                        foreach (Photo im in contact.photos)
                        {
                            if (im != null)
                                im._id = null;
                        }
                }
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Contact]", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Plain data holder with no comparison or emptiness helpers; the equality, emptiness and
        /// id-cleaning code in Contact does not read it.
        /// </summary>
        public class Ringtone
        {
            public string contact_id;
            public string uri_id;
            public string title;
            public string displayName;
            public string ringtone_id;
            public bool isInternal;
        }

        /// <summary>
        /// Account-level values held as strings. Which of them ValueEquals compares depends on
        /// isCheckId and on whether one side is null.
        /// </summary>
        public class Person : IDAttribute
        {
            public string starred;
            public string times_contacted;
            public string primary_phone_id;
            public string primary_email_id;
            public string account_name;
            public string account_type;
            /// <summary>
            /// Tries six cases in turn and returns false when none holds. A null side matches an
            /// object whose checked fields are all null. With isCheckId that means all seven
            /// fields, including _id and both primary ids; without it, only starred,
            /// times_contacted, account_name and account_type. When both sides are non-null and
            /// isCheckId is false, only starred, account_name and account_type are compared.
            /// </summary>
            public static bool ValueEquals(Person itemA, Person itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (isCheckId && itemA == null && itemB != null &&
                    itemB.starred == null && itemB._id == null &&
                    itemB.times_contacted == null && itemB.primary_phone_id == null &&
                    itemB.primary_email_id == null &&
                    itemB.account_name == null && itemB.account_type == null)
                {
                    return true;
                }
                if (!isCheckId && itemA == null && itemB != null &&
                    itemB.starred == null &&
                    itemB.times_contacted == null &&
                    itemB.account_name == null && itemB.account_type == null)
                {
                    return true;
                }

                if (isCheckId && itemB == null && itemA != null &&
                    itemA.starred == null && itemA._id == null &&
                    itemA.times_contacted == null && itemA.primary_phone_id == null &&
                    itemA.primary_email_id == null &&
                    itemA.account_name == null && itemA.account_type == null)
                {
                    return true;
                }
                if (!isCheckId && itemB == null && itemA != null &&
                    itemA.starred == null &&
                    itemA.times_contacted == null &&
                    itemA.account_name == null && itemA.account_type == null)
                {
                    return true;
                }

                if (isCheckId && itemA != null && itemB != null &&
                    itemA._id == itemB._id &&
                    itemA.starred == itemB.starred &&
                    itemA.times_contacted == itemB.times_contacted &&
                    itemA.primary_phone_id == itemB.primary_phone_id &&
                    itemA.primary_email_id == itemB.primary_email_id &&
                    itemA.account_name == itemB.account_name &&
                    itemA.account_type == itemB.account_type
                    )
                {
                    return true;
                }
                // Example with isCheckId false: A has starred "1" and times_contacted "5", and B
                // has starred "1" and times_contacted null. The earlier branches fail, and this
                // one matches on starred, account_name and account_type, so it returns true.
                if (!isCheckId && itemA != null && itemB != null &&
                    itemA.starred == itemB.starred &&
                    itemA.account_name == itemB.account_name &&
                    itemA.account_type == itemB.account_type
                    )
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares the item against a new Person through the both-non-null branches of
            /// ValueEquals. With isCheckId false, only starred, account_name and account_type must
            /// be null, so a Person carrying just times_contacted or primary_phone_id counts as
            /// empty. With isCheckId, every field, including _id, must match the new instance.
            /// </summary>
            public static bool IsValueEmptyOrNull(Person item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                Person itemEmpty = new Person();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }

        /// <summary>
        /// type holds an int rather than the Type enum; the enum gives the expected values CUSTOM
        /// 0, WORK 1 and OTHER 2.
        /// </summary>
        public class Company : IDAttribute
        {
            public string name;
            public int type;

            public enum Type : int
            {
                CUSTOM,
                WORK,
                OTHER
            }

            public string label;

            /// <summary>
            /// A null list equals a null or zero-length list. Otherwise both lists need the same
            /// count and must match pair by pair at each index, so order matters. Example: [WORK
            /// "A", WORK "B"] against [WORK "B", WORK "A"] returns false at index 0.
            /// </summary>
            public static bool ValueEquals(List<Company> itemA, List<Company> itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                // Only a zero count is accepted against null, so a list holding even one empty
                // Company is unequal to a null list.
                if (itemA == null && itemB != null && itemB.Count == 0)
                {
                    return true;
                }
                if (itemB == null && itemA != null && itemA.Count == 0)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                // Counts must match before any item is examined, so lists of 2 and 3 entries
                // return false without any item being compared.
                if (itemA.Count == itemB.Count)
                {
                    for (int i = 0; i < itemA.Count; i++)
                    {
                        if (!Company.ValueEquals(itemA[i], itemB[i], isCheckId))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Unlike the Person, Name and Note comparisons, a null item never equals a non-null
            /// one here, even an empty one. Both branches compare name, type and label, and
            /// isCheckId adds _id.
            /// </summary>
            public static bool ValueEquals(Company itemA, Company itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (isCheckId && itemA._id == itemB._id && itemA.name == itemB.name && itemA.type == itemB.type && itemA.label == itemB.label)
                {
                    return true;
                }
                if (!isCheckId && itemA.name == itemB.name && itemA.type == itemB.type && itemA.label == itemB.label)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Empty means equal to a new Company, whose type is 0. So a Company whose only set
            /// field is type WORK (1) is not empty. One with type CUSTOM (0) and null name and
            /// label is empty when isCheckId is false.
            /// </summary>
            public static bool IsValueEmptyOrNull(Company item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                Company itemEmpty = new Company();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }

        /// <summary>
        /// Has no comparison helpers, and its type field uses the enum directly, unlike the int
        /// type fields of the other records. Within Contact, only CleanContactsInfoId touches it.
        /// </summary>
        public class NickName : IDAttribute
        {
            public string name;

            public enum Type : int
            {
                TYPE_CUSTOM,
                TYPE_DEFAULT,
                TYPE_OTHER_NAME,
                TYPE_MAINDEN_NAME,
                TYPE_SHORT_NAME,
                TYPE_INITIALS
            }

            public string label;
            public Type type;
        }

        /// <summary>
        /// value is the only data field; the inherited _id joins the checks when isCheckId is true.
        /// </summary>
        public class Note : IDAttribute
        {
            public string value;

            /// <summary>
            /// A non-null Note is empty when value is null and, if isCheckId is true, _id is null
            /// as well. An empty-string value counts as data.
            /// </summary>
            public static bool IsValueEmptyOrNull(Note item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                if (isCheckId && item._id == null &&
                    item.value == null)
                {
                    return true;
                }
                if (!isCheckId && item.value == null)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// On the null side it follows the same rule as IsValueEmptyOrNull: a null Note equals
            /// a non-null one whose value is null, and whose _id is null too when ids are checked.
            /// Two non-null Notes compare value, plus _id when isCheckId is true. String == is
            /// ordinal and case-sensitive.
            /// </summary>
            public static bool ValueEquals(Note itemA, Note itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (isCheckId && itemA == null && itemB != null &&
                    itemB.value == null &&
                    itemB._id == null)
                {
                    return true;
                }
                if (!isCheckId && itemA == null && itemB != null &&
                    itemB.value == null)
                {
                    return true;
                }
                if (isCheckId && itemB == null && itemA != null &&
                    itemA.value == null &&
                    itemA._id == null)
                {
                    return true;
                }
                if (!isCheckId && itemB == null && itemA != null &&
                    itemA.value == null)
                {
                    return true;
                }
                if (isCheckId && itemA != null && itemB != null &&
                    itemA._id == itemB._id &&
                    itemA.value == itemB.value)
                {
                    return true;
                }
                if (!isCheckId && itemA != null && itemB != null &&
                    itemA.value == itemB.value)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same shape and rules as Note, applied to its single value field.
        /// </summary>
        public class Name : IDAttribute
        {
            public string value;

            /// <summary>
            /// Returns true for null, or when value is null and, with isCheckId, _id is null as
            /// well; the fields are checked directly, not against a new instance.
            /// </summary>
            public static bool IsValueEmptyOrNull(Name item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                if (isCheckId && item._id == null &&
                    item.value == null)
                {
                    return true;
                }
                if (!isCheckId && item.value == null)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Example: null against a Name with null value and _id set. With isCheckId false this
            /// returns true at the second branch, because _id is ignored. With isCheckId true,
            /// every branch fails and the result is false.
            /// </summary>
            public static bool ValueEquals(Name itemA, Name itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (isCheckId && itemA == null && itemB != null &&
                    itemB.value == null &&
                    itemB._id == null)
                {
                    return true;
                }
                if (!isCheckId && itemA == null && itemB != null &&
                    itemB.value == null)
                {
                    return true;
                }
                if (isCheckId && itemB == null && itemA != null &&
                    itemA.value == null &&
                    itemA._id == null)
                {
                    return true;
                }
                if (!isCheckId && itemB == null && itemA != null &&
                    itemA.value == null)
                {
                    return true;
                }
                if (isCheckId && itemA != null && itemB != null &&
                    itemA._id == itemB._id &&
                    itemA.value == itemB.value)
                {
                    return true;
                }
                if (!isCheckId && itemA != null && itemB != null &&
                    itemA.value == itemB.value)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// type is an int that holds a Type value. NOTSET is -1, while a new Phone starts at 0
        /// (CUSTOM).
        /// </summary>
        public class Phone : IDAttribute
        {
            public string number;
            public int type;

            public enum Type : int
            {
                NOTSET = -1,
                CUSTOM = 0,
                HOME = 1,
                MOBILE = 2,
                WORK = 3,
                FAX_WORK = 4,
                FAX_HOME = 5,
                PAGER = 6,
                OTHER = 7
            }

            public string label;

            /// <summary>
            /// Same null, count and position rules as the Company list overload: a null list equals
            /// an empty list but not a list of empty phones.
            /// </summary>
            public static bool ValueEquals(List<Phone> itemA, List<Phone> itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null && itemB.Count == 0)
                {
                    return true;
                }
                if (itemB == null && itemA != null && itemA.Count == 0)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (itemA.Count == itemB.Count)
                {
                    for (int i = 0; i < itemA.Count; i++)
                    {
                        if (!Phone.ValueEquals(itemA[i], itemB[i], isCheckId))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Null matches only null. Compares number, type and label, plus _id when isCheckId is
            /// true. Numbers are compared as exact strings, so "123" and "1 23" differ.
            /// </summary>
            public static bool ValueEquals(Phone itemA, Phone itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (isCheckId && itemA._id == itemB._id &&
                    itemA.number == itemB.number &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }
                if (!isCheckId &&
                    itemA.number == itemB.number &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Example: a Phone with null number and label and type NOTSET (-1) is not empty,
            /// because -1 differs from the new Phone's 0. The same phone with type 0 is empty when
            /// isCheckId is false.
            /// </summary>
            public static bool IsValueEmptyOrNull(Phone item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                Phone itemEmpty = new Phone();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }

        /// <summary>
        /// type is an int, and CUSTOM (0) is also the default of a new Email. So with isCheckId
        /// false, an Email with null address and label and type 0 counts as empty.
        /// </summary>
        public class Email : IDAttribute
        {
            public string address;
            public int type;

            public enum Type : int
            {
                CUSTOM = 0,
                HOME = 1,
                WORK = 2,
                OTHER = 3
            }

            public string label;

            /// <summary>
            /// Entries are compared by position, with the same null and count rules as the other
            /// list overloads.
            /// </summary>
            public static bool ValueEquals(List<Email> itemA, List<Email> itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null && itemB.Count == 0)
                {
                    return true;
                }
                if (itemB == null && itemA != null && itemA.Count == 0)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (itemA.Count == itemB.Count)
                {
                    for (int i = 0; i < itemA.Count; i++)
                    {
                        if (!Email.ValueEquals(itemA[i], itemB[i], isCheckId))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares address, type and label, plus _id with isCheckId; a null Email matches only
            /// null.
            /// </summary>
            public static bool ValueEquals(Email itemA, Email itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (isCheckId && itemA._id == itemB._id &&
                    itemA.address == itemB.address &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }
                if (!isCheckId &&
                    itemA.address == itemB.address &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Empty means equal to a new Email: null address and label and type 0, plus the new
            /// instance's _id when isCheckId is true.
            /// </summary>
            public static bool IsValueEmptyOrNull(Email item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                Email itemEmpty = new Email();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }

        /// <summary>
        /// addr holds the address as one string, and type is an int drawn from the Type values.
        /// </summary>
        public class Address : IDAttribute
        {
            public string addr;
            public int type;

            public enum Type : int
            {
                CUSTOM = 0,
                HOME = 1,
                WORK = 2,
                OTHER = 3
            }

            public string label;

            /// <summary>
            /// Entries are compared by position; a null list equals only a null or zero-length
            /// list.
            /// </summary>
            public static bool ValueEquals(List<Address> itemA, List<Address> itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null && itemB.Count == 0)
                {
                    return true;
                }
                if (itemB == null && itemA != null && itemA.Count == 0)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (itemA.Count == itemB.Count)
                {
                    for (int i = 0; i < itemA.Count; i++)
                    {
                        if (!Address.ValueEquals(itemA[i], itemB[i], isCheckId))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares addr, type and label, with _id added when isCheckId is true; a null Address
            /// matches only null.
            /// </summary>
            public static bool ValueEquals(Address itemA, Address itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (isCheckId && itemA._id == itemB._id &&
                    itemA.addr == itemB.addr &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }
                if (!isCheckId &&
                    itemA.addr == itemB.addr &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Example with isCheckId false: an Address with addr "" is not empty, since "" differs
            /// from the new Address's null addr.
            /// </summary>
            public static bool IsValueEmptyOrNull(Address item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                Address itemEmpty = new Address();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }

        /// <summary>
        /// type is an int drawn from Type, and aux is a separate string rather than an Aux_Type
        /// value; Aux_Type runs from CUSTOM (-1) to NETMEETING (8).
        /// </summary>
        public class InstanceMessage : IDAttribute
        {
            public const string AUXPREFIX = "pre:";
            public string msg;
            public int type;

            public enum Type : int
            {
                CUSTOM = 0,
                HOME = 1,
                WORK = 2,
                OTHER = 3
            }

            public enum Aux_Type : int
            {
                CUSTOM = -(1),
                AIM = 0,
                MSN = 1,
                YAHOO = 2,
                SKYPE = 3,
                QQ = 4,
                GOOGLE_TALK = 5,
                ICQ = 6,
                JABBER = 7,
                NETMEETING = 8
            }

            public string label;
            public string aux;

            /// <summary>
            /// Entries are compared by position, with the same null and count rules as the other
            /// list overloads.
            /// </summary>
            public static bool ValueEquals(List<InstanceMessage> itemA, List<InstanceMessage> itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null && itemB.Count == 0)
                {
                    return true;
                }
                if (itemB == null && itemA != null && itemA.Count == 0)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (itemA.Count == itemB.Count)
                {
                    for (int i = 0; i < itemA.Count; i++)
                    {
                        if (!InstanceMessage.ValueEquals(itemA[i], itemB[i], isCheckId))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares msg, aux, type and label, adding _id when isCheckId is true; aux counts in
            /// both branches.
            /// </summary>
            public static bool ValueEquals(InstanceMessage itemA, InstanceMessage itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (isCheckId && itemA._id == itemB._id &&
                    itemA.msg == itemB.msg &&
                    itemA.aux == itemB.aux &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }
                if (!isCheckId &&
                    itemA.msg == itemB.msg &&
                    itemA.aux == itemB.aux &&
                    itemA.type == itemB.type &&
                    itemA.label == itemB.label)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Empty means equal to a new InstanceMessage, so a set aux alone makes the item
            /// non-empty.
            /// </summary>
            public static bool IsValueEmptyOrNull(InstanceMessage item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                InstanceMessage itemEmpty = new InstanceMessage();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }

        /// <summary>
        /// path and data are both strings; when these fields differ, equality can fall back to
        /// reading the image files named by path.
        /// </summary>
        public class Photo : IDAttribute
        {
            public string path;
            public string data;

            /// <summary>
            /// Entries are compared by position; the file fallback in the item overload may run
            /// once for each index.
            /// </summary>
            public static bool ValueEquals(List<Photo> itemA, List<Photo> itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null && itemB.Count == 0)
                {
                    return true;
                }
                if (itemB == null && itemA != null && itemA.Count == 0)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (itemA.Count == itemB.Count)
                {
                    for (int i = 0; i < itemA.Count; i++)
                    {
                        if (!Photo.ValueEquals(itemA[i], itemB[i], isCheckId))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A field match returns true early: path and data, plus _id with isCheckId. Otherwise,
            /// if both paths are non-null, the image contents decide. Example: A.path "a.png" and
            /// B.path "b.png" with equal data strings; the field branches fail, both files are
            /// read, and their converted bytes are compared.
            /// </summary>
            public static bool ValueEquals(Photo itemA, Photo itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (isCheckId && itemA._id == itemB._id &&
                    itemA.path == itemB.path &&
                    itemA.data == itemB.data)
                {
                    return true;
                }
                if (!isCheckId &&
                    itemA.path == itemB.path &&
                    itemA.data == itemB.data)
                {
                    return true;
                }
                // Fallback when paths differ or data differs: both images are loaded from disk and
                // compared byte by byte. Any failure (missing file, unreadable image) is swallowed
                // and the photos count as different. The loaded images are disposed again.
                if (itemA.path != null && itemB.path != null)
                {
                    try
                    {
                        // Image.FromFile keeps its file open until the image is disposed; the
                        // using blocks release both images as soon as the bytes are taken.
                        byte[] bytes, bytes2;
                        using (Image imageA = Image.FromFile(itemA.path))
                        using (Image imageB = Image.FromFile(itemB.path))
                        {
                            bytes = TypeConvert.Image2Bytes(imageA);
                            bytes2 = TypeConvert.Image2Bytes(imageB);
                        }
                        // Arrays of different length, or a null result from
                        // TypeConvert.Image2Bytes, skip the loop and end at the final return
                        // false.
                        if (bytes != null && bytes2 != null && bytes.Length == bytes2.Length)
                        {
                            for (int i = 0; i < bytes.Length; i++)
                            {
                                if (bytes[i] != bytes2[i])
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return false;
            }

            /// <summary>
            /// A new Photo has a null path, so the file fallback is never reached here; emptiness
            /// comes from the field branches alone.
            /// </summary>
            public static bool IsValueEmptyOrNull(Photo item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                Photo itemEmpty = new Photo();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }

        /// <summary>
        /// Holds two string references, group_id and personID, plus the inherited _id.
        /// </summary>
        public class GroupMember : IDAttribute
        {
            public string group_id;
            public string personID;

            /// <summary>
            /// Entries are compared by position; a null list equals only a null or zero-length
            /// list.
            /// </summary>
            public static bool ValueEquals(List<GroupMember> itemA, List<GroupMember> itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null && itemB.Count == 0)
                {
                    return true;
                }
                if (itemB == null && itemA != null && itemA.Count == 0)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (itemA.Count == itemB.Count)
                {
                    for (int i = 0; i < itemA.Count; i++)
                    {
                        if (!GroupMember.ValueEquals(itemA[i], itemB[i], isCheckId))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// With isCheckId false, only group_id is compared, so members that differ only in
            /// personID are equal. With isCheckId, _id, group_id and personID must all match.
            /// </summary>
            public static bool ValueEquals(GroupMember itemA, GroupMember itemB, bool isCheckId)
            {
                if (itemA == null && itemB == null)
                {
                    return true;
                }
                if (itemA == null && itemB != null)
                {
                    return false;
                }
                if (itemB == null && itemA != null)
                {
                    return false;
                }
                if (isCheckId && itemA._id == itemB._id &&
                    itemA.group_id == itemB.group_id &&
                    itemA.personID == itemB.personID)
                {
                    return true;
                }
                if (!isCheckId &&
                    itemA.group_id == itemB.group_id)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Example with isCheckId false: a member with null group_id and personID "7" equals a
            /// new GroupMember, so it counts as empty.
            /// </summary>
            public static bool IsValueEmptyOrNull(GroupMember item, bool isCheckId)
            {
                if (item == null)
                {
                    return true;
                }
                GroupMember itemEmpty = new GroupMember();
                return ValueEquals(item, itemEmpty, isCheckId);
            }
        }
    }
}
