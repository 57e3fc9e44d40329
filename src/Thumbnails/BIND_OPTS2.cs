/*
 * Mirrors the COM bind-options structure with sequential, 4-byte-packed fields so its layout
 * matches the native one when marshaled.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows;

namespace FENROZA.BackEnd.Thumbnails
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4), ComConversionLoss]
    internal struct BIND_OPTS2
    {
        /// <summary>
        /// Must hold the structure's size in bytes.
        /// </summary>
        public uint cbStruct;
        public uint grfFlags;
        public uint grfMode;
        public uint dwTickCountDeadline;
        public uint dwTrackFlags;
        public uint dwClassContext;
        public uint locale;
        [ComConversionLoss]
        public IntPtr pServerInfo;
    }
}
