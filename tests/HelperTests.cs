using System;
using Xunit;

namespace eetw.Tests
{
    public class HelperTests
    {
        [Theory]
        [InlineData(5, 1)]
        [InlineData(8, 2)]
        [InlineData(11, 3)]
        [InlineData(2, 4)]
        public void GetQuarterCountsFromApril(int month, int quarter)
        {
            Assert.Equal(quarter, new Funkce().GetQuarter(new DateTime(2024, month, 15)));
        }

        [Fact]
        public void GetLastDateOfMonthKnowsLeapFebruary()
        {
            Assert.Equal(new DateTime(2024, 2, 29), new Funkce().GetLastDateOfMonth(new DateTime(2024, 2, 3)));
        }

        [Fact]
        public void FormatBkpDashesTwentyBytesOnly()
        {
            byte[] sha1 = new byte[20];
            for (int i = 0; i < sha1.Length; i++)
            {
                sha1[i] = (byte)(i * 13);
            }
            Assert.Equal("000D1A27-34414E5B-6875828F-9CA9B6C3-D0DDEAF7", new EetSender().formatBkp(sha1));
            Assert.Equal("AB01", new EetSender().formatBkp(new byte[] { 0xAB, 0x01 }));
        }
    }
}
