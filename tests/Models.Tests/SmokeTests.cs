using System.IO;
using Utility;
using Xunit;

namespace Models.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Md5()
        {
            var f = Path.GetTempFileName();
            File.WriteAllText(f, "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypto.GetMD5HashFromFile(f));
        }
    }
}
