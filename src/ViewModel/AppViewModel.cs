/*
 * Holds the bindable state behind a tag lock screen: the reader connection, entered and read-back
 * passwords and EPC, the lock and permalock status of each memory area, the lock state chosen for
 * each area, and the status of the current reader operation. Each property setter stores its value
 * and raises PropertyChanged under its own name, so bound controls refresh. The
 * readerConnectStatus setter also updates readerConnected. The class also declares the enums these
 * properties use, and public integer fields that give bit positions for the lock and kill bits of
 * several tag types.
 */
using Impinj.OctaneSdk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using TagLockControlGUI;

namespace ViewModel
{
    /// <summary>
    /// A view model with no constructor logic; every property begins at its field initializer, so
    /// the first state is Disconnected, not connected, with the Connect button action.
    /// </summary>
    public class AppViewModel: INotifyPropertyChanged
    {
        // Properties
        public string statusMessage
        {
            get { return _statusMessage; }
            set { _statusMessage = value; NotifyPropertyChanged(); }
        }
        private string _statusMessage = "Ready";
        public string readerName
        {
            get { return _readerName; }
            set { _readerName = value; NotifyPropertyChanged(); }
        }
        private string _readerName = "reader-01.example";
        public string accessPassword
        {
            get { return _accessPassword; }
            set { _accessPassword = value; NotifyPropertyChanged(); }
        }
        private string _accessPassword = "00000000";

        /// <summary>
        /// Kept apart from accessPassword and starts empty, so it has no value until some caller
        /// assigns it.
        /// </summary>
        public string accessPasswordFromTag
        {
            get { return _accessPasswordFromTag; }
            set { _accessPasswordFromTag = value; NotifyPropertyChanged(); }
        }
        private string _accessPasswordFromTag = string.Empty;

        public string killPassword
        {
            get { return _killPassword; }
            set { _killPassword = value; NotifyPropertyChanged(); }
        }
        private string _killPassword = "00000000";

        public string killPasswordFromTag
        {
            get { return _killPasswordFromTag; }
            set { _killPasswordFromTag = value; NotifyPropertyChanged(); }
        }
        private string _killPasswordFromTag = string.Empty;

        /// <summary>
        /// Setting this property also sets readerConnected, whose notification fires before this
        /// property's own. For example, assigning ConnectionError raises readerConnected (false)
        /// and then readerConnectStatus.
        /// </summary>
        public ReaderConnectStatus readerConnectStatus
        {
            get => _readerConnectStatus;
            set
            {
                _readerConnectStatus = value;
                switch (value)
                {
                    case ReaderConnectStatus.Connected:
                        readerConnected = true;
                        break;
                    case ReaderConnectStatus.Disconnected:
                        readerConnected = false;
                        break;
                    case ReaderConnectStatus.ConnectionError:
                        readerConnected = false;
                        break;
                    // This branch is reached only by a value cast from an integer outside the
                    // three members, and it leaves readerConnected as it was.
                    default:
                        break;
                }
                NotifyPropertyChanged();
            }
        }
        private ReaderConnectStatus _readerConnectStatus = ReaderConnectStatus.Disconnected;

        /// <summary>
        /// Has a public setter of its own, so it can get out of step with readerConnectStatus if a
        /// caller assigns it directly.
        /// </summary>
        public bool readerConnected
        {
            get { return _readerConnected; }
            set { _readerConnected = value; NotifyPropertyChanged(); }
        }
        private bool _readerConnected = false;

        public string epcFromTag
        {
            get { return _epcFromTag;  }
            set { _epcFromTag = value; NotifyPropertyChanged(); }
        }
        private string _epcFromTag = string.Empty;

        /// <summary>
        /// Builds a new list on each read from the names of TagLockState, in the order
        /// Enum.GetNames returns them. The Set*LockState strings are meant to hold one of these
        /// names.
        /// </summary>
        public List<string> LockStateOptions => Enum.GetNames(typeof(TagLockState)).ToList();

