/*
 * Checks that CheckRegFile rejects a missing registration file and one holding only the machine
 * id.
 */
using System.IO;
using Xunit;

namespace PriroTia.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void CheckRegFileRefusesMissingAndWrongKeys()
        {
            Fixture.Db();
            File.Delete(BLL.RegFileName);
            Assert.False(BLL.CheckRegFile());
            File.WriteAllText(BLL.RegFileName, BLL.LocalMachineId);
            Assert.False(BLL.CheckRegFile());
            File.Delete(BLL.RegFileName);
            // The machine id is expected to be exactly 20 characters.
            Assert.Equal(20, BLL.LocalMachineId.Length);
        }
    }
}
