using PCSuitLibary.UserLog.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using PCSuitLibary.DataStruct;
using PCSuitLibary.UserLog.Action.Performance;
using DALMEVIA.PCSuit.UserLog.Data;
using AppLog = PCSuitLibary.UserLog.Data.AppLog;
using ContactLog = DALMEVIA.PCSuit.UserLog.Data.ContactLog;
using EBookLog = PCSuitLibary.UserLog.Data.EBookLog;
using MusicLogCommon = PCSuitLibary.UserLog.Data.MusicLogCommon;

namespace DALMEVIA.PCSuit.UserLog
{
    /// <summary>
    /// 提供收集用户行为日志的方法
    /// </summary>
    public class DataLogHelper
    {
        #region 当连接掌机之后收集掌机的状态
        /// <summary>
        /// 生成headerLog
        /// </summary>
        /// <param name="device"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public static DeviceLog GenerateDeviceLog(DeviceSystemInfo device, string deviceName, string lastBackupTime, string internetExplorer)
        {
            // The argument order must match the DeviceLog constructor exactly. Several
            // neighbouring parameters are strings, so a swap still compiles.
            return new DeviceLog(device.modal, device.osVersion, device.brand, device.sdSize, device.sdAvailable, device.contactCount, device.smsCount,
                device.smsUnread, device.smsDraft, device.musicCount, device.appCount, device.isWifiValid, device.isMobileNetworkValid, device.isWifiConnected,
                deviceName, lastBackupTime, internetExplorer, device.videoCount);
        }

        /// <summary>
        /// 联系人
        /// </summary>
        /// <param name="contacts"></param>
        /// <returns></returns>
        public static ContactLog GenerateContactLog(List<Contact> contacts)
        {
            // A null list gives a log with count 0 and every bucket at zero.
            ContactLog agent = new ContactLog();

            if (contacts != null)
            {
                agent.count = contacts.Count;
                int temp;
                // Null contacts are counted in count but not in any bucket.
                foreach (Contact c in contacts)
                {
                    if (c != null)
                    {
                        // A null collection counts the same as an empty one, in the zero bucket.
                        temp = 0;
                        //公司
                        if (c.companies != null)
                        {
                            temp = c.companies.Count;
                        }
                        FillContactLog(temp, ref agent.company);


                        //电话号码
                        temp = 0;
                        if (c.phones != null)
                        {
                            temp = c.phones.Count;
                        }
                        FillContactLog(temp, ref agent.phone);


                        // email
                        temp = 0;
                        if (c.emails != null)
                        {
                            temp = c.emails.Count;
                        }
                        FillContactLog(temp, ref agent.email);


                        //address
                        temp = 0;
                        if (c.addresses != null)
                        {
                            temp = c.addresses.Count;
                        }
                        FillContactLog(temp, ref agent.address);


                        //im
                        temp = 0;
                        if (c.ims != null)
                        {
                            temp = c.ims.Count;
                        }
                        FillContactLog(temp, ref agent.im);


                        //photo
                        temp = 0;
                        if (c.photos != null)
                        {
                            temp = c.photos.Count;
                        }
                        FillContactLog(temp, ref agent.photo);


                        //member
                        temp = 0;
                        if (c.groupsMember != null)
                        {
                            temp = c.groupsMember.Count;
                        }
                        FillContactLog(temp, ref agent.member);
                    }
                }
            }

            return agent;
        }


        /// <summary>
        /// Puts a contact into one of three buckets by how many entries of a field it has: 0, 1, or
        /// 2 and more.
        /// </summary>
        static void FillContactLog(int o, ref ContactLog.ItemCount x)
        {
            switch (o)
            {
                case 0:
                    x.zero++;
                    break;
                case 1:
                    x.one++;
                    break;
                default:
                    x.more++;
                    break;
            }
        }

