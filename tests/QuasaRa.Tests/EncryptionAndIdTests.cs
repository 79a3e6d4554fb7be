using System;
using Xunit;

namespace QuasaRa.Tests
{
    public class EncryptionAndIdTests
    {
        public EncryptionAndIdTests()
        {
            // KEY is static, so each test starts from this key; the test at 691 changes it
            // mid-test.
            Sql_Connection_.KEY = "tests' key";
        }

        [Fact]
        public void DecryptUnderTheSameKeyGivesTheInputBack()
        {
            string stored = EN.Encrypt("Pune, 411001");

            Assert.NotEqual("Pune, 411001", stored);
            Assert.Equal("Pune, 411001", EN.Decrypt(stored));
        }

        [Fact]
        public void DecryptUnderAnotherKeyOrOfNoBase64IsBlocked()
        {
            string stored = EN.Encrypt("secret");
            Sql_Connection_.KEY = "another key";

            // A wrong key and input that is not base64 fail alike, with the same message.
            Assert.Equal("Resource Block Due To Security Purpose", Assert.Throws<Exception>(() => EN.Decrypt(stored)).Message);
            Assert.Equal("Resource Block Due To Security Purpose", Assert.Throws<Exception>(() => EN.Decrypt("not base64!")).Message);
        }

        [Fact]
        public void IdsIsNowAsDdMMyyHHmmssfff()
        {
            string today = DateTime.Now.ToString("ddMMyy");
            string id = Getid.ids();

            // ddMMyy, HHmmss and fff give 6 + 6 + 3 = 15 digits.
            Assert.Matches("^[0-9]{15}$", id);
            Assert.Equal(today, id.Substring(0, 6));
        }
    }
}
