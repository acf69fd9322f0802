/*
 * Checks that splitting a PRI into PRI % 8 and PRI / 8 lands on the named enum values, and that a
 * value past the facility table is not one of them.
 */
using System;
using syslog_server;
using Xunit;

public class MessageEntryTests
{
    // OnReceiveData takes PRI % 8 as the severity and PRI / 8 as the facility.
    [Theory]
    [InlineData(165, MessageEntryType.Notice, MessageEntryFacility.Local4)]
    [InlineData(191, MessageEntryType.Debug, MessageEntryFacility.Local7)]
    public void PriorityGivesSeverityAndFacility(int pri, MessageEntryType type, MessageEntryFacility facility)
    {
        // For 165: 165 = 20 * 8 + 5, giving Notice and Local4; for 191: 23 * 8 + 7, giving Debug
        // and Local7.
        Assert.True(Enum.IsDefined(typeof(MessageEntryType), pri % 8));
        Assert.True(Enum.IsDefined(typeof(MessageEntryFacility), pri / 8));
        Assert.Equal(type, (MessageEntryType)Enum.ToObject(typeof(MessageEntryType), pri % 8));
        Assert.Equal(facility, (MessageEntryFacility)Enum.ToObject(typeof(MessageEntryFacility), pri / 8));
    }

    [Fact]
    public void FacilityOutsideTheTableIsNotDefined()
    {
        // 192 / 8 is 24, one past Local7 at 23.
        Assert.False(Enum.IsDefined(typeof(MessageEntryFacility), 192 / 8));
    }
}
