/*
 * Builds summary log objects from data read off a connected device. Raw lists of contacts,
 * messages and e-books are reduced to counts and small histograms, and the device, app and music
 * logs are built by passing their values straight through. Each Generate method is static and
 * keeps no state between calls. Every method returns a new log object, even when its input list is
 * null. The aliases below settle which imported data namespace supplies each log type: ContactLog
 * comes from the DALMEVIA one, and AppLog, EBookLog and MusicLogCommon come from PCSuitLibary.
 */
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
            // The arguments are positional and must follow the DeviceLog constructor's order.
            // Several neighbouring parameters are strings, so a swap would still compile.
            // videoCount comes last, after internetExplorer. A null device throws a
            // NullReferenceException on the first field read.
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
            // With a null list the log keeps count 0 and every bucket at zero.
            ContactLog log = new ContactLog();

            if (contacts != null)
            {
                // The count includes null entries, but those are skipped below, so the zero, one
                // and more values of a bucket can add up to less than count.
                log.count = contacts.Count;
                int count;
                foreach (Contact c in contacts)
                {
                    if (c != null)
                    {
                        // count is reset before each field, so a null collection counts as zero
                        // items instead of reusing the previous field's total.
                        count = 0;
                        //公司
                        if (c.companies != null)
                        {
                            count = c.companies.Count;
                        }
                        FillContactLog(count, ref log.company);


                        //电话号码
                        count = 0;
                        if (c.phones != null)
                        {
                            count = c.phones.Count;
                        }
                        FillContactLog(count, ref log.phone);


                        // email
                        count = 0;
                        if (c.emails != null)
                        {
                            count = c.emails.Count;
                        }
                        FillContactLog(count, ref log.email);


                        //address
                        count = 0;
                        if (c.addresses != null)
                        {
                            count = c.addresses.Count;
                        }
                        FillContactLog(count, ref log.address);


                        //im
                        count = 0;
                        if (c.ims != null)
                        {
                            count = c.ims.Count;
                        }
                        FillContactLog(count, ref log.im);


                        //photo
                        count = 0;
                        if (c.photos != null)
                        {
                            count = c.photos.Count;
                        }
                        FillContactLog(count, ref log.photo);


                        //member
                        count = 0;
                        if (c.groupsMember != null)
                        {
                            count = c.groupsMember.Count;
                        }
                        FillContactLog(count, ref log.member);
                    }
                }
            }

            return log;
        }


        /// <summary>
        /// Puts one contact into a bucket by how many items one of its fields holds. 0 goes to
        /// zero, 1 to one, and any other value to more. For example, a contact with three phone
        /// numbers increments phone.more.
        /// </summary>
        static void FillContactLog(int count, ref ContactLog.ItemCount bucket)
        {
            switch (count)
            {
                case 0:
                    bucket.zero++;
                    break;
                case 1:
                    bucket.one++;
                    break;
                default:
                    bucket.more++;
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
            // With a null list the log keeps count 0 and both histograms stay all zero.
            SMSLog log = new SMSLog();

            if (smsList != null)
            {
                // Hashtable keeps its values as boxed ints, which is why each read below casts
                // back to int before adding 1.
                Hashtable person = new Hashtable();
                Hashtable date = new Hashtable();
                // The count covers every entry, including null messages and messages without an
                // address, which the histograms below skip.
                log.count = smsList.Count;

                foreach (SMS s in smsList)
                {
                    // Only messages with an address are counted, and this applies to the per-day
                    // table as well. Sender keys are matched by exact string equality, so
                    // differently formatted numbers count as different senders.
                    if (s != null && s.address != null)
                    {
                        if (person.ContainsKey(s.address))
                        {
                            person[s.address] = (int)person[s.address] + 1;

                        }
                        else
                        {
                            // The first message seen stores 1 and each later one adds 1, so a
                            // sender with 3 messages stores 3.
                            person.Add(s.address, 1);
                        }

                        // The key is the calendar day of s.date, with the time dropped. Two
                        // messages at 09:00 and 22:00 on the same day therefore add to one entry.
                        if (date.ContainsKey(s.date.Date))
                        {
                            date[s.date.Date] = (int)date[s.date.Date] + 1;
                        }
                        else
                        {
                            date.Add(s.date.Date, 1);
                        }
                    }
                }

                // Each distinct sender adds exactly one to a log.person bucket. A sender with 7
                // messages lands in ten. The zero bucket is never reached here, because every key
                // holds at least 1.
                IDictionaryEnumerator senders = person.GetEnumerator();
                while (senders.MoveNext())
                {
                    GeneratePersonSMSLog((int)senders.Value, ref log.person);
                }
                // Each day is bucketed the same way as a sender, but into log.date.
                IDictionaryEnumerator days = date.GetEnumerator();
                while (days.MoveNext())
                {
                    GeneratePersonSMSLog((int)days.Value, ref log.date);
                }
            }

            return log;
        }

        /// <summary>
        /// Also used for the per-day histogram. The ranges are: 0 goes to zero, 1 to one, 2 to two,
        /// 3–5 to five, 6–10 to ten, 11–50 to fifty, and 51–100 to hundred. Anything above 100, or
        /// a negative value, goes to more. For example, 51 goes to hundred and 101 goes to more.
        /// </summary>
        static void GeneratePersonSMSLog(int count, ref SMSLog.ItemCount bucket)
        {
            switch (count)
            {
                case 0:
                    bucket.zero++;
                    break;
                case 1:
                    bucket.one++;
                    break;
                case 2:
                    bucket.two++;
                    break;
                default:
                    if (count > 2 && count <= 5)
                    {
                        bucket.five++;
                    }
                    else if (count > 5 && count <= 10)
                    {
                        bucket.ten++;
                    }
                    else if (count > 10 && count <= 50)
                    {
                        bucket.fifty++;
                    }
                    else if (count > 50 && count <= 100)
                    {
                        bucket.hundred++;
                    }
                    else
                    {
                        bucket.more++;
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
            // Passes both counts straight to the AppLog constructor.
            return new AppLog(sysAppCount, userAppCount);
        }

        public static MusicLogCommon GenerateMusicLog(string args)
        {
            // The music log only carries the caller's args string; nothing is computed here.
            return new MusicLogCommon(args);
        }

        public static EBookLog GenerateEBookLog(List<EBook> ebooks)
        {
            EBookLog ebookLog = new EBookLog();

            if (ebooks != null)
            {
                // When ebooks is null, table is never created and stays null.
                ebookLog.count = ebooks.Count;

                ebookLog.table = new List<EBookLog.BookItem>();

                Dictionary<string, int> book_ex = new Dictionary<string, int>();

                // The lock is held only while counting, and it only excludes other code that locks
                // the same list object.
                lock (ebooks)
                {
                    foreach (EBook s in ebooks)
                    {
                        // A null book throws a NullReferenceException, and a null extension throws
                        // when used as a dictionary key. Keys are case-sensitive, so ".TXT" and
                        // ".txt" become separate rows.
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
                // Builds one table row per distinct extension, in the dictionary's enumeration
                // order. Two .txt books and one .epub give rows (.txt, 2) and (.epub, 1).
                System.Collections.IDictionaryEnumerator ide = book_ex.GetEnumerator();
                while (ide.MoveNext())
                {
                    EBookLog.BookItem item = new EBookLog.BookItem();

                    item.extension = (String)ide.Key;
                    item.count = (int)ide.Value;

                    ebookLog.table.Add(item);
                }
            }

            return ebookLog;
        }
        #endregion
    }
}
