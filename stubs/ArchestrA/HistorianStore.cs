// Stand-in for the Wonderware historian client API (ArchestrA): keeps tags in memory and appends
// written values and events to text files. Not the real client.
//
// Tags live in memory for the life of the process, one table per server name (case-insensitive),
// shared by every HistorianAccess. Tag keys count up from 1 and are unique in the process.
//
// Written values and events are appended to files in the folder named by the environment variable
// ARCHESTRA_HISTORIAN_FOLDER (read on every write; the folder is created if missing). When the
// variable is unset or blank, they are not kept. UTF-8, lines end with "\n", no
// header line, one file per kind for all servers.
//
// values.csv: one line per value, comma separated, fields with a comma, quote or line break in
// double quotes (a quote doubled):
//     TagName,TagKey,UtcTime,Value,OpcQuality
//     Tank.Level,1,2024-01-02T03:04:05.0000000Z,12.5,192
//   UtcTime is the round-trip format ("o") in UTC; Value in the invariant culture (doubles "R",
//   dates "o", null empty); OpcQuality decimal.
//
// events.txt: one line per event, tab separated; in every field a backslash, tab, CR and LF are
// written as \\, \t, \r and \n:
//     EventTime<TAB>ID<TAB>Type{<TAB>PropertyName<TAB>PropertyType<TAB>PropertyValue}
//   EventTime is the round-trip format ("o") of the time as given (no suffix for an unspecified
//   Kind, Z for UTC, an offset for local). ID is a Guid ("D"). Each property takes three fields in
//   the order added: name, the enum member name of its type, and its value as in values.csv.
//
// Query answers can be set by environment variables: ARCHESTRA_HISTORIAN_VERSION (default
// 11.5.4001.0) and ARCHESTRA_HISTORIAN_HOURS_PER_BLOCK (default 24).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ArchestrA
{
    /// <summary>
    /// Tags per server and the value and event files; shared by all HistorianAccess objects.
    /// </summary>
    internal static class HistorianStore
    {
        internal const string FolderVariable = "ARCHESTRA_HISTORIAN_FOLDER";
        internal const string VersionVariable = "ARCHESTRA_HISTORIAN_VERSION";
        internal const string HoursPerBlockVariable = "ARCHESTRA_HISTORIAN_HOURS_PER_BLOCK";

        private const string ValuesFileName = "values.csv";
        private const string EventsFileName = "events.txt";

        /// <summary>
        /// Guards every table, the key counter and the files.
        /// </summary>
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Server> servers = new Dictionary<string, Server>(StringComparer.OrdinalIgnoreCase);
        private static uint lastTagKey;

        internal static Server GetServer(string serverName)
        {
            var name = serverName.Trim();
            lock (sync)
            {
                if (!servers.TryGetValue(name, out var server))
                {
                    server = new Server(name);
                    servers.Add(name, server);
                }

                return server;
            }
        }

        /// <summary>
        /// Text of a value in the invariant culture; null gives an empty string.
        /// </summary>
        internal static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case DateTime t:
                    return t.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset t:
                    return t.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static string CsvField(string text)
        {
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        private static string TabField(string text)
        {
            return (text ?? string.Empty)
                .Replace("\\", "\\\\")
                .Replace("\t", "\\t")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n");
        }

        /// <summary>
        /// Appends the lines to the file; without a folder they are dropped. Call inside the lock.
        /// </summary>
        private static bool Append(string fileName, List<string> lines, out HistorianAccessError error)
        {
            var folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrWhiteSpace(folder))
            {
                error = null;
                return true;
            }

            var text = new StringBuilder();
            foreach (var line in lines)
                text.Append(line).Append('\n');

            try
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, fileName), text.ToString());
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                error = new HistorianAccessError(HistorianAccessError.ErrorTypeValue.HistorianDesktopIO, 0x05,
                    "Cannot write " + fileName + " in '" + folder + "': " + ex.Message);
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// The tags of one historian server.
        /// </summary>
        internal class Server
        {
            private readonly Dictionary<string, TagEntry> tagsByName = new Dictionary<string, TagEntry>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<uint, TagEntry> tagsByKey = new Dictionary<uint, TagEntry>();

            internal Server(string name)
            {
                Name = name;
            }

            internal string Name { get; private set; }

            /// <summary>
            /// A copy of the stored tag, or false with an error for an unknown name.
            /// </summary>
            internal bool TryGetTag(string tagName, out HistorianTag tag, out HistorianAccessError error)
            {
                lock (sync)
                {
                    if (tagName != null && tagsByName.TryGetValue(tagName.Trim(), out var entry))
                    {
                        tag = entry.Tag.Copy();
                        error = null;
                        return true;
                    }
                }

                tag = null;
                error = HistorianAccessError.NotFound("Tag '" + tagName + "' does not exist on " + Name + ".");
                return false;
            }

            internal bool TryGetTagName(uint tagKey, out string tagName, out HistorianAccessError error)
            {
                lock (sync)
                {
                    if (tagsByKey.TryGetValue(tagKey, out var entry))
                    {
                        tagName = entry.Tag.TagName;
                        error = null;
                        return true;
                    }
                }

                tagName = null;
                error = HistorianAccessError.NotFound("No tag has key " + tagKey.ToString(CultureInfo.InvariantCulture) + " on " + Name + ".");
                return false;
            }

            /// <summary>
            /// Stores a copy of the tag, ready from its next status check on. A tag of the same name
            /// is replaced and keeps its key.
            /// </summary>
            internal uint AddTag(HistorianTag tag)
            {
                var stored = tag.Copy();
                stored.TagName = tag.TagName.Trim();

                lock (sync)
                {
                    if (tagsByName.TryGetValue(stored.TagName, out var entry))
                    {
                        stored.TagKey = entry.Tag.TagKey;
                    }
                    else
                    {
                        stored.TagKey = ++lastTagKey;
                        entry = new TagEntry();
                        tagsByName.Add(stored.TagName, entry);
                        tagsByKey.Add(stored.TagKey, entry);
                    }

                    entry.Tag = stored;
                    return stored.TagKey;
                }
            }

            /// <summary>
            /// False for an unknown tag. A stored tag is ready, never pending.
            /// </summary>
            internal bool CheckTagStatus(string tagName)
            {
                lock (sync)
                {
                    return tagName != null && tagsByName.ContainsKey(tagName.Trim());
                }
            }

            /// <summary>
            /// Appends the values to values.csv. Fails, writing nothing, if a tag key is unknown.
            /// </summary>
            internal bool WriteValues(IEnumerable<HistorianDataValue> values, out HistorianAccessError error)
            {
                lock (sync)
                {
                    var lines = new List<string>();
                    foreach (var value in values)
                    {
                        if (!TryGetTagName(value.TagKey, out var tagName, out error))
                            return false;

                        var time = value.StartDateTime;
                        time = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

                        lines.Add(string.Join(",",
                            CsvField(tagName),
                            value.TagKey.ToString(CultureInfo.InvariantCulture),
                            time.ToString("o", CultureInfo.InvariantCulture),
                            CsvField(FormatValue(value.Value)),
                            value.OpcQuality.ToString(CultureInfo.InvariantCulture)));
                    }

                    return Append(ValuesFileName, lines, out error);
                }
            }

            /// <summary>
            /// Appends the event to events.txt.
            /// </summary>
            internal bool WriteEvent(HistorianEvent historianEvent, out HistorianAccessError error)
            {
                var fields = new List<string>
                {
                    historianEvent.EventTime.ToString("o", CultureInfo.InvariantCulture),
                    historianEvent.ID.ToString("D"),
                    TabField(historianEvent.Type)
                };

                foreach (var property in historianEvent.Properties)
                {
                    fields.Add(TabField(property.Name));
                    fields.Add(TabField(property.Type));
                    fields.Add(TabField(property.Value));
                }

                lock (sync)
                {
                    return Append(EventsFileName, new List<string> { string.Join("\t", fields) }, out error);
                }
            }

            private class TagEntry
            {
                internal HistorianTag Tag;
            }
        }
    }
}
