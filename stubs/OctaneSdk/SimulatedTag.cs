// Stand-in for the Octane SDK and a reader with one simulated tag: the tag itself, held in memory.
using System;
using System.Linq;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// A Gen2 tag: reserved words 0-1 hold the kill password, 2-3 the access password and 4-5 the
    /// lock word. Each lock field has a lock bit and, just below it, a permalock bit.
    /// </summary>
    internal class SimulatedTag
    {
        private const int KillPasswordField = 31;
        private const int AccessPasswordField = 29;
        private const int EpcField = 27;
        private const int UserMemoryField = 25;

        private readonly ushort[] reserved = new ushort[6];
        // CRC (left zero: nothing checks it), PC for a 96-bit EPC, then the EPC.
        private readonly ushort[] epc = { 0x0000, 0x3000, 0x1234, 0x5678, 0x9ABC, 0xDEF0, 0x0000, 0x0001 };
        // Matches none of the chip prefixes the window knows, so it reads as a generic tag.
        private readonly ushort[] tid = { 0xE280, 0x1100, 0x2000, 0x0000, 0x0000, 0x0001 };

        public bool IsKilled { get; private set; }

        public bool Matches(TargetTag target)
        {
            if (String.IsNullOrEmpty(target.Data))
            {
                return true;
            }
            string bankBits = String.Concat(Bank(target.MemoryBank).Select(word => Convert.ToString(word, 2).PadLeft(16, '0')));
            string targetBits = String.Concat(target.Data.Select(digit => Convert.ToString(Convert.ToInt32(digit.ToString(), 16), 2).PadLeft(4, '0')));
            return target.BitPointer + targetBits.Length <= bankBits.Length && bankBits.Substring(target.BitPointer, targetBits.Length) == targetBits;
        }

        public TagOpResult Run(TagOp op)
        {
            TagOpResult result;
            if (op is TagReadOp readOp)
            {
                result = Read(readOp);
            }
            else if (op is TagWriteOp writeOp)
            {
                result = Write(writeOp);
            }
            else if (op is TagLockOp lockOp)
            {
                result = Lock(lockOp);
            }
            else
            {
                result = Kill((TagKillOp)op);
            }
            result.OpId = op.Id;
            result.Tag = new Tag { Epc = new TagData(epc.Skip(2).ToArray()), Tid = new TagData(tid) };
            return result;
        }

        private TagReadOpResult Read(TagReadOp op)
        {
            // Reads carry no password, so a locked password field can't be read once the access
            // password is set.
            if (AccessPassword != 0 && AnyFieldBitSet(op.MemoryBank, op.WordPointer, op.WordCount, 0, KillPasswordField, AccessPasswordField))
            {
                return new TagReadOpResult { Result = ReadResultStatus.MemoryLocked };
            }
            return new TagReadOpResult { Result = ReadResultStatus.Success, Data = new TagData(Bank(op.MemoryBank).Skip(op.WordPointer).Take(op.WordCount).ToArray()) };
        }

        private TagWriteOpResult Write(TagWriteOp op)
        {
            ushort[] bank = Bank(op.MemoryBank);
            if (op.WordPointer + op.Data.Words.Length > bank.Length)
            {
                return new TagWriteOpResult { Result = WriteResultStatus.MemoryOverrun };
            }
            if (!Authorised(op.AccessPassword))
            {
                return new TagWriteOpResult { Result = WriteResultStatus.IncorrectPassword };
            }
            if (AnyFieldBitSet(op.MemoryBank, op.WordPointer, op.Data.Words.Length, 1, KillPasswordField, AccessPasswordField, EpcField))
            {
                return new TagWriteOpResult { Result = WriteResultStatus.MemoryLocked };
            }
            op.Data.Words.CopyTo(bank, op.WordPointer);
            return new TagWriteOpResult { Result = WriteResultStatus.Success };
        }

        private TagLockOpResult Lock(TagLockOp op)
        {
            if (!Authorised(op.AccessPassword))
            {
                return new TagLockOpResult { Result = LockResultStatus.IncorrectPassword };
            }

            uint lockWord = LockWord;
            var changes = new[]
            {
                (KillPasswordField, op.KillPasswordLockType),
                (AccessPasswordField, op.AccessPasswordLockType),
                (EpcField, op.EpcLockType),
                (UserMemoryField, op.UserLockType)
            };
            foreach ((int field, TagLockState state) in changes.Where(change => change.Item2 != TagLockState.None))
            {
                // The field's two bits: lock bit high, permalock bit low.
                int shift = field - 1;
                uint oldBits = (lockWord >> shift) & 3u;
                uint newBits = state == TagLockState.PermLocked ? 3u : state == TagLockState.Locked ? 2u : 0u;
                if ((oldBits & 1u) != 0 && newBits != oldBits)
                {
                    return new TagLockOpResult { Result = LockResultStatus.MemoryLocked };
                }
                lockWord = (lockWord & ~(3u << shift)) | (newBits << shift);
            }
            reserved[4] = (ushort)(lockWord >> 16);
            reserved[5] = (ushort)lockWord;
            return new TagLockOpResult { Result = LockResultStatus.Success };
        }

        private TagKillOpResult Kill(TagKillOp op)
        {
            uint killPassword = op.KillPassword.ToUnsignedInt();
            if (killPassword == 0)
            {
                return new TagKillOpResult { Result = KillResultStatus.ZeroKillPassword };
            }
            if (killPassword != Join(reserved[0], reserved[1]))
            {
                return new TagKillOpResult { Result = KillResultStatus.IncorrectPassword };
            }
            IsKilled = true;
            return new TagKillOpResult { Result = KillResultStatus.Success };
        }

        private uint AccessPassword => Join(reserved[2], reserved[3]);

        private uint LockWord => Join(reserved[4], reserved[5]);

        // A zero access password lets any operation through; otherwise it must be given.
        private bool Authorised(TagData accessPassword)
        {
            return AccessPassword == 0 || accessPassword.ToUnsignedInt() == AccessPassword;
        }

        /// <summary>
        /// Whether, among the given fields, one that guards a word in the range has the bit at
        /// offset below its lock bit set (0 the lock bit, 1 the permalock bit).
        /// </summary>
        private bool AnyFieldBitSet(MemoryBank bank, int wordPointer, int wordCount, int offset, params int[] fields)
        {
            for (int word = wordPointer; word < wordPointer + wordCount; word++)
            {
                int field = bank == MemoryBank.Epc ? EpcField : word < 2 ? KillPasswordField : word < 4 ? AccessPasswordField : 0;
                if (fields.Contains(field) && (LockWord & (1u << (field - offset))) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        private ushort[] Bank(MemoryBank bank)
        {
            return bank == MemoryBank.Epc ? epc : reserved;
        }

        private static uint Join(ushort high, ushort low)
        {
            return ((uint)high << 16) | low;
        }
    }
}
