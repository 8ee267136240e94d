/*
 * Holds one parsed block of a block-structured text data file as an ordered list of comments,
 * keywords, attributes and nested sections, and writes that list back out as lines. CreateRootItem
 * feeds the file's lines to ReadContent, which sorts each trimmed line by kind, gathers the lines
 * of each tag block up to its matching end tag and hands them to CreateNew, which parses them
 * recursively into a child section. Readers and writers look up children by name, ignoring case,
 * and writes reuse an existing attribute or append a new one. GetContent walks the same item list
 * in order, so comments and blank lines keep their positions on output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using OndeoSystems.Em2s;

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// Parsed sections are named by their tag text without any begin prefix, while the root has no
    /// name and no tags; the debugger shows the name in angle brackets.
    /// </summary>
    [DebuggerDisplay("<{Name}>")]
    public class MohidDataFileSection : MohidDataFileItem
    {
        #region Fields

        /// <summary>
        /// Children in file order, which is the order GetContent writes; every addition in this
        /// class appends at the end.
        /// </summary>
        private readonly List<MohidDataFileItem> items = new List<MohidDataFileItem>();
        /// <summary>
        /// Literal start and end tag lines written around the children; they stay empty for the
        /// root, so it writes only its children.
        /// </summary>
        private string startTagName = string.Empty;
        private string endTagName = string.Empty;

        #endregion

        /// <summary>
        /// Sections built here leave NameAttributeValue null, so GetSectionUsingNameValueAttribute
        /// skips them.
        /// </summary>
        public MohidDataFileSection(string sectionName, string startTagName, string endTagName)
        {
            Name = sectionName;
            this.startTagName = startTagName;
            this.endTagName = endTagName;
        }

        /// <summary>
        /// Used by parsing; the tag fields stay empty until CreateNew fills them, and Name stays
        /// null for the root.
        /// </summary>
        private MohidDataFileSection()
        {
        }

        #region Public Properties

        public string Name
        {
            get;
            private set;
        }

        public string NameAttributeValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Live list: changes made through it alter what GetContent writes, unlike Attributes and
        /// Sections, which are copies taken at call time.
        /// </summary>
        public List<MohidDataFileItem> Elements
        {
            get { return items; }
        }

        public ReadOnlyCollection<MohidDataFileAttribute> Attributes
        {
            get
            {
                return new ReadOnlyCollection<MohidDataFileAttribute>(items.OfType<MohidDataFileAttribute>().ToList());
            }
        }

        public ReadOnlyCollection<MohidDataFileSection> Sections
        {
            get
            {
                return new ReadOnlyCollection<MohidDataFileSection>(items.OfType<MohidDataFileSection>().ToList());
            }
        }

        #endregion

        #region Public Methods

        public MohidDataFileAttribute GetAttribute(string name)
        {
            // SingleOrDefault throws InvalidOperationException when two attributes share the name
            // ignoring case, so every typed getter below also throws then rather than picking one.
            return Attributes.SingleOrDefault(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public MohidDataFileSection GetSection(string name)
        {
            // Throws when two child sections share the name; use GetSections for repeated blocks.
            return items.OfType<MohidDataFileSection>().SingleOrDefault(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public MohidDataFileSection GetSectionUsingNameValueAttribute(string name)
        {
            // Returns the first match when several sections carry the same NAME value; sections
            // with a blank NAME are skipped, so Equals never runs on null.
            return Sections.Where(c => !string.IsNullOrWhiteSpace(c.NameAttributeValue)).FirstOrDefault(c => c.NameAttributeValue.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public IEnumerable<MohidDataFileSection> GetSections(string name)
        {
            return items.OfType<MohidDataFileSection>().Where(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public MohidDataFileSection GetOrCreateSection(string name, string startTagName, string endTagName)
        {
            // Matches on Name only; the tag arguments are used only when a section must be
            // created, and the new section goes after all existing items.
            var section = Sections.SingleOrDefault(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

            if (section == null)
            {
                section = new MohidDataFileSection(name, startTagName, endTagName);

                items.Add(section);
            }

            return section;
        }

        public MohidDataFileSection GetOrCreateSectionUsingNameValueAttribute(string name)
        {
            // Unlike the lookup above, this throws when two sections carry the same NAME value.
            var section = Sections.Where(c => !string.IsNullOrWhiteSpace(c.NameAttributeValue)).SingleOrDefault(c => c.NameAttributeValue.Equals(name, StringComparison.InvariantCultureIgnoreCase));

            if (section == null)
            {
                // The new section's Name is the NAME value itself, while parsed property blocks
                // are named from their tag, so find it again through its NAME value rather than
                // GetSection.
                section = new MohidDataFileSection(name, "<beginproperty>", "<endproperty>");
                section.WriteAttribute("NAME", name);
                section.NameAttributeValue = name;

                items.Add(section);
            }

            return section;
        }

        public MohidDataFileSection CreateSection(string name, string startTagName, string endTagName)
        {
            var section = new MohidDataFileSection(name, startTagName, endTagName);

            items.Add(section);

            return section;
        }

        public void RemoveSection(MohidDataFileSection section)
        {
            items.Remove(section);
        }

        public void Clear()
        {
            items.Clear();
        }

        public double GetAttributeValue(string attributeName, double defaultValue)
        {
            var attribute = GetAttribute(attributeName);

            return attribute == null ? defaultValue : attribute.GetDoubleValue();
        }

        public T GetAttributeValue<T>(string attributeName, T defaultValue)
        {
            var attribute = GetAttribute(attributeName);

            // T must be an enum type; the stored integer becomes the member with that value, and
            // Enum.ToObject accepts numbers no member declares.
            return attribute == null ? defaultValue : (T)Enum.ToObject(typeof(T), attribute.GetIntValue());
        }

        public string GetAttributeValue(string attributeName, string defaultValue)
        {
            var attribute = GetAttribute(attributeName);

            return attribute == null ? defaultValue : attribute.StringValue;
        }

        public int GetAttributeValue(string attributeName, int defaultValue)
        {
            var attribute = GetAttribute(attributeName);

            return attribute == null ? defaultValue : attribute.GetIntValue();
        }

        public bool GetAttributeValue(string attributeName, bool defaultValue)
        {
            var attribute = GetAttribute(attributeName);

            return attribute == null ? defaultValue : attribute.GetBooleanValue();
        }

        public DateTime GetAttributeValue(string attributeName, DateTime defaultValue)
        {
            var attribute = GetAttribute(attributeName);

            return attribute == null ? defaultValue : attribute.GetTimeValue();
        }

        public void WriteAttribute(string attributeName, string value)
        {
            GetOrCreateAttribute(attributeName).StringValue = value;
        }

        public void WriteAttribute(string attributeName, params double[] value)
        {
            GetOrCreateAttribute(attributeName).SetValue(value);
        }

        public void WriteTimeSpanAttribute(string attributeName, TimeSpan value)
        {
            // Writes whole seconds after a leading "0." token, e.g. 90 minutes gives "0. 5400.";
            // Convert.ToInt32 rounds fractional seconds to the nearest integer, ties to even, and
            // throws OverflowException outside int range.
            var timeValue = string.Format(CultureInfo.InvariantCulture, "0. {0}.", Convert.ToInt32(value.TotalSeconds));

            WriteAttribute(attributeName, timeValue);
        }

        public void WriteAttribute(string attributeName, params int[] value)
        {
            GetOrCreateAttribute(attributeName).SetValue(value);
        }

        public void WriteAttribute(string attributeName, bool value)
        {
            GetOrCreateAttribute(attributeName).SetValue(value);
        }

        public void WriteAttribute(string attributeName, DateTime value)
        {
            GetOrCreateAttribute(attributeName).SetValue(value);
        }

        public void WriteEnumAttribute<T>(string attributeName, T value)
        {
            // Stores the enum's underlying number, the form GetAttributeValue<T> reads back
            // through GetIntValue.
            var enumValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            GetOrCreateAttribute(attributeName).SetValue(enumValue);
        }

        public void RemoveAttributeIfExists(string attributeName)
        {
            var attribute = GetAttribute(attributeName);

            // Only the attribute goes; comment lines that mention it stay in place.
            if (attribute != null) items.Remove(attribute);
        }

        #endregion

        #region Internal Methods

        internal static MohidDataFileSection CreateRootItem(string[] content)
        {
            var rootSection = new MohidDataFileSection();

            // Offset 1 makes parse errors report 1-based file lines.
            rootSection.ReadContent(content, 1);

            return rootSection;
        }

        /// <summary>
        /// Recurses through nested sections, so the root's output is the whole file in item order.
        /// </summary>
        internal override string[] GetContent()
        {
            var content = new List<string>();

            if (!string.IsNullOrWhiteSpace(startTagName)) content.Add(startTagName);

            foreach (var item in items) content.AddRange(item.GetContent());

            if(!string.IsNullOrWhiteSpace(endTagName)) content.Add(endTagName);

            return content.ToArray();
        }

        #endregion

        #region Private Methods

        private static MohidDataFileItem CreateNew(string blockName, string startTag, string endTag, string[] content, int fileLinePositionOffset)
        {
            var newBlock = new MohidDataFileSection();

            newBlock.Name = blockName;
            newBlock.startTagName = startTag;
            newBlock.endTagName = endTag;

            newBlock.ReadContent(content, fileLinePositionOffset);

            // NameAttributeValue is captured once at parse time; later writes to the NAME
            // attribute do not update it, and sections made by the public constructor leave it
            // null unless GetOrCreateSectionUsingNameValueAttribute sets it.
            var nameAttribute = newBlock.Attributes.FirstOrDefault(c => c.Name.Equals(@"NAME", StringComparison.OrdinalIgnoreCase));

            if (nameAttribute != null)
            {
                newBlock.NameAttributeValue = nameAttribute.StringValue;
            }

            return newBlock;
        }

        private MohidDataFileAttribute GetOrCreateAttribute(string name)
        {
            // Compares ordinally ignoring case and fails with the duplicate-keyword message
            // instead of choosing one when the name repeats.
            var matches = Attributes.Where(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();

            if (matches.Count > 1) throw new KeyNotFoundException(MohidResources.DuplicateKeyword.FormatCurrentCulture(name));

            var attribute = matches.FirstOrDefault();

            if (attribute == null)
            {
                // Before appending, drops every comment whose text contains the name,
                // case-sensitively, e.g. a commented-out "!DT : 60" line goes when DT is first
                // written.
                items.OfType<MohidDataFileComment>().Where(c => c.Comment.Contains(name)).ToList().ForEach(c => items.Remove(c));

                attribute = new MohidDataFileAttribute(name);

                items.Add(attribute);
            }

            return attribute;
        }

        private void ReadContent(string[] content, int fileLinePositionOffset)
        {
            var currentLineIndex = 0;

            while (currentLineIndex < content.Length)
            {
                // Only this copy is trimmed; block lines below are gathered untrimmed and trimmed
                // again when the child section parses them.
                var line = content[currentLineIndex].Trim();
                var lineNumberInFile = currentLineIndex + fileLinePositionOffset;

                currentLineIndex++;

                // comment
                if (string.IsNullOrWhiteSpace(line) || line[0] == '!')
                {
                    // Blank lines are stored as comment items too, so GetContent reproduces them.
                    items.Add(new MohidDataFileComment(line));
                }
                else
                {
                    // block
                    if (line[0] == '<')
                    {
                        // Rejects lines that are shorter than four characters, such as "<a>", or
                        // that do not close with '>', reporting this line.
                        if (line.Length < 4 || line.Last() != '>') throw new InvalidDataException(ProjectResources.InvalidStartBlockTag.FormatCurrentCulture(lineNumberInFile));

                        // count is every '<' in the line and is used as the bracket depth at both
                        // ends, e.g. "<<begin_field>>" gives count 2, inner "begin_field", prefix
                        // "<<" and postfix ">>".
                        var count = line.Count(c => c == '<');
                        var inner = line.Substring(count, line.Length - (count * 2));
                        var prefix = line.Substring(0, count);
                        var postfix = line.Substring(line.Length - count, count);
                        var startTag = line;
                        // The default end tag for tags without a begin prefix inserts a backslash,
                        // e.g. "<Grid>" closes with "<\Grid>".
                        var endTag = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}{2}", prefix, inner, postfix);

                        // Prefixes are tried in order: "begin_" exactly, then "Begin_" in any
                        // case, then "begin" and "Begin" exactly; the first hit strips the prefix
                        // from inner and builds the paired end tag, e.g. "<<begin_field>>" ends
                        // with "<<end_field>>" and is named "field".
                        if (inner.StartsWith("begin_", StringComparison.InvariantCulture))
                        {
                            inner = inner.Substring("begin_".Length, inner.Length - "begin_".Length);
                            endTag = string.Format(CultureInfo.InvariantCulture, "{0}end_{1}{2}", prefix, inner, postfix);
                        }
                        else if (inner.StartsWith("Begin_", StringComparison.OrdinalIgnoreCase))
                        {
                            inner = inner.Substring("Begin_".Length, inner.Length - "Begin_".Length);
                            endTag = string.Format(CultureInfo.InvariantCulture, "{0}End_{1}{2}", prefix, inner, postfix);
                        }
                        else if (inner.StartsWith("begin", StringComparison.Ordinal))
                        {
                            inner = inner.Substring("begin".Length, inner.Length - "begin".Length);
                            endTag = string.Format(CultureInfo.InvariantCulture, "{0}end{1}{2}", prefix, inner, postfix);
                        }
                        else if (inner.StartsWith("Begin", StringComparison.Ordinal))
                        {
                            inner = inner.Substring("Begin".Length, inner.Length - "Begin".Length);
                            endTag = string.Format(CultureInfo.InvariantCulture, "{0}End{1}{2}", prefix, inner, postfix);
                        }

                        var blockContent = new List<string>();

                        // A block without its end tag is rejected with its start tag's line.
                        while (true)
                        {
                            if (currentLineIndex == content.Length) throw new InvalidDataException(ProjectResources.InvalidStartBlockTag.FormatCurrentCulture(lineNumberInFile));

                            var blockLine = content[currentLineIndex];

                            // End tag matching ignores case and surrounding spaces, and the first
                            // matching line closes the block.
                            if (blockLine.Trim().Equals(endTag, StringComparison.OrdinalIgnoreCase))
                            {
                                // Section name is the inner tag text with any begin prefix
                                // removed, e.g. "<beginproperty>" gives the name "property".
                                // The block's content starts on the line after its start tag.
                                items.Add(CreateNew(inner, startTag, endTag, blockContent.ToArray(), lineNumberInFile + 1));

                                currentLineIndex++;
                                break;
                            }

                            // Lines are kept raw, nested blocks included, for the child's
                            // ReadContent to parse in turn.
                            blockContent.Add(blockLine);

                            currentLineIndex++;
                        }
                    }
                    else
                    {
                        // keyword
                        if (!line.Contains(':'))
                        {
                            // A line with no colon is kept as a bare keyword.
                            items.Add(new MohidDataFileKeyWord(line.Trim()));
                        }
                        else
                        {
                            // Only the first colon splits, so a value that itself holds a colon,
                            // such as a drive-letter path, is kept whole.
                            var parts = line.Split(':', 2);

                            // A colon with nothing before it, such as ": 5", is rejected with this
                            // line's number.
                            if (parts.Length < 1 || string.IsNullOrWhiteSpace(parts[0])) throw new InvalidDataException(ProjectResources.InvalidDataFileParameter.FormatCurrentCulture(lineNumberInFile));

                            if (parts.Length == 2)
                            {
                                items.Add(new MohidDataFileAttribute(parts[0], parts[1]));
                            }
                            else
                            {
                                items.Add(new MohidDataFileAttribute(parts[0], string.Empty));
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
