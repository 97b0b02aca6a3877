/*
 * Checks that GetExpired reports expiry with zero days remaining and that the time bomb reports
 * itself disabled.
 */
using Xunit;

namespace SpecAndCatalogEditor.Tests
{
    public class TimeBombTests
    {
        [Fact]
        public void TheExpiryDateHasPassedAndTheBombStaysDisabled()
        {
            int remainingDays;
            Assert.True(Autodesk.ZenlaTro.TimeBomb.GetExpired(out remainingDays));
            Assert.Equal(0, remainingDays);
            Assert.False(Autodesk.ZenlaTro.TimeBomb.IsEnabled);
        }
    }
}
