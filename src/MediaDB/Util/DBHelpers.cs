using System;
using System.Data.SqlServerCe;

namespace FENROZA.BackEnd.MediaDB.Util
{
    public static class DBHelpers
    {
        /// <summary>
        /// SQL Server Compact runs one statement per command, so the script is split at each ';'
        /// and the statements are run in order.
        /// </summary>
        public static void ProcessScript(SqlCeConnection connection, string script)
        {
            foreach (string statement in script.Split(';'))
            {
                if (statement.Trim().Length > 0)
                {
                    using (SqlCeCommand command = new SqlCeCommand(statement, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// A new, unsaved item. Its ModifiedTime is the time it was created.
        /// </summary>
        public static ContentItem CreateContentItem(string album, string artist, string displayName, long size, string location, string owner, string url, long fileTypesIdx, long providersIdx)
        {
            ContentItem item = new ContentItem();
            item.Album = album;
            item.Artist = artist;
            item.DisplayName = displayName;
            item.Size = size;
            item.Location = location;
            item.Owner = owner;
            item.Url = url;
            item.FileTypesIdx = fileTypesIdx;
            item.ProvidersIdx = providersIdx;
            item.ModifiedTime = DateTime.Now;
            return item;
        }
    }
}
