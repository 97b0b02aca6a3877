/*
 * Tests that a symbol picklist name is "SSPL$" followed by the class and property joined with "_".
 * Such names are recognised by that prefix ignoring case, while the bare "SSPL", a plain name and
 * null are rejected.
 */
using Autodesk.ZenlaTro.ProjectManager.SymbolPicklists;
using Xunit;

namespace ProjectManager.Tests
{
    public class SymbolPicklistTests
    {
        [Fact]
        public void SymbolPicklistNamesAreRecognisedByTheirPrefix()
        {
            string name = PnPSymbolPicklistHelper.GetPicklistName("Pump", "Type");
            Assert.Equal("SSPL$Pump_Type", name);
            Assert.True(PnPSymbolPicklistHelper.IsSymbolPicklistName(name));
            Assert.True(PnPSymbolPicklistHelper.IsSymbolPicklistName("sspl$valve_style"));
            Assert.False(PnPSymbolPicklistHelper.IsSymbolPicklistName("SSPL"));
            Assert.False(PnPSymbolPicklistHelper.IsSymbolPicklistName("Pump_Type"));
            Assert.False(PnPSymbolPicklistHelper.IsSymbolPicklistName(null));
        }
    }
}
