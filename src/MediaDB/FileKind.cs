/*
 * Declares enums for media kinds, social groups and upload states; only the media kinds are bit
 * flags meant to be combined.
 */
using System;

namespace FENROZA.BackEnd.MediaDB
{
    /// <summary>
    /// Each kind is one bit, so Music | Photo gives 0x05.
    /// </summary>
    [Flags]
    public enum FileKind : uint
    {
        None = 0x00,
        Music = 0x01,
        Video = 0x02,
        Photo = 0x04,
        Web = 0x08,
        RecordedTV = 0x10,
        LiveTV = 0x20,
        Task = 0x40,
        Social = 0x80,
        SocialApp = 0x100,
    }

    public enum SocialGroup
    {
        All,
        Twitter,
        Facebook
    }


    public enum eUploadStatusType : uint
    {
        ePending,
        eUploading,
        eComplete,
        eError,
        eCancelled,
    };

}
