/*
 * Checks SmartMatch abbreviation rules. A pattern matches when it takes, in order, a non-empty
 * prefix of every camel-case word, compared without regard to case. Skipping a word ("vc"),
 * stopping early ("vl"), adding extra letters, empty and null all fail. SplitCamelCase lower-cases
 * each word and also breaks before digits.
 */
using Starfish.Common.CommandLine;
using Xunit;

namespace Starfish.Tests.CommandLine
{
    public class SmartMatchTests
    {
        [Theory]
        [InlineData("VeryLongCommand", "VeryLongCommand", true)]
        [InlineData("VeryLongCommand", "verylongcommand", true)]
        [InlineData("VeryLongCommand", "VeLoComm", true)]
        [InlineData("VeryLongCommand", "vlc", true)]
        [InlineData("VeryLongCommand", "vl", false)]
        [InlineData("VeryLongCommand", "vc", false)]
        [InlineData("VeryLongCommand", "vlcx", false)]
        [InlineData("VeryLongCommand", "", false)]
        [InlineData("VeryLongCommand", null, false)]
        [InlineData("Run", "r", true)]
        [InlineData("UseSslCertificate", "usc", true)]
        [InlineData("Install", "Uninstall", false)]
        public void Pattern_must_take_a_prefix_of_every_word_in_order(string command, string pattern, bool expected)
        {
            Assert.Equal(expected, SmartMatch.IsMatch(command, pattern));
        }

        [Fact]
        public void Camel_case_splits_before_capitals_and_digits()
        {
            Assert.Equal(new[] { "use", "ssl", "certificate", "2" }, SmartMatch.SplitCamelCase("UseSslCertificate2"));
        }
    }
}
