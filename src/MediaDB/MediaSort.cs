/*
 * Declares enums for reply operations and media sort orders; with no explicit values, members
 * number from zero in declared order.
 */
using System.Xml.Serialization;

using FENROZA.Common.Utility;
using FENROZA.Common.Utility.Logging;
using FENROZA.BackEnd.MediaDB;
using Common = FENROZA.Common.Common;

namespace FENROZA.BackEnd.MediaDB
{
    public enum ReplyOperation 
    {
        Reply,
        Retweet,
        DirectMessage,
        Post
    }

    public enum MediaSort 
    { 
        None, 
        ModifiedDateAsc, 
        ModifiedDateDesc, 
        FavoritesThenNewMedia 
    };

}
