/*
 * Sequential-layout structs matching Windows token information layouts so native token queries can
 * be marshalled into them; TokenIsElevated is nonzero for an elevated token.
 */
using System;
using System.Runtime.InteropServices;

namespace UacHelper
{
    #region Structs

    [StructLayout(LayoutKind.Sequential)]
    public struct SID_AND_ATTRIBUTES
    {
        public IntPtr Sid;
        public uint Attributes;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_MANDATORY_LABEL
    {
        public SID_AND_ATTRIBUTES Label;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_ELEVATION
    {
        public Int32 TokenIsElevated;
    }

    #endregion
}
