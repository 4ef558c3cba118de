using Xunit;

namespace eetw.Tests
{
    public class StoredPasswordTests
    {
        [Fact]
        public void WrongStoredPasswordEndsWith1005()
        {
            EetwRun run = new EetwRun("spatne", EetwRun.Sale);
            Assert.Equal(1005 % 256, run.Start());
        }

        [Fact]
        public void StoredPasswordLoadsKeyAndMissingFieldEndsWith1006()
        {
            EetwRun run = new EetwRun(EetwRun.Password, EetwRun.Sale.Replace("porad_cis=\"0/6460/ZQ42\"", ""));
            Assert.Equal(1006 % 256, run.Start());
        }
    }
}