        /// <summary>
        /// 短消息
        /// </summary>
        /// <param name="smsList"></param>
        /// <returns></returns>
        public static SMSLog GenerateSMSLog(List<SMS> smsList)
        {
            // A null list leaves count at 0 and every bucket empty.
            SMSLog log = new SMSLog();

            if (smsList != null)
            {
                Hashtable person = new Hashtable();
                Hashtable date = new Hashtable();
                log.count = smsList.Count;

                foreach (SMS s in smsList)
                {
                    // Messages with no address are counted in count but kept out of both tallies.
                    if (s != null && s.address != null)
                    {
                        if (person.ContainsKey(s.address))
                        {
                            int temp = (int)person[s.address];
                            person[s.address] = temp = temp + 1;

                        }
                        else
                        {
                            // The first message seen stores 1 and each later one adds 1, so a
                            // sender with 3 messages stores 3.
                            person.Add(s.address, 1);
                        }

                        // Uses the calendar day only, so messages on the same day share one key
                        // whatever their time.
                        if (date.ContainsKey(s.date.Date))
                        {
                            int d = (int)date[s.date.Date];
                            date[s.date.Date] = d = d + 1;
                        }
                        else
                        {
                            date.Add(s.date.Date, 1);
                        }
                    }
                }

                IDictionaryEnumerator ide = person.GetEnumerator();
                while (ide.MoveNext())
                {
                    // The same bucketing is used for senders and for days.
                    GeneratePersonSMSLog((int)ide.Value, ref log.person);
                }
                IDictionaryEnumerator ide1 = date.GetEnumerator();
                while (ide1.MoveNext())
                {
                    GeneratePersonSMSLog((int)ide1.Value, ref log.date);
                }
            }

            return log;
        }

        /// <summary>
        /// Buckets: 0, 1, 2, 3–5, 6–10, 11–50, 51–100, and everything above. 7 goes into ten, and
        /// 101 into more.
        /// </summary>
        static void GeneratePersonSMSLog(int o, ref SMSLog.ItemCount x)
        {
            switch (o)
            {
                case 0:
                    x.zero++;
                    break;
                case 1:
                    x.one++;
                    break;
                case 2:
                    x.two++;
                    break;
                default:
                    // Negative values can't come from GenerateSMSLog, but here they would fall
                    // through to more.
                    if (o > 2 && o <= 5)
                    {
                        x.five++;
                    }
                    else if (o > 5 && o <= 10)
                    {
                        x.ten++;
                    }
                    else if (o > 10 && o <= 50)
                    {
                        x.fifty++;
                    }
                    else if (o > 50 && o <= 100)
                    {
                        x.hundred++;
                    }
                    else
                    {
                        x.more++;
                    }
                    break;
            }
        }

        /// <summary>
        /// app 
        /// </summary>
        /// <param name="sysAppCount"></param>
        /// <param name="userAppCount"></param>
        /// <returns></returns>
        public static AppLog GenerateAppLog(int sysAppCount, int userAppCount)
        {
            return new AppLog(sysAppCount, userAppCount);
        }

        public static MusicLogCommon GenerateMusicLog(string args)
        {
            return new MusicLogCommon(args);
        }

        public static EBookLog GenerateEBookLog(List<EBook> ebooks)
        {
            EBookLog ebookLog = new EBookLog();

            if (ebooks != null)
            {
                // count is the list size, while table holds one row per distinct extension, so the
                // row counts add up to count.
                ebookLog.count = ebooks.Count;

                ebookLog.table = new List<EBookLog.BookItem>();

                Dictionary<string, int> book_ex = new Dictionary<string, int>();

                // Locks the list so that code locking the same list cannot change it during the
                // tally.
                lock (ebooks)
                {
                    foreach (EBook s in ebooks)
                    {
                        // Extensions match case-sensitively, so "TXT" and "txt" get separate rows.
                        if (book_ex.ContainsKey(s.extension))
                        {
                            book_ex[s.extension]++;
                        }
                        else
                        {
                            book_ex.Add(s.extension, 1);
                        }
                    }
                }
                System.Collections.IDictionaryEnumerator ide = book_ex.GetEnumerator();
                while (ide.MoveNext())
                {
                    EBookLog.BookItem appender = new EBookLog.BookItem();

                    appender.extension = (String)ide.Key;
                    appender.count = (int)ide.Value;

                    ebookLog.table.Add(appender);
                }
            }

            return ebookLog;
        }
        #endregion
    }
}
