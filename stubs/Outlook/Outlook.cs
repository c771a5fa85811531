// Stand-in for Outlook's interop types, with only what OutlookTool uses. Outlook is a host
// program and is not rebuilt: its contacts folder is a list that a test or the example fills
// (Application.ContactsFolder), and an attachment is a file that SaveAsFile copies.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10,
    }

    public class Application
    {
        /// <summary>
        /// The default contacts folder of the local profile.
        /// </summary>
        public static readonly MAPIFolder ContactsFolder = new MAPIFolder();

        /// <summary>
        /// The type argument is ignored here, whereas Outlook supports only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return new NameSpace();
        }
    }

    public class NameSpace
    {
        /// <summary>
        /// Returns the contacts folder whatever folder is asked for, whereas Outlook returns the
        /// requested default folder.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return Application.ContactsFolder;
        }
    }

    public class MAPIFolder
    {
        public MAPIFolder()
        {
            Items = new Items();
        }

        public Items Items { get; private set; }
    }

    /// <summary>
    /// The folder's items, numbered from 1 as Outlook numbers them.
    /// </summary>
    public class Items
    {
        private readonly List<object> mItems = new List<object>();

        public int Count
        {
            get { return mItems.Count; }
        }

        public object this[object index]
        {
            // Only an int index works here; Outlook also accepts the value of the items' default
            // property as the index.
            get { return mItems[(int)index - 1]; }
        }

        /// <summary>
        /// Appends the given object, whereas Outlook's Items.Add creates and returns a new item of
        /// a requested type.
        /// </summary>
        public void Add(object item)
        {
            mItems.Add(item);
        }

        public void Clear()
        {
            mItems.Clear();
        }
    }

    public class Attachment
    {
        private readonly string mSource;

        public Attachment(string source)
        {
            mSource = source;
        }

        public void SaveAsFile(string path)
        {
            File.Copy(mSource, path, true);
        }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> mAttachments = new List<Attachment>();

        public void Add(string source)
        {
            mAttachments.Add(new Attachment(source));
        }

        public IEnumerator GetEnumerator()
        {
            return mAttachments.GetEnumerator();
        }
    }

    public class ContactItem
    {
        public ContactItem()
        {
            Attachments = new Attachments();
        }

        public string FullName { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string PagerNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }
        public string Categories { get; set; }
        public string BusinessAddress { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressPostOfficeBox { get; set; }
        public string HomeAddress { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressCountry { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string HomeAddressPostOfficeBox { get; set; }
        public string OtherAddress { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressCountry { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string OtherAddressPostOfficeBox { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string IMAddress { get; set; }
        public string Body { get; set; }
        public bool HasPicture { get; set; }
        public Attachments Attachments { get; private set; }
    }
}
