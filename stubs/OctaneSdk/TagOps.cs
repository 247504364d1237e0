// Stand-in for the Octane SDK and a reader with one simulated tag: the operations sent to the tag
// and the results it reports.
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Only the Reserved and EPC banks exist in this stub; Gen2 tags, and the Octane SDK's
    /// MemoryBank, also have TID and User banks.
    /// </summary>
    public enum MemoryBank
    {
        Reserved,
        Epc
    }

    public enum TagLockState
    {
        None,
        Locked,
        Unlocked,
        PermLocked
    }

    /// <summary>
    /// Selects the tag whose bank holds the hex Data from BitPointer on; no Data matches any tag.
    /// </summary>
    public class TargetTag
    {
        public MemoryBank MemoryBank { get; set; }
        public ushort BitPointer { get; set; }
        public string Data { get; set; }
    }

    public class TagOpSequence
    {
        public List<TagOp> Ops { get; } = new List<TagOp>();
        public TargetTag TargetTag { get; set; } = new TargetTag();
    }

    public abstract class TagOp
    {
        public ushort Id { get; set; }
    }

    public class TagReadOp : TagOp
    {
        public MemoryBank MemoryBank { get; set; }
        public ushort WordPointer { get; set; }
        public ushort WordCount { get; set; }
    }

    public class TagWriteOp : TagOp
    {
        public TagData AccessPassword { get; set; }
        public MemoryBank MemoryBank { get; set; }
        public ushort WordPointer { get; set; }
        public TagData Data { get; set; }
    }

    public class TagLockOp : TagOp
    {
        public TagData AccessPassword { get; set; }
        public TagLockState KillPasswordLockType { get; set; }
        public TagLockState AccessPasswordLockType { get; set; }
        public TagLockState EpcLockType { get; set; }
        public TagLockState UserLockType { get; set; }
    }

    public class TagKillOp : TagOp
    {
        public TagData KillPassword { get; set; }
    }

    /// <summary>
    /// These status enums list few outcomes; the Octane SDK's also report cases such as a tag that
    /// gives no response.
    /// </summary>
    public enum ReadResultStatus
    {
        Success,
        MemoryLocked
    }

    public enum WriteResultStatus
    {
        Success,
        MemoryOverrun,
        MemoryLocked,
        IncorrectPassword
    }

    public enum LockResultStatus
    {
        Success,
        MemoryLocked,
        IncorrectPassword
    }

    public enum KillResultStatus
    {
        Success,
        IncorrectPassword,
        ZeroKillPassword
    }

    public class Tag
    {
        public TagData Epc { get; internal set; }
        public TagData Tid { get; internal set; }
    }

    public abstract class TagOpResult
    {
        public Tag Tag { get; internal set; }
        public ushort OpId { get; internal set; }
    }

    public class TagReadOpResult : TagOpResult
    {
        public ReadResultStatus Result { get; internal set; }
        public TagData Data { get; internal set; }
    }

    public class TagWriteOpResult : TagOpResult
    {
        public WriteResultStatus Result { get; internal set; }
    }

    public class TagLockOpResult : TagOpResult
    {
        public LockResultStatus Result { get; internal set; }
    }

    public class TagKillOpResult : TagOpResult
    {
        public KillResultStatus Result { get; internal set; }
    }

    /// <summary>
    /// One result for each op of a sequence, walked with foreach.
    /// </summary>
    public class TagOpReport
    {
        internal List<TagOpResult> Results { get; } = new List<TagOpResult>();

        public List<TagOpResult>.Enumerator GetEnumerator()
        {
            return Results.GetEnumerator();
        }
    }
}
