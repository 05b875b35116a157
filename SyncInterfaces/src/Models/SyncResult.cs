/*
 * Lists sync outcome codes, each written under data-contract serialization as its EnumMember
 * string, with Newtonsoft.Json using DeclaredNameEnumConverter. Numbers are set by hand and skip 1
 * and 4, so casting those ints yields no named member.
 */
using System.Runtime.Serialization;

namespace SyncInterfaces.Models {

    [DataContract]
    [Newtonsoft.Json.JsonConverter(typeof(DeclaredNameEnumConverter))]
    public enum SyncResult {

        [EnumMember(Value = "Success")]
        Success = 0,

        [EnumMember(Value = "NotModified")]
        NotModified = 2,

        [EnumMember(Value = "Fail")]
        Fail = 3,

        [EnumMember(Value = "FileNotManaged")]
        FileNotManaged = 5,

        [EnumMember(Value = "NoPermission")]
        NoPermission = 6,

        [EnumMember(Value = "Locked")]
        Locked = 7,

        [EnumMember(Value = "FileNotFound")]
        FileNotFound = 8,

        [EnumMember(Value = "ServerFileNotFound")]
        ServerFileNotFound = 9,

        [EnumMember(Value = "Pending")]
        Pending = 10,

        [EnumMember(Value = "WrongPassword")]
        WrongPassword = 11,

        [EnumMember(Value = "DirectoryNotFound")]
        DirectoryNotFound = 12,

        /// <summary>
        /// UnknownFolderId (13) and NotValid (14) are consecutive, and the later members run on to
        /// 21 without gaps.
        /// </summary>
        [EnumMember(Value = "UnknownFolderId")]
        UnknownFolderId = 13,

        // Members the services name (015 syncers and sync manager).
        [EnumMember(Value = "NotValid")]
        NotValid = 14,

        [EnumMember(Value = "FileLockedByServer")]
        FileLockedByServer = 15,

        [EnumMember(Value = "SyncStart")]
        SyncStart = 16,

        [EnumMember(Value = "InitFail")]
        InitFail = 17,

        [EnumMember(Value = "ErrorSending")]
        ErrorSending = 18,

        [EnumMember(Value = "SyncDirNotExist")]
        SyncDirNotExist = 19,

        [EnumMember(Value = "FileNotExist")]
        FileNotExist = 20,

        /// <summary>
        /// Ok, declared after this, is 0 like Success, so a switch can list only one of the two as
        /// a case.
        /// </summary>
        [EnumMember(Value = "FileIdNotExist")]
        FileIdNotExist = 21,

        /// <summary>
        /// Same result as Success.
        /// </summary>
        Ok = Success,
    }
}
