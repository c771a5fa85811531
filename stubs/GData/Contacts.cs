// Stand-in for the Google Data client library's contacts API, with only the types and members
// GmailTool uses. Google's service is a sign-in service and is not rebuilt: the accounts, their
// groups and their contacts live in ContactsStore, which a test or the example fills; a wrong
// password is refused with InvalidCredentialsException.
using System;
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Client
{
    public class RequestSettings
    {
        public RequestSettings(string applicationName, string user, string password)
        {
            ApplicationName = applicationName;
            User = user;
            Password = password;
        }

        public string ApplicationName { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Fetch every page of a feed; the store keeps no pages, so the whole feed comes either way.
        /// </summary>
        public bool AutoPaging { get; set; }
    }

    public class Feed<T>
    {
        public Feed(List<T> entries)
        {
            Entries = entries;
        }

        public IEnumerable<T> Entries { get; private set; }

        /// <summary>
        /// Counts the entries held here, whereas the library reports the total that the server
        /// gives for the feed.
        /// </summary>
        public int TotalResults
        {
            get { return ((List<T>)Entries).Count; }
        }
    }

    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }
}

namespace Google.GData.Extensions
{
    /// <summary>
    /// Kinds of a contact detail (the rel values).
    /// </summary>
    public static class ContactsRelationships
    {
        public const string IsHome = "http://schemas.google.com/g/2005#home";
        public const string IsWork = "http://schemas.google.com/g/2005#work";
        public const string IsOther = "http://schemas.google.com/g/2005#other";
        public const string IsMobile = "http://schemas.google.com/g/2005#mobile";
        public const string IsHomeFax = "http://schemas.google.com/g/2005#home_fax";
        public const string IsWorkFax = "http://schemas.google.com/g/2005#work_fax";
        public const string IsPager = "http://schemas.google.com/g/2005#pager";
    }

    public static class IMProtocols
    {
        public const string AIM = "http://schemas.google.com/g/2005#AIM";
        public const string MSN = "http://schemas.google.com/g/2005#MSN";
        public const string YAHOO = "http://schemas.google.com/g/2005#YAHOO";
        public const string SKYPE = "http://schemas.google.com/g/2005#SKYPE";
        public const string QQ = "http://schemas.google.com/g/2005#QQ";
        public const string GOOGLE_TALK = "http://schemas.google.com/g/2005#GOOGLE_TALK";
        public const string ICQ = "http://schemas.google.com/g/2005#ICQ";
        public const string JABBER = "http://schemas.google.com/g/2005#JABBER";
    }

    /// <summary>
    /// A detail whose kind is its rel; Home, Work and Other read the rel.
    /// </summary>
    public abstract class CommonAttributes
    {
        public string Rel { get; set; }
        public string Label { get; set; }
        public bool Home { get { return Rel == ContactsRelationships.IsHome; } }
        public bool Work { get { return Rel == ContactsRelationships.IsWork; } }
        public bool Other { get { return Rel == ContactsRelationships.IsOther; } }
    }

    public class PhoneNumber : CommonAttributes
    {
        public string Value { get; set; }
    }

    public class EMail : CommonAttributes
    {
        public string Address { get; set; }
    }

    public class IMAddress : CommonAttributes
    {
        public string Address { get; set; }
        public string Protocol { get; set; }
    }

    public class Organization : CommonAttributes
    {
        public string Name { get; set; }
        public string Title { get; set; }
    }

    public class PostalAddress : CommonAttributes
    {
        public string Value { get; set; }
    }

    public class GroupMembership
    {
        public string HRef { get; set; }
    }
}

namespace Google.Contacts
{
    public class Group
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string SystemGroup { get; set; }
        public bool Deleted { get; set; }
    }

    public class Contact
    {
        public Contact()
        {
            Phonenumbers = new List<PhoneNumber>();
            Emails = new List<EMail>();
            IMs = new List<IMAddress>();
            Organizations = new List<Organization>();
            PostalAddresses = new List<PostalAddress>();
            GroupMembership = new List<GroupMembership>();
        }

        public string Title { get; set; }
        public string Content { get; set; }
        public bool Deleted { get; set; }
        public List<PhoneNumber> Phonenumbers { get; private set; }
        public List<EMail> Emails { get; private set; }
        public List<IMAddress> IMs { get; private set; }
        public List<Organization> Organizations { get; private set; }
        public List<PostalAddress> PostalAddresses { get; private set; }
        public List<GroupMembership> GroupMembership { get; private set; }
    }

    /// <summary>
    /// The accounts the stand-in knows, by user name.
    /// </summary>
    public static class ContactsStore
    {
        public class Account
        {
            public string Password;
            public List<Group> Groups = new List<Group>();
            public List<Contact> Contacts = new List<Contact>();
        }

        private static readonly Dictionary<string, Account> mAccounts = new Dictionary<string, Account>();

        public static Account Add(string user, string password)
        {
            Account account = new Account { Password = password };
            lock (mAccounts)
                mAccounts[user] = account;
            return account;
        }

        internal static Account SignIn(RequestSettings settings)
        {
            Account account;
            lock (mAccounts)
                mAccounts.TryGetValue(settings.User ?? "", out account);
            if (account == null || account.Password != settings.Password)
                throw new InvalidCredentialsException("Invalid credentials");
            return account;
        }
    }

    public class ContactsRequest
    {
        private readonly RequestSettings mSettings;

        public ContactsRequest(RequestSettings settings)
        {
            mSettings = settings;
        }

        public Feed<Group> GetGroups()
        {
            return new Feed<Group>(new List<Group>(ContactsStore.SignIn(mSettings).Groups));
        }

        public Feed<Contact> GetContacts()
        {
            return new Feed<Contact>(new List<Contact>(ContactsStore.SignIn(mSettings).Contacts));
        }
    }
}
