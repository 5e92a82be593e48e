/*
 * Each test writes INI text to a temporary file and loads it with iniFile. It then checks
 * GetString for trimming, for section and key names matched without regard to case, and for the
 * caller's default when the file, section or key is missing. It also checks which strings
 * GetBoolean accepts.
 */
#region Using Statements
using System.IO;
using iniFile;
using Xunit;
#endregion

namespace Model3D.Tests
{
    /// <summary>
    /// The rules of INIFiles: section and key lookup, case, defaults and GetBoolean.
    /// </summary>
    public class INIFilesTests
    {
        private static INIFiles Read(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            INIFiles ini = new INIFiles();
            ini.iniFile(file);
            // Deleting the file right away is fine because iniFile has already copied every pair
            // into memory.
            File.Delete(file);
            return ini;
        }

        [Fact]
        public void FindsTheKeyInItsOwnSectionWithoutRegardToCase()
        {
            // Both the name and the value of Color have spaces around them, and the parser trims
            // both.
            INIFiles ini = Read("[OTHER]\ncolor=red\n[Model3D]\n Color = black \n");

            Assert.Equal("black", ini.GetString("MODEL3D", "color", "blue"));
            Assert.Equal("red", ini.GetString("other", "COLOR", "blue"));
        }

        [Fact]
        public void GivesTheDefaultForAMissingFileSectionOrKey()
        {
            INIFiles missing = new INIFiles();
            missing.iniFile(Path.Combine(Path.GetTempPath(), "no-such-options.ini"));
            INIFiles ini = Read("[OTHER]\nwindowWidth=640\n[MODEL3D]\ncolor=black\n");

            Assert.Equal("800", missing.GetString("MODEL3D", "windowWidth", "800"));
            Assert.Equal("800", ini.GetString("NONE", "windowWidth", "800"));
            Assert.Equal("800", ini.GetString("MODEL3D", "windowWidth", "800"));
        }

        [Fact]
        public void GetBooleanReadsTrueOrFalseInAnyCaseElseTheDefault()
        {
            INIFiles ini = Read("[MODEL3D]\nfullscreen=TRUE\nsound=False\nmusic=yes\n");

            Assert.True(ini.GetBoolean("MODEL3D", "fullscreen", false));
            Assert.False(ini.GetBoolean("MODEL3D", "sound", true));
            // "yes" does not parse as a boolean, so the default of true comes back. On the next
            // line the missing key reaches TryParse as null, which also falls to the default.
            Assert.True(ini.GetBoolean("MODEL3D", "music", true));
            Assert.False(ini.GetBoolean("MODEL3D", "none", false));
        }
    }
}
