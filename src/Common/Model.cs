using System;

namespace FENROZA.Common.Model
{
    public enum MessageStatus
    {
        File,
        Busy
    }

    [Flags]
    public enum MessageFlags
    {
        Spinner = 0x1,
        Stop = 0x2
    }

    /// <summary>
    /// A status line for the host's message viewer.
    /// </summary>
    public class StatusMessageModel
    {
        public string Category { get; set; }
        public string Message { get; set; }
        public MessageStatus Status { get; set; }
        public MessageFlags Flags { get; set; }
    }
}
