/*
 * Plain data holders with public fields and no logic, describing social-network accounts, friends,
 * their links to phone contacts, and cloud-side account, friend and binding records. PhoneSNS
 * groups the four phone-side lists, and CloudSNS groups the cloud-side records. Each class whose
 * name ends in "sInfo" wraps a single array of its singular counterpart. Every scalar value,
 * including dates and flags, is held as a string.
 */
using System;
using System.Collections.Generic;

namespace PCSuitLibary.DataStruct
{
    /// <summary>
    /// 社交账号
    /// </summary>
    public class SNS_Accounts
    {
        /// <summary>
        /// All fields are strings, including the id.
        /// </summary>
        public string _id;
        public string sns_username;
        public string sns_passward;
        public string sns_type;
        public string head;
    }

    /// <summary>
    /// 社交好友
    /// </summary>
    public class SNS_Friends
    {
        /// <summary>
        /// timestamp and issync are strings, not typed values.
        /// </summary>
        public string _id;
        public string username;
        public string friend_id;
        public string name;
        public string image;
        public string birthday;
        public string timestamp;
        public string issync;
        public string sns_type;
    }

    /// <summary>
    /// 社交关联表
    /// </summary>
    public class SNS_Relation
    {
        /// <summary>
        /// Links a phone contact and its raw contact to a friend of one network type.
        /// </summary>
        public string _id;
        public string contact_id;
        public string raw_contact_id;
        public string friend_id;
        public string sns_type;
        public string addtime;
    }

    /// <summary>
    /// 手机联系人
    /// </summary>
    public class SNS_RawContact
    {
        public string raw_id;
        public string name_id;
        public string name;
    }
    /// <summary>
    /// Each list stays null until assigned; nothing is initialized.
    /// </summary>
    public class PhoneSNS
    {
        public List<SNS_Accounts> accounts;
        public List<SNS_Friends> friends;
        public List<SNS_Relation> relation;
        public List<SNS_RawContact> rawContacts;
    }

    /// <summary>
    /// 云端社交
    /// </summary>
    public class CloudSNS
    {
        /// <summary>
        /// Account and binding data are arrays, while friend data is a dictionary with string keys.
        /// </summary>
        public AccountInfo[] AccInfo;
        public Dictionary<String,FriendsInfo> FriInfo;
        public BindingInfo[] BindInfo;
    }

    /// <summary>
    /// Image addresses come in three sizes, and creation and modification dates are strings.
    /// </summary>
    public class AccountInfo
    {
        public string id;
        public string medium_url;
        public string mdate;
        public string small_url;
        public string name;
        public string gender;
        public string login;
        public string large_url;
        public string cdate;
        public string password;
        public string type;
    }

    public class AccountsInfo
    {
        /// <summary>
        /// The array is null until set.
        /// </summary>
        public AccountInfo[] accounts;
    }

    public class FriendInfo
    {
        public string id;
        public string large_url;
        public string medium_url;
        public string small_url;
        public string mdate;
        public string birthday;
        public string cdate;
        public string name;
        public string gender;
        public string login;
    }

    public class FriendsInfo
    {
        public FriendInfo[] friends;
    }

    /// <summary>
    /// Holds one id per bound network beside its own id and name.
    /// </summary>
    public class BindingInfo
    {
        public string id;
        public string name;
        public string rrid;
        public string kxid;
        public string snid;
    }

    public class BindingsInfo
    {
        public BindingInfo[] bindings;
    }

    public class ContactInfo
    {
        public string id;
        public string name;
    }

    public class ContactsInfo
    {
        public ContactInfo[] contacts;
    }

    public class Binding4CInfo
    {
        public string id;
        public string snsid;
        public string type;
    }

    /// <summary>
    /// Wraps Binding4CInfo records the same way BindingsInfo wraps BindingInfo.
    /// </summary>
    public class Bindings4CInfo
    {
        public Binding4CInfo[] bindings;
    }
}
