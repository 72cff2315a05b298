/*
 * Checks that the Zoom topic takes its caption and text from the resources, with each escaped
 * backslash-n turned into a line break, and that hiding help blanks both.
 */
using ZALRIVIO.CustomEntities;
using ZALRIVIO.Properties;
using Xunit;

namespace ZALRIVIO.Tests
{
    public class ContextHelpTests
    {
        [Fact]
        public void ShowsTheTopicFromTheResourcesOnlyWhileHelpIsShown()
        {
            var help = new ZALRIVIOContextHelpManagerEntity(true);

            help.ShowContextHelp(ContextHelpId.Zoom);

            Assert.Equal("Zoom", help.Caption);
            Assert.Equal(Resources.ContextHelpZoom.Replace("\\n", "\n"), help.HelpText);
            // These two checks require the resource text to hold at least one escaped pair, so the
            // replacement above is really tested.
            Assert.Contains("\n", help.HelpText);
            Assert.DoesNotContain("\\n", help.HelpText);

            help.IsContextHelpHidden = true;

            Assert.Equal(string.Empty, help.Caption);
            Assert.Equal(string.Empty, help.HelpText);
        }
    }
}
