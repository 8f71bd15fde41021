using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JaldeMex.Tests.Support
{
    /// <summary>
    /// Writes a data file for the CtApi stand-in (format at the top of stubs/CtApi/CtApi.c) in a
    /// temporary folder and points CTAPI_STUB_DATA at it. Every call rewrites the file, so lines
    /// added while a connection is open are seen by its next call. Dispose deletes the folder.
    /// </summary>
    public sealed class CtApiData : IDisposable
    {
        public const string Variable = "CTAPI_STUB_DATA";

        private readonly List<string> lines = new List<string>();
        private readonly string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());

        public CtApiData()
        {
            Directory.CreateDirectory(folder);
            Path = System.IO.Path.Combine(folder, "ctapi.txt");
            Write();
        }

        /// <summary>Gets the path of the data file.</summary>
        public string Path { get; }

        /// <summary>Adds the answers a connection asks for on open: the version, time and date
        /// formats, and the liveness probe Time(1).</summary>
        public CtApiData Server(int major = 7, int minor = 30, int patch = 0)
        {
            return Cicode("Version(0)", major).Cicode("Version(1)", minor).Cicode("Version(2)", patch)
                .Cicode("TimeInfo(2)", ":").Cicode("TimeInfo(3)", "AM").Cicode("TimeInfo(4)", "PM")
                .Cicode("DateInfo(5)", "dd/MM/yyyy").Cicode("Time(1)", "12:00:00");
        }

        /// <summary>Adds the answer to a Cicode command, given as the code builds it ('*' matches any
        /// text). The first matching line wins, so add an answer that Server gives otherwise before it.</summary>
        public CtApiData Cicode(string command, object answer)
        {
            return Line("cicode " + command + " = " + Text(answer));
        }

        /// <summary>Adds a row of the Cluster table.</summary>
        public CtApiData Cluster(string name, bool active = true)
        {
            return Line("cluster " + name + (active ? " 1" : " 0"));
        }

        /// <summary>Adds a row of a table (Tag, Trend, Alarm, ...), e.g. Row("Tag", "TAG", "T1", "CLUSTER", "C1").</summary>
        public CtApiData Row(string table, params object[] fieldsAndValues)
        {
            return Line("row " + table + Fields(fieldsAndValues));
        }

        /// <summary>Adds a variable tag with its value and further fields (Timestamp, QualityGeneral, ...).</summary>
        public CtApiData Tag(string name, object value, params object[] fieldsAndValues)
        {
            return Line("tag " + name + Fields(new object[] { "Value", value }.Concat(fieldsAndValues).ToArray()));
        }

        /// <summary>Adds a trend sample of a tag.</summary>
        public CtApiData Trend(string tag, DateTimeOffset time, object value, uint quality, string cluster = null)
        {
            return Line("trend " + tag + Fields(Times("DateTime", "MSeconds", time).Concat(new object[] { "Value", value, "Quality", quality })
                .Concat(cluster == null ? new object[0] : new object[] { "Cluster", cluster }).ToArray()));
        }

        /// <summary>Adds an ALMQUERY row of a tag: the alarm value mask at a time.</summary>
        public CtApiData AlarmQuery(string tag, DateTimeOffset time, uint value, string comment = "", string cluster = null)
        {
            return Line("almquery " + tag + Fields(Times("DateTime", "MSeconds", time).Concat(new object[] { "Value", value, "Comment", comment })
                .Concat(cluster == null ? new object[0] : new object[] { "Cluster", cluster }).ToArray()));
        }

        /// <summary>Adds a SOEQUERY row: the alarm value mask of a tag at an event time, logged at the
        /// same time, with the given further fields (CLASSIFICATION, LOGSTATE, USERNAME, ...).</summary>
        public CtApiData SequenceOfEvents(string cluster, string tag, DateTimeOffset time, uint value, params object[] fieldsAndValues)
        {
            var fields = Times("TIMEDATE", "MSEC", time).Concat(new object[]
            {
                "LOGTIME", time.ToUniversalTime().ToFileTime(), "CLUSTER", cluster, "TAG", tag, "VALUE", value,
                "MESSAGE", "", "USERNAME", "", "USERLOCATION", ""
            });
            return Line("soe" + Fields(fields.Concat(fieldsAndValues).ToArray()));
        }

        /// <summary>Adds a line as it is.</summary>
        public CtApiData Line(string line)
        {
            lines.Add(line);
            Write();
            return this;
        }

        public void Dispose()
        {
            if (Environment.GetEnvironmentVariable(Variable) == Path)
            {
                Environment.SetEnvironmentVariable(Variable, null);
            }
            Directory.Delete(folder, true);
        }

        private void Write()
        {
            File.WriteAllLines(Path, lines);
            Environment.SetEnvironmentVariable(Variable, Path);
        }

        private static object[] Times(string secondsField, string millisecondsField, DateTimeOffset time)
        {
            return new object[] { secondsField, time.ToUnixTimeSeconds(), millisecondsField, time.Millisecond };
        }

        private static string Fields(object[] fieldsAndValues)
        {
            var text = string.Empty;
            for (var i = 0; i + 1 < fieldsAndValues.Length; i += 2)
            {
                text += " | " + fieldsAndValues[i] + "=" + Text(fieldsAndValues[i + 1]);
            }
            return text;
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
