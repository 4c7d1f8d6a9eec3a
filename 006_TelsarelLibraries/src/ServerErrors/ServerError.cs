/*
 * Serializable data-contract struct describing a server error by code, message, details and source
 * location, plus integer codes for components and sub-components; a default ServerError has null
 * strings and LineNumber 0.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Telsarel.Libraries.ServerErrors
{
    [Serializable]
    [DataContract]
    public struct ServerError
    {
        [DataMember]
        public ErrorCode ErrorCode;

        [DataMember]
        public string Message;

        [DataMember]
        public string Details;

        [DataMember]
        public string FilePath;

        [DataMember]
        public string MemberName;

        [DataMember]
        public int LineNumber;
    }

    public static class Components
    {
        public const int Fortress = 100;

        public const int Welbetor = 110;

        public const int VT4 = 120;
    }

    /// <summary>
    /// Values repeat: SecurityService and Agent are both 100, and SsoService and Controller are
    /// both 110, so read a sub-component together with its component.
    /// </summary>
    public static class SubComponents
    {
        public const int SecurityService = 100;
        public const int SsoService = 110;

        public const int Agent = 100;
        public const int Controller = 110;
    }
}
