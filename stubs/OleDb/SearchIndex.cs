// Stand-in for the Windows Search index, which FileCrawler reads through System.Data.OleDb
// (Provider=Search.CollatorDSO). Mono's OleDb is not implemented, so these classes are compiled into
// the library and take the place of System.Data's (warning CS0436). The index holds every file under
// the folders that the environment variable FUSIONMEDIA_INDEXED_FOLDERS lists (separated by
// Path.PathSeparator); without it, the user's Music, Pictures and Videos folders.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        /// <summary>
        /// This stub ignores the connection string and loads no provider, unlike System.Data's
        /// OleDbConnection.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
        }

        /// <summary>
        /// Open does nothing here, whereas the real class connects to the provider and throws if it
        /// cannot.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        private string _query;

        public OleDbCommand(string query, OleDbConnection connection)
        {
            _query = query;
        }

        /// <summary>
        /// This stub never reads CommandTimeout, so no query times out, unlike the real command.
        /// </summary>
        public int CommandTimeout { get; set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Answers "SELECT properties from SYSTEMINDEX [where "property" LIKE 'pattern' AND ...]"
        /// with one row per file, the properties in the order the query lists them.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            // The stub parses the query itself instead of passing it to Windows Search; each
            // quoted LIKE condition it finds must hold, whatever joins them.
            Match query = Regex.Match(_query, @"^\s*SELECT\s+(.+?)\s+FROM\s+SYSTEMINDEX(?:\s+WHERE\s+(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string[] properties = query.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();
            MatchCollection conditions = Regex.Matches(query.Groups[2].Value, @"""([^""]+)""\s+LIKE\s+'([^']*)'", RegexOptions.IgnoreCase);

            string folders = Environment.GetEnvironmentVariable("FUSIONMEDIA_INDEXED_FOLDERS");
            IEnumerable<string> roots = folders != null
                ? folders.Split(new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                : new string[] { Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) };

            List<object[]> rows = new List<object[]>();
            foreach (string root in roots.Where(Directory.Exists))
            {
                foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    FileInfo info = new FileInfo(file);
                    if (conditions.Cast<Match>().All(c => Like(GetProperty(info, c.Groups[1].Value) as string, c.Groups[2].Value)))
                    {
                        rows.Add(properties.Select(p => GetProperty(info, p)).ToArray());
                    }
                }
            }
            return new OleDbDataReader(rows);
        }

        private static bool Like(string value, string pattern)
        {
            return value != null && Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static object GetProperty(FileInfo info, string property)
        {
            switch (property)
            {
                case "System.ItemUrl":
                    return "file:" + info.FullName;
                case "System.ItemNameDisplay":
                    return info.Name;
                case "System.Size":
                    return (decimal)info.Length;
                case "System.DateModified":
                    return info.LastWriteTime;
                case "System.FileAttributes":
                    return (uint)info.Attributes;
                default:
                    return DBNull.Value;
            }
        }
    }

    public sealed class OleDbDataReader : IDisposable
    {
        private IEnumerator<object[]> _rows;

        internal OleDbDataReader(List<object[]> rows)
        {
            _rows = rows.GetEnumerator();
        }

        public bool Read()
        {
            return _rows.MoveNext();
        }

        public void Dispose()
        {
            _rows.Dispose();
        }

        public object GetValue(int ordinal)
        {
            return _rows.Current[ordinal];
        }

        public string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        public DateTime GetDateTime(int ordinal)
        {
            return (DateTime)GetValue(ordinal);
        }
    }
}