        /// <summary>
        /// Each Get*BitStatus property has only two values, and BitNotSet (0) is the start value of
        /// every one of them.
        /// </summary>
        public TagLockBitStatus GetKillPasswordLockBitStatus
        {
            get { return _getKillPasswordLockBitStatus;  }
            set { _getKillPasswordLockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getKillPasswordLockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetKillPasswordPermalockBitStatus
        {
            get { return _getKillPasswordPermalockBitStatus; }
            set { _getKillPasswordPermalockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getKillPasswordPermalockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetAccessPasswordLockBitStatus
        {
            get { return _getAccessPasswordLockBitStatus; }
            set { _getAccessPasswordLockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getAccessPasswordLockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetAccessPasswordPermalockBitStatus
        {
            get { return _getAccessPasswordPermalockBitStatus; }
            set { _getAccessPasswordPermalockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getAccessPasswordPermalockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetEpcLockBitStatus
        {
            get { return _getEpcLockBitStatus; }
            set { _getEpcLockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getEpcLockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetEpcPermalockBitStatus
        {
            get { return _getEpcPermalockBitStatus; }
            set { _getEpcPermalockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getEpcPermalockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetUserMemoryLockBitStatus
        {
            get { return _getUserMemoryLockBitStatus; }
            set { _getUserMemoryLockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getUserMemoryLockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetUserMemoryPermalockBitStatus
        {
            get { return _getUserMemoryPermalockBitStatus; }
            set { _getUserMemoryPermalockBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getUserMemoryPermalockBitStatus = TagLockBitStatus.BitNotSet;

        public TagLockBitStatus GetTagKillBitStatus
        {
            get { return _getTagKillBitStatus; }
            set { _getTagKillBitStatus = value; NotifyPropertyChanged(); }

        }
        private TagLockBitStatus _getTagKillBitStatus = TagLockBitStatus.BitNotSet;

        /// <summary>
        /// Stores the enum name as text, not as a TagLockState, so a bound selector can bind it
        /// straight to a LockStateOptions entry. The start value "None" is taken from the enum, so
        /// it matches an entry in that list.
        /// </summary>
        public string SetKillPasswordLockState
        {
            get { return _setKillPasswordLockState; }
            set { _setKillPasswordLockState = value; NotifyPropertyChanged(); }
        }
        private string _setKillPasswordLockState = TagLockState.None.ToString();

        public string SetAccessPasswordLockState
        {
            get { return _setAccessPasswordLockState; }
            set { _setAccessPasswordLockState = value; NotifyPropertyChanged(); }
        }
        private string _setAccessPasswordLockState = TagLockState.None.ToString();

        public string SetEpcLockState
        {
            get { return _setEpcLockState; }
            set { _setEpcLockState = value; NotifyPropertyChanged(); }
        }
        private string _setEpcLockState = TagLockState.None.ToString();
        
        public string SetUserMemoryLockState
        {
            get { return _setUserMemoryLockState; }
            set { _setUserMemoryLockState = value; NotifyPropertyChanged(); }
        }
        private string _setUserMemoryLockState = TagLockState.None.ToString();

        /// <summary>
        /// Raises change events for the four requested lock states without changing their values,
        /// so bindings read them again. The names are string literals, and renaming one of those
        /// properties without changing the string here would silently stop its refresh.
        /// </summary>
        public void UpdateTagLockStates()
        {
            NotifyPropertyChanged("SetKillPasswordLockState");
            NotifyPropertyChanged("SetAccessPasswordLockState");
            NotifyPropertyChanged("SetEpcLockState");
            NotifyPropertyChanged("SetUserMemoryLockState");
        }

        public bool SetTagKillBit
        {
            get { return _setTagKillBit; }
            set { _setTagKillBit = value; NotifyPropertyChanged(); }
        }
        private bool _setTagKillBit = false;

        /// <summary>
        /// A 16-bit value that starts at 0. Unlike the int bit position fields below, it can hold
        /// only 16 bits.
        /// </summary>
        public ushort lockBitsToSet
        {
            get { return _lockBitsToSet; }
            set { _lockBitsToSet = value; NotifyPropertyChanged(); }
        }
        private ushort _lockBitsToSet = 0;

        public ushort lockBitsSet
        {
            get { return _lockBitsSet; }
            set { _lockBitsSet = value; NotifyPropertyChanged(); }
        }
        private ushort _lockBitsSet = 0;


        /// <summary>
        /// Starts at Connect, to match the Disconnected start state.
        /// </summary>
        public ReaderConnectButtonAction readerConnectButtonAction
        {
            get { return _readerConnectButtonAction; }
            set { _readerConnectButtonAction = value; NotifyPropertyChanged(); }
        }
        private ReaderConnectButtonAction _readerConnectButtonAction = ReaderConnectButtonAction.Connect;

        public ReaderOperation readerOperation
        {
            get { return _readerOperation; }
            set { _readerOperation = value; NotifyPropertyChanged(); }
        }
        private ReaderOperation _readerOperation = ReaderOperation.None;

        /// <summary>
        /// The setter raises PropertyChanged even when the new value equals the old one, as every
        /// setter in this class does.
        /// </summary>
        public OperationStatus currentOperationStatus
        {
            get { return _currentOperationStatus; }
            set { _currentOperationStatus = value; NotifyPropertyChanged(); }
        }
        private OperationStatus _currentOperationStatus = OperationStatus.NoStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass no argument. The
        /// null-conditional call makes this a no-op when nothing is subscribed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Tag-specific operation parameters and constants

        // Monza Gen-2 Lock and Permalock bits
        public int KillPasswordLockBit = 31;
        public int M7xxKillPasswordLockBit = 29;
        /// <summary>
        /// In each lock and permalock pair here, the lock position is one above the permalock
        /// position. For example, EPC is 27 and 26, and the kill password is 31 and 30. The M7xx
        /// fields keep that spacing at other positions, for example 29 and 28 for the kill
        /// password.
        /// </summary>
        public int KillPasswordPermalockBit = 30;
        public int M7xxKillPasswordPermalockBit = 28;
        public int AccessPasswordLockBit = 29;
        public int AccessPasswordPermalockBit = 28;
        public int EPCLockBit = 27;
        public int EPCPermalockBit = 26;
        public int UserMemoryLockBit = 25;
        public int M7xxUserMemoryLockBit = 25;
        public int UserMemoryPermalockBit = 24;

        // Monza Gen-2 Tag Kill bit
        public int KillBit = 20;
        /// <summary>
        /// The kill bit has separate positions: 20 for the generic case and 18 for M7xx.
        /// </summary>
        public int M7xxKillBit = 18;
        // Monza R6 EPC Lock bit
        public int MR6EPCLockBit = 14;
        /// <summary>
        /// Both Monza R6 fields give position 14.
        /// </summary>
        public int MR6PermalockBit = 14;
    }

    /// <summary>
    /// Values are NoStatus 0, Success 1 and Failure 2. No property in this class uses this enum.
    /// </summary>
    public enum OpSpecStatus
    {
        NoStatus,
        Success,
        Failure
    }

    /// <summary>
    /// The values are None 0, InventoryRead 1, EncodeRead 2 and EncodeProgram 4, so the number 3
    /// names no member.
    /// </summary>
    public enum ReaderOperation
    {
        None,
        InventoryRead,
        EncodeRead,
        EncodeProgram = 4
    }

    public enum ReaderConnectButtonAction
    {
        Connect,
        Disconnect
    }

    public enum ReaderConnectStatus
    {
        Disconnected,
        Connected,
        ConnectionError
    }

    /// <summary>
    /// BitNotSet is 0, so default(TagLockBitStatus) is BitNotSet.
    /// </summary>
    public enum TagLockBitStatus
    {
        BitNotSet,
        BitSet
    }

    /// <summary>
    /// The values are 0, 1, 2 and 4, so the number 3 names no member. NoStatus is the default and
    /// the start value of currentOperationStatus.
    /// </summary>
    public enum OperationStatus
    {
        NoStatus = 0,
        InProgress = 1,
        Success = 2,
        Failure = 4
    }
}

namespace TagLockControlGUI
{
    /// <summary>
    /// The numbering starts at 1, so default(TagType), which is 0, matches none of GenericMonza 1,
    /// MonzaR6 2 or M7xx 3.
    /// </summary>
    public enum TagType
    {
        GenericMonza = 1,
        MonzaR6,
        M7xx
    }
}
