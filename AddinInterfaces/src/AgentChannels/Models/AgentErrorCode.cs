/*
 * Machine-readable failure reasons carried in AgentCommandResponse.ErrorCode and serialized
 * through their EnumMember names. They cover bad input, missing workbooks, sheets or cells,
 * authorization, contention such as duplicate ids, a full queue or a workbook in use, handler
 * failure, timeout and cancellation.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.AgentChannels.Models
{
    public enum AgentErrorCode
    {
        /// <summary>
        /// None is the only member without an EnumMember value. Every other member maps to a
        /// snake_case wire name.
        /// </summary>
        None = 0,

        [EnumMember(Value = "bad_request")]
        BadRequest = 1,

        [EnumMember(Value = "unknown_command")]
        UnknownCommand = 2,

        [EnumMember(Value = "workbook_not_found")]
        WorkbookNotFound = 3,

        [EnumMember(Value = "sheet_not_found")]
        SheetNotFound = 4,

        [EnumMember(Value = "invalid_cell_address")]
        InvalidCellAddress = 5,

        [EnumMember(Value = "unauthorized")]
        Unauthorized = 6,

        [EnumMember(Value = "workbook_in_use")]
        WorkbookInUse = 7,

        [EnumMember(Value = "duplicate_request_id")]
        DuplicateRequestId = 8,

        [EnumMember(Value = "queue_full")]
        QueueFull = 9,

        [EnumMember(Value = "handler_failed")]
        HandlerFailed = 10,

        [EnumMember(Value = "timeout")]
        Timeout = 11,

        [EnumMember(Value = "cancelled")]
        Cancelled = 12,

        [EnumMember(Value = "capability_not_available")]
        CapabilityNotAvailable = 13,

        [EnumMember(Value = "content_too_large")]
        ContentTooLarge = 14
    }
}
