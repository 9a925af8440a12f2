/*
 * xUnit tests that drive IniFile through loading, typed reads and writes, saving and clearing,
 * checking results against hand-written files and raw bytes. xUnit builds a new instance for each
 * test, so every test gets its own temporary directory, which Dispose removes along with its
 * files. Write puts raw text on disk in a chosen encoding and returns an IniFile already aimed at
 * it, so Load tests control exactly what is parsed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

namespace Mellator.Configuration.Tests
{
	public class IniFileTests : IDisposable
	{
		private readonly string _dir = Directory.CreateTempSubdirectory("inifile-tests-").FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		// Writes text to a file in the temporary folder and returns an IniFile pointing at it.
		private IniFile Write(string text, Encoding encoding)
		{
			IniFile ini = new IniFile();
			ini.FileName = Path.Combine(_dir, "test.ini");
			File.WriteAllText(ini.FileName, text, encoding);
			return ini;
		}

		// Load

		[Fact]
		public void Load_FillsValuesAndSections()
		{
			// The text mixes a top-level key, a comment, a blank line, an indented header and key,
			// and a bare key; the asserts expect only top plus the two Page keys, with flag stored
			// as null.
			IniFile ini = Write("top=1\n; comment\n\n   [Page]\n  Size=A4\nflag\n", Encoding.UTF8);
			ini.Load();
			Assert.Single(ini.Values);
			Assert.Equal("1", ini.Values["top"]);
			Assert.Single(ini.Sections);
			Assert.Equal(2, ini.Sections["Page"].Count);
			Assert.Equal("A4", ini.Sections["Page"]["Size"]);
			Assert.Null(ini.Sections["Page"]["flag"]);
		}

		[Fact]
		public void Load_UsesTheSetEncoding()
		{
			// In Latin1 é is a single byte that is not valid UTF-8 on its own, so the match passes
			// only when Load decodes with the Encoding set here.
			IniFile ini = Write("name=café\n", Encoding.Latin1);
			ini.Encoding = Encoding.Latin1;
			ini.Load();
			Assert.Equal("café", ini.Values["name"]);
		}

		[Fact]
		public void Load_WithoutFileName_Throws()
		{
			// Assert.Throws matches the exact type, so this expects a plain Exception rather than
			// a subclass.
			Assert.Throws<Exception>(() => new IniFile().Load());
		}

		[Fact]
		public void Load_MissingFile_ThrowsFileNotFound()
		{
			IniFile ini = new IniFile();
			ini.FileName = Path.Combine(_dir, "missing.ini");
			Assert.Throws<FileNotFoundException>(() => ini.Load());
		}

		[Theory]
		[InlineData("[Page")]
		[InlineData("[]")]
		public void Load_BadSectionTag_NamesTheLine(string tag)
		{
			IniFile ini = Write("top=1\n" + tag + "\n", Encoding.UTF8);
			Exception ex = Assert.Throws<Exception>(() => ini.Load());
			// The bad tag sits on the second line, so the message must count lines from 1.
			Assert.Contains("line 2", ex.Message);
			// Opening with FileShare.None succeeds only if Load released the file after throwing.
			new FileStream(ini.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
		}

		[Theory]
		[InlineData("[Page]\n[PAGE]\n")]
		[InlineData("[Page]\nSize=A4\nsize=A5\n")]
		public void Load_RepeatedSectionOrKey_Throws(string text)
		{
			IniFile ini = Write(text, Encoding.UTF8);
			// Each case repeats a name differing only in letter case, so the expected exception
			// shows that names and keys compare case-insensitively.
			Assert.Throws<ArgumentException>(() => ini.Load());
			new FileStream(ini.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
		}

		// ReadSetting

		[Fact]
		public void ReadSetting_IgnoresCase()
		{
			IniFile ini = Write("[Page]\nName=A4\nWidth=210\nScale=1.5\n", Encoding.UTF8);
			ini.Load();
			Assert.Equal("A4", ini.ReadSetting("PAGE", "name", "none"));
			Assert.Equal(210, ini.ReadSetting("page", "WIDTH", 0));
			Assert.Equal(1.5, ini.ReadSetting("Page", "scale", 0.0));
		}

		[Fact]
		public void ReadSetting_MissingOrUnparsable_GivesDefault()
		{
			IniFile ini = new IniFile();
			ini.WriteSetting("Page", "Name", "A4");
			Assert.Equal("none", ini.ReadSetting("Fonts", "Name", "none"));
			Assert.Equal("none", ini.ReadSetting("Page", "Size", "none"));
			// A4 parses as neither int nor double, so the supplied default comes back.
			Assert.Equal(7, ini.ReadSetting("Page", "Name", 7));
			Assert.Equal(2.5, ini.ReadSetting("Page", "Name", 2.5));
		}

		// WriteSetting

		[Fact]
		public void WriteSetting_AddsOrOverwrites()
		{
			IniFile ini = new IniFile();
			ini.WriteSetting("Page", "Name", "A4");
			ini.WriteSetting("PAGE", "name", "A5");
			ini.WriteSetting("Page", "Width", 210);
			Assert.Single(ini.Sections);
			Assert.Equal("A5", ini.Sections["Page"]["Name"]);
			Assert.Equal("210", ini.Sections["Page"]["Width"]);
		}

		[Fact]
		public void WriteSetting_Double_UsesInvariantCulture()
		{
			CultureInfo saved = CultureInfo.CurrentCulture;
			// German formatting uses a comma as decimal separator, so this shows 1.5 is stored as
			// 1.5 and parsed back the same way.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				IniFile ini = new IniFile();
				ini.WriteSetting("Page", "Scale", 1.5);
				Assert.Equal("1.5", ini.ReadSetting("Page", "Scale", "none"));
				Assert.Equal(1.5, ini.ReadSetting("Page", "Scale", 0.0));
			}
			finally
			{
				CultureInfo.CurrentCulture = saved;
			}
		}

		// Save

		[Fact]
		public void Save_WritesUtf16ThatLoadReadsBack()
		{
			IniFile ini = new IniFile();
			ini.FileName = Path.Combine(_dir, "saved.ini");
			ini.Values.Add("top", "1");
			ini.WriteSetting("Page", "Size", "A4");
			ini.WriteSetting("Fonts", "Body", "Serif");
			ini.Save();

			byte[] bytes = File.ReadAllBytes(ini.FileName);
			// FF FE is the UTF-16 little-endian byte order mark, the encoding expected when none
			// is set.
			Assert.Equal(0xFF, bytes[0]);
			Assert.Equal(0xFE, bytes[1]);

			IniFile loaded = new IniFile();
			loaded.FileName = ini.FileName;
			loaded.Load();
			Assert.Single(loaded.Values);
			Assert.Equal("1", loaded.Values["top"]);
			Assert.Equal(2, loaded.Sections.Count);
			Assert.Equal("A4", loaded.ReadSetting("Page", "Size", "none"));
			Assert.Equal("Serif", loaded.ReadSetting("Fonts", "Body", "none"));
		}

		[Fact]
		public void Save_UsesTheSetEncoding()
		{
			IniFile ini = new IniFile();
			ini.FileName = Path.Combine(_dir, "saved.ini");
			ini.Encoding = Encoding.Latin1;
			ini.WriteSetting("Page", "Name", "café");
			ini.Save();
			// Expected layout is the header, then the key indented by two spaces, then a blank
			// line closing the section, using the platform newline.
			string expected = string.Format("[Page]{0}  Name=café{0}{0}", Environment.NewLine);
			Assert.Equal(Encoding.Latin1.GetBytes(expected), File.ReadAllBytes(ini.FileName));
		}

		[Fact]
		public void Save_WithoutFileName_Throws()
		{
			Assert.Throws<Exception>(() => new IniFile().Save());
		}

		// Clear

		[Fact]
		public void Clear_EmptiesValuesAndSections()
		{
			IniFile ini = new IniFile();
			ini.Values.Add("top", "1");
			ini.WriteSetting("Page", "Size", "A4");
			ini.Clear();
			Assert.Empty(ini.Values);
			Assert.Empty(ini.Sections);
		}
	}
}
