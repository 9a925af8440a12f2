/*
 * Holds INI data in memory as case-insensitive dictionaries: one for values that appear before any
 * section header, and one that maps section names to their own values. Load parses a file line by
 * line into these maps and adds to whatever they already hold. ReadSetting and WriteSetting query
 * and change the maps, and convert numbers with the invariant culture. Save overwrites the file
 * with the whole in-memory state. Call Clear before reloading, because Load adds entries and
 * raises on duplicate keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;

namespace Mellator.Configuration
{
	 /// <summary>
	 /// Reads an Ini file, and allows you to get and set values.</summary>
	 /// <remarks>See also: <see cref="http://en.wikipedia.org/wiki/Ini_file"/></remarks>
	 [System.Runtime.InteropServices.ComVisible(false)]
	 internal class IniFile
	 {
		  [System.Runtime.InteropServices.ComVisible(false)]
		  internal class ValueCollection : Dictionary<String, String>
		  {
				/// <summary>
				/// Keys are compared using the current culture while ignoring case, so "Width" and
				/// "width" refer to the same entry.
				/// </summary>
				public ValueCollection()
					 : base(StringComparer.CurrentCultureIgnoreCase)
				{
				}
		  }

		  [System.Runtime.InteropServices.ComVisible(false)]
		  internal class SectionCollection : Dictionary<string, ValueCollection>
		  {
				public SectionCollection()
					 : base(StringComparer.CurrentCultureIgnoreCase)
				{
				}
		  }

		  private string _FileName;
		  private ValueCollection _values = new ValueCollection();
		  private SectionCollection _sections = new SectionCollection();
		  /// <summary>
		  /// When this is null, Load lets StreamReader pick its default, and Save writes with
		  /// _default_encoding, which is UTF-16.
		  /// </summary>
		  private Encoding _encoding;
		  Encoding _default_encoding = Encoding.Unicode;
		  public string FileName
		  {
				get { return _FileName; }
				set
				{
					 _FileName = value;
				}
		  }

		  public ValueCollection Values
		  {
				get { return _values; }
				set { _values = value; }
		  }

		  public SectionCollection Sections
		  {
				get { return _sections; }
				set { _sections = value; }
		  }

		  public Encoding Encoding
		  {
				get { return _encoding; }
				set { _encoding = value; }
		  }

		  public void WriteSetting(string section, string name, string value)
		  {
				// Writing to a section that does not exist yet creates it, and writing an existing
				// name replaces its value.
				if (!_sections.ContainsKey(section))
				{
					 _sections.Add(section, new ValueCollection());
				}
				ValueCollection vals = _sections[section];
				if (!vals.ContainsKey(name))
				{
					 vals.Add(name, value);
				}
				else
				{
					vals[name] = value;
				}
		  }

		  public void WriteSetting(string section, string name, int value)
		  {
				// The invariant culture keeps the text in the form that ReadSetting parses, for
				// example "1.5" rather than "1,5".
				WriteSetting(section, name, value.ToString(CultureInfo.InvariantCulture));
		  }

		  public void WriteSetting(string section, string name, double value)
		  {
				WriteSetting(section, name, value.ToString(CultureInfo.InvariantCulture));
		  }

		  public string ReadSetting(string section, string name, string defaultValue)
		  {
				if (!_sections.ContainsKey(section))
				{
					 return defaultValue;
				}
				ValueCollection vals = _sections[section];
				if (!vals.ContainsKey(name))
				{
					 return defaultValue;
				}
				return vals[name];
		  }

		  public int ReadSetting(string section, string name, int defaultValue)
		  {
				int ret;
				string s = this.ReadSetting(section, name, null);
				if (s == null)
				{
					 return defaultValue;
				}
				// The default is returned both for missing values and for text that fails to
				// parse, such as "abc" or "1.5".
				if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
				{
					 return ret;
				}
				return defaultValue;
		  }

		  public double ReadSetting(string section, string name, double defaultValue)
		  {
				double ret;
				string s = this.ReadSetting(section, name, null);
				if (s == null)
				{
					 return defaultValue;
				}
				// NumberStyles.Float accepts "1e3" as 1000, but it rejects "1,000", which then
				// returns defaultValue.
				if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out ret))
				{
					 return ret;
				}
				return defaultValue;
		  }

		  public void Load()
		  {
				if (string.IsNullOrEmpty(_FileName))
				{
					 throw new Exception("You must set the FilePath property before you try to load the ini file.");
				}

				if (!File.Exists(_FileName))
				{
					throw new FileNotFoundException(string.Format("The ini file '{0}' does not exist.", _FileName));
				}

				String line;
				int lineNum = 0;
				TextReader reader;
				if (_encoding != null)
				{
					 reader = new StreamReader(_FileName, _encoding, false);
				}
				else
				{
					reader = new StreamReader(_FileName);
				}
				// Lines before the first header go into _values, and each header switches the
				// target to the new section.
				ValueCollection section_values = _values;
				try
				{
					while (reader.Peek() >= 0)
					{
						 lineNum++;

						 line = reader.ReadLine();
						 // Stripping leading whitespace lets indented lines such as "  key=value"
						 // parse. Trailing spaces are kept, so "a = b" gives key "a " and value "
						 // b".
						 line = line.TrimStart();

						 //Ignore blank lines, or comments.
						 if (!line.Trim().StartsWith(";"))
						 {
							 string key = null;
							 string value = null;

							  //Check whether its a section header.
							  if (line.StartsWith("["))
							  {
									line = line.Trim();
									if (!line.EndsWith("]", StringComparison.Ordinal))
									{
										 throw new Exception(string.Format("Unfinished section tag in ini file '{0}' line {1}: {2}", _FileName, lineNum, line));
									}
									else
									{
										 // "[Main]" yields "Main", while "[]" yields an empty name
										 // and throws.
										 key = line.Substring(1, line.Length - 2);
										 if (string.IsNullOrEmpty(key))
										 {
											  throw new Exception(string.Format("Section tag is blank in ini file '{0}' line {1}: {2}", _FileName, lineNum, line));
										 }
										 else
										 {
											  section_values = new ValueCollection();
											  // Dictionary.Add throws if this section is already
											  // loaded or appears twice in the file.
											  _sections.Add(key, section_values);
										 }
									}
							  }
							  else
							  {
								  int equalsPos = line.IndexOf('=');
								  if (equalsPos >= 0)
								  {
									 key = line.Substring(0, equalsPos);
									 value = line.Substring(equalsPos + 1);
								  }
								  else
								  {
									 // A line with no '=' is stored as a key with a null value. A
									 // blank line becomes the key "", which is skipped below.
									 key = line;
								  }
								  if (key != "")
								  {
									// A repeated key within one section throws here.
									section_values.Add(key, value);
								  }
							  }
						 }
					}
				}
				finally
				{
					 // The reader is closed even when parsing throws, and entries added before the
					 // error stay in the maps.
					 reader.Close();
				}
		  }

		  public void Save()
		  {
				if (_FileName == null)
				{
					 throw new Exception("You must set the FilePath property before you try to load the ini file.");
				}
				StreamWriter sw;
				if (_encoding != null)
				{
					 // Passing false for append truncates any existing file.
					 sw = new StreamWriter(_FileName, false, _encoding);
				}
				else
				{
					 sw = new StreamWriter(_FileName, false, _default_encoding);
				}

				String fileContents = "";

				//add the values
				foreach (KeyValuePair<string, string> val in _values)
				{
					 // Top-level values are written before any header so that Load puts them back
					 // into _values. A null value is written as "key=" and reloads as "".
					 fileContents += string.Format("{0}={1}" + sw.NewLine, val.Key, val.Value);
				}

				foreach (KeyValuePair<string, ValueCollection> section in _sections)
				{
					 fileContents += "[" + section.Key + "]" + sw.NewLine;
					 foreach (KeyValuePair<string, string> val in section.Value)
					 {
						  // The two-space indent is removed again by TrimStart in Load.
						  fileContents += string.Format("  {0}={1}" + sw.NewLine, val.Key, val.Value);
					 }
					 fileContents += sw.NewLine;
				}

				sw.Write(fileContents);
				sw.Close();
		  }

		  /// <summary>
		  /// Both maps are emptied, but FileName and Encoding are kept.
		  /// </summary>
		  public void Clear()
		  {
			  _values.Clear();
			  _sections.Clear();
		  }
	 }
}
