/*
 * Checks that a DeviceLog serialized with Json.NET becomes a LogDataItem typed by its
 * GetClassName, here WelcomeLog, and that the value deserializes back with the same modal.
 */
using Newtonsoft.Json;
using PCSuitLibary.UserLog;
using PCSuitLibary.UserLog.Data;
using Xunit;

namespace PCSuit.Tests
{
    public class UserLogTests
    {
        [Fact]
        public void RecordBecomesLogItemUnderItsClassName()
        {
            DeviceLog log = new DeviceLog("X1", "4.0", "Brand", "100", "50", 3, 4, 1, 0, "2", 5, "true", "false", "true", "phone", null, "IE8", "1");
            LogDataItem item = new LogDataItem(log.GetClassName(), JsonConvert.SerializeObject(log));
            Assert.Equal("WelcomeLog", item.type);
            Assert.Equal("X1", JsonConvert.DeserializeObject<DeviceLog>(item.value).modal);
        }
    }
}
