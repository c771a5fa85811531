/*
 * Checks the summaries DataLogHelper builds from SMS, contact and e-book lists: the total count
 * and the bucket counters for each list.
 */
using System;
using System.Collections.Generic;
using DALMEVIA.PCSuit.UserLog;
using PCSuitLibary.DataStruct;
using Xunit;

namespace PCSuit.Tests
{
    public class DataLogHelperTests
    {
        [Fact]
        public void SmsLogBucketsSendersAndDays()
        {
            DateTime day = new DateTime(2026, 3, 1, 9, 0, 0);
            List<SMS> list = new List<SMS>
            {
                new SMS { address = "10086", date = day },
                new SMS { address = "10086", date = day.AddHours(2) },
                new SMS { address = "10086", date = day.AddHours(3) },
                new SMS { address = "95555", date = day.AddDays(1) },
                new SMS { address = null, date = day },
            };

            // One sender has three messages, another has one, and one message has no address.
            // Three messages fall on the first day and one on the next, plus the addressless one
            // on the first day.
            var log = DataLogHelper.GenerateSMSLog(list);

            Assert.Equal(5, log.count);
            Assert.Equal(1, log.person.five);
            Assert.Equal(1, log.person.one);
            Assert.Equal(0, log.person.zero);
            Assert.Equal(1, log.date.five);
            Assert.Equal(1, log.date.one);
        }

        [Fact]
        public void ContactLogCountsZeroOneAndMore()
        {
            List<Contact> contacts = new List<Contact>
            {
                new Contact { phones = new List<Contact.Phone> { new Contact.Phone(), new Contact.Phone() } },
                new Contact { phones = new List<Contact.Phone> { new Contact.Phone() } },
                new Contact(),
                null,
            };

            // The null entry counts toward the total of 4 but falls into no bucket. Two phones
            // count as more, one as one and none as zero. None of the three real contacts has an
            // email, so 3 land in email zero.
            var log = DataLogHelper.GenerateContactLog(contacts);

            Assert.Equal(4, log.count);
            Assert.Equal(1, log.phone.more);
            Assert.Equal(1, log.phone.one);
            Assert.Equal(1, log.phone.zero);
            Assert.Equal(3, log.email.zero);
        }

        [Fact]
        public void EBookLogHasOneRowPerExtension()
        {
            List<EBook> books = new List<EBook>
            {
                new EBook { extension = ".txt" }, new EBook { extension = ".txt" }, new EBook { extension = ".epub" },
            };

            // The log has one table row per extension, each with its own count: two for ".txt" and
            // one for ".epub".
            var log = DataLogHelper.GenerateEBookLog(books);

            Assert.Equal(3, log.count);
            Assert.Equal(2, log.table.Find(r => r.extension == ".txt").count);
            Assert.Single(log.table, r => r.extension == ".epub");
        }
    }
}
