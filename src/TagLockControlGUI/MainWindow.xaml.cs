/*
 * Connects a WPF window to an RFID reader through the Impinj Octane SDK, then reads and changes
 * the lock state, passwords and kill status of one tag. Each button handler builds a
 * TagOpSequence, deletes any sequences already on the reader, adds the new one and starts
 * inventory. reader_TagOpComplete stops the reader, sets tagType from each result's TID and passes
 * the result to a Process* method that updates the view model. The EPC and passwords read by the
 * status request are reused to target and authorise later writes, so reading status normally comes
 * first. The reader hostname is kept in isolated storage between runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using Impinj.OctaneSdk;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Controls;


namespace TagLockControlGUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region constant declarations

        // Operation ID to fake lock operation completion
        private const UInt16 LOCK_AS_ONE_OPERATION_ID = 10;
        /// <summary>
        /// Per-field lock IDs. The error summary in reader_TagOpComplete names them when they
        /// remain in LockOperationsRequested; this window only ever adds LOCK_AS_ONE_OPERATION_ID
        /// there.
        /// </summary>
        private const UInt16 SET_KILL_PW_LOCK_ID = 100;
        private const UInt16 SET_KILL_PW_UNLOCK_ID = 101;
        private const UInt16 SET_KILL_PW_PERMALOCK_ID = 102;
        private const UInt16 SET_ACCESS_PW_LOCK_ID = 103;
        private const UInt16 SET_ACCESS_PW_UNLOCK_ID = 104;
        private const UInt16 SET_ACCESS_PW_PERMALOCK_ID = 105;
        private const UInt16 SET_EPC_LOCK_ID = 106;
        private const UInt16 SET_EPC_UNLOCK_ID = 107;
        private const UInt16 SET_EPC_PERMALOCK_ID = 108;
        private const UInt16 SET_USER_MEM_LOCK_ID = 109;
        private const UInt16 SET_USER_MEM_UNLOCK_ID = 110;
        private const UInt16 SET_USER_MEM_PERMALOCK_ID = 111;
        private const UInt16 SET_KILL_BIT_ID = 112;

        /// <summary>
        /// Write-op IDs. ProcessTagWriteOpResult compares against these to choose its status text.
        /// A write result with any other ID leaves the status message unchanged.
        /// </summary>
        private const UInt16 SET_ACCESS_PASSWORD_ID = 113;
        private const UInt16 SET_KILL_PASSWORD_ID = 114;

        /// <summary>
        /// Read-op IDs for the three reads queued by GetTagLockStatusButton_Clicked.
        /// ProcessTagReadOpResult branches on them to pick which view model fields to fill.
        /// </summary>
        private const UInt16 RES_MEM_OP_ID = 567;
        private const UInt16 GET_ACCESS_PASSWORD_ID = 568;
        private const UInt16 GET_KILL_PASSWORD_ID = 569;

        // The window binds to this view model as its data context
        private ViewModel.AppViewModel theViewModel = new ViewModel.AppViewModel();

        /// <summary>
        /// Decides which bit positions decode the lock word. Each completion report sets it from
        /// the tag's TID, using the prefixes below; any other TID counts as GenericMonza.
        /// </summary>
        private TagType tagType = TagType.GenericMonza;

        // Octane sdk variables
        private ImpinjReader reader = new ImpinjReader();

        /// <summary>
        /// TID prefixes compared with StartsWith, which is case-sensitive, against the hex text of
        /// each result's TID. All the M7xx and M830_M850 entries map to TagType.M7xx, and MR6 maps
        /// to TagType.MonzaR6.
        /// </summary>
        private const string MR6_TID_Identifier = "E2801160";
        private const string M730_TID_Identifier = "E2801191";
        private const string M750_TID_Identifier = "E2801190";
        private const string M770_TID_Identifier = "E28011A0";
        private const string M775_TID_Identifier = "E2C011A2";
        private const string M780_TID_Identifier = "E28011C0";
        private const string M781_TID_Identifier = "E28011C1";
        private const string M830_M850_TID_Identifier = "E28011B0";

        /// <summary>
        /// Lock operations still awaiting a successful result, keyed by operation ID. An entry is
        /// removed when its lock result reports Success. Any entry left after a completion report
        /// is listed as an error, and then the whole dictionary is cleared.
        /// </summary>
        private Dictionary<int, int> LockOperationsRequested = new Dictionary<int, int>();

        #endregion constant declarations

        #region constructor / initialization

        /// <summary>
        /// Binds the view model before reading the saved hostname, so a stored name reaches the
        /// bound reader name field.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = theViewModel;

            // Per-user, per-assembly store. Window_Closing writes the same file name, so the name
            // saved on close is read back here on the next start.
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForAssembly();

            // OpenOrCreate creates an empty file on the first run, so reading it never fails
            // because the file is missing. Inside this block, "reader" means the StreamReader, not
            // the ImpinjReader field.
            using (IsolatedStorageFileStream sr = new IsolatedStorageFileStream("SpeedwayR_hostname", FileMode.OpenOrCreate, userStore))
            using (StreamReader reader = new StreamReader(sr))
            {
                // An empty file gives null, and the view model keeps its default name. A file
                // holding only an empty line gives "", which is not null and so replaces the name.
                // DoConnect then rejects that empty name as invalid.
                string hostname = reader.ReadLine();

                if (hostname != null)
                {
                    theViewModel.readerName = hostname;
                }
            }
        }

        #endregion constructor / initialization

        #region button handlers

        // react to Connect button click
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's action is toggled by DoConnect and DoDisconnect. Because of that, the
            // same button connects and disconnects.
            switch (theViewModel.readerConnectButtonAction)
            {
                case ViewModel.ReaderConnectButtonAction.Connect:
                    DoConnect();
                    break;
                case ViewModel.ReaderConnectButtonAction.Disconnect:
                    DoDisconnect();
                    break;
            }
        }

        /// <summary>
        /// Connects to the reader named in the view model, applies fixed settings and subscribes
        /// reader_TagOpComplete. Any exception from Connect, QueryDefaultSettings or ApplySettings
        /// is caught and shown as a ConnectionError status.
        /// </summary>
        private void DoConnect()
        {
            // A null or empty name skips the connection attempt entirely and goes straight to the
            // "Invalid reader name" branch.
            if (reader != null && !String.IsNullOrEmpty(theViewModel.readerName))
            {
                try
                {
                    theViewModel.statusMessage = "Connecting...";

                    // try to connect
                    reader.Connect(theViewModel.readerName);

                    // check if the reader is connected
                    if (reader.IsConnected)
                    {
                        // The button flips to Disconnect before the settings are applied. If
                        // ApplySettings throws, the status becomes ConnectionError but the button
                        // still offers Disconnect.
                        theViewModel.readerConnectStatus = ViewModel.ReaderConnectStatus.Connected;
                        theViewModel.readerConnectButtonAction = ViewModel.ReaderConnectButtonAction.Disconnect;

                        // get default settings
                        Settings settings = reader.QueryDefaultSettings();

                        // report mode configuration
                        settings.ReaderMode = ReaderMode.AutoSetDenseReader;
                        // DualTarget search in session 1, with one report per tag (Individual), so
                        // each tag operation completion arrives as its own event.
                        settings.SearchMode = SearchMode.DualTarget;
                        settings.Session = 1;

                        settings.Report.Mode = ReportMode.Individual;
                        settings.Antennas.DisableAll();
                        // Only antenna 1 is used, at 22 dBm transmit power and -55 dBm receive
                        // sensitivity. Every other antenna was disabled just above.
                        settings.Antennas.GetAntenna(1).IsEnabled = true;
                        settings.Antennas.GetAntenna(1).TxPowerInDbm = 22.0;
                        settings.Antennas.GetAntenna(1).RxSensitivityInDbm = -55;
                        // FastId puts the TID in each report. reader_TagOpComplete reads
                        // result.Tag.Tid to choose how the lock word is decoded.
                        settings.Report.IncludeFastId = true;
                        settings.Report.IncludePcBits = true;

                        // apply the updated settings...
                        reader.ApplySettings(settings);

                        // Setup a listener to detect when tag operations complete on the reader.  
                        // TagOperationSequence operations execute automatically per individual antenna event.
                        reader.TagOpComplete += reader_TagOpComplete;

                        theViewModel.statusMessage = "Connected.";
                    }
                }
                catch (Exception ex)
                {
                    theViewModel.readerConnectStatus = ViewModel.ReaderConnectStatus.ConnectionError;
                    // When an inner exception exists, its message is appended after a semicolon,
                    // giving "outer; inner". The other catch blocks in this window format their
                    // messages the same way.
                    theViewModel.statusMessage = String.Format("Connection attempt failed: {0}", ex.InnerException == null ? ex.Message : ex.Message + "; " + ex.InnerException.Message);
                }
            }
            else
            {
                theViewModel.readerConnectStatus = ViewModel.ReaderConnectStatus.ConnectionError;
                theViewModel.statusMessage = "Invalid reader name";
            }
        }

        /// <summary>
        /// Undoes DoConnect: it removes the completion handler, disconnects, and sets the button
        /// back to Connect.
        /// </summary>
        private void DoDisconnect()
        {
            try
            {
                // Removing the handler before Disconnect keeps a later DoConnect from subscribing
                // it a second time, which would run reader_TagOpComplete twice per report.
                reader.TagOpComplete -= reader_TagOpComplete;

                reader.Disconnect();
                theViewModel.readerConnectStatus = ViewModel.ReaderConnectStatus.Disconnected;
                theViewModel.readerConnectButtonAction = ViewModel.ReaderConnectButtonAction.Connect;
                theViewModel.statusMessage = "Ready";
            }
            catch (Exception ex)
            {
                theViewModel.readerConnectStatus = ViewModel.ReaderConnectStatus.ConnectionError;
                theViewModel.statusMessage = String.Format("Disconnect attempt failed: {0}", ex.InnerException == null ? ex.Message : ex.Message + "; " + ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Runs as the window closes. It detaches the handler, disconnects if still connected, and
        /// saves the reader name for the constructor to read on the next start.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            theViewModel.statusMessage = "Application closing...";

            reader.TagOpComplete -= reader_TagOpComplete;

            // disconnect from the reader...
            if (reader.IsConnected)
            {
                reader.Disconnect();
            }

            // Create an file in isolated storage because the user may not have write access to program's dir on Windows7
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForAssembly();
            // FileMode.Create truncates the file, so only the latest name is kept.
            using (IsolatedStorageFileStream sw = new IsolatedStorageFileStream("SpeedwayR_hostname", FileMode.Create, userStore))
            using (StreamWriter writer = new StreamWriter(sw))
            {
                // A null reader name writes an empty line. The constructor reads that back as "".
                writer.WriteLine(theViewModel.readerName);
            }
        }

        /// <summary>
        /// Queues three reads of the reserved bank: the lock word, then the access password, then
        /// the kill password. Their results come back through ProcessTagReadOpResult, keyed by op
        /// ID. This sequence sets no TargetTag, unlike the write and lock paths.
        /// </summary>
        private void GetTagLockStatusButton_Clicked(object sender, RoutedEventArgs e)
        {
            theViewModel.statusMessage = "Getting tag lock status ...";

            try
            {
                // Define a sequence of 3 tag operations
                // Read the lock bits, the access password and the kill password
                // from the reserved memory bank
                TagOpSequence seq = new TagOpSequence();
                // RES
                TagReadOp lockBitsReadOp = new TagReadOp();
                // Two words from word 4 form the 32-bit value that ProcessTagReadOpResult decodes
                // bit by bit as the lock word.
                lockBitsReadOp.Id = RES_MEM_OP_ID;
                lockBitsReadOp.MemoryBank = MemoryBank.Reserved;
                lockBitsReadOp.WordPointer = 4;
                lockBitsReadOp.WordCount = 2;

                // access password
                TagReadOp accessPasswordReadOp = new TagReadOp();
                // Words 2 and 3 of the reserved bank hold the access password.
                // SetAccessPasswordButton_Clicked writes at the same word pointer.
                accessPasswordReadOp.Id = GET_ACCESS_PASSWORD_ID;
                accessPasswordReadOp.MemoryBank = MemoryBank.Reserved;
                accessPasswordReadOp.WordPointer = 2;
                accessPasswordReadOp.WordCount = 2;

                // kill password
                TagReadOp killPasswordReadOp = new TagReadOp();
                // Words 0 and 1 of the reserved bank hold the kill password.
                killPasswordReadOp.Id = GET_KILL_PASSWORD_ID;
                killPasswordReadOp.MemoryBank = MemoryBank.Reserved;
                killPasswordReadOp.WordPointer = 0;
                killPasswordReadOp.WordCount = 2;

                seq.Ops.Add(lockBitsReadOp);
                seq.Ops.Add(accessPasswordReadOp);
                seq.Ops.Add(killPasswordReadOp);

                // Adding the sequence alone does nothing. Start begins inventory, and
                // reader_TagOpComplete stops it after the first completion. Earlier sequences
                // stay on the reader until deleted, so they are cleared first.
                reader.DeleteAllOpSequences();
                reader.AddOpSequence(seq);
                reader.Start();
            }
            catch (Exception ex)
            {
                theViewModel.statusMessage = String.Format("Error during get tag lock status: {0}", ex.InnerException == null ? ex.Message : ex.Message + "; " + ex.InnerException.Message);
            }

        }

        /// <summary>
        /// Asks for confirmation, then sends a single kill operation to the tag whose EPC was last
        /// read. The kill password is the current text of the view model field, which the status
        /// read fills from the tag. Cancel does nothing, and the status stays as
        /// SetTagLockStatusButton_Clicked left it.
        /// </summary>
        private void SetKillBit()
        {
            String alertMessage = "You have requested a Kill tag operation, after which the tag will be rendered useless. Continue?";

            MessageBoxResult result = MessageBox.Show(alertMessage, "Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Warning);

            if (result == MessageBoxResult.OK)
            {
                try
                {
                    theViewModel.statusMessage = "Killing tag...";

                    // Define a sequence with a single tag kill operation.
                    TagOpSequence tagOpSequence = new TagOpSequence();

                    // Target the operation at the tag with the current EPC
                    tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
                    // Bit 32 skips the 16-bit CRC and 16-bit PC words at the start of the EPC
                    // bank, so the filter compares against the EPC itself. The write paths use the
                    // same pointer.
                    tagOpSequence.TargetTag.BitPointer = 32;
                    tagOpSequence.TargetTag.Data = theViewModel.epcFromTag;

                    TagKillOp killOp = new TagKillOp();
                    killOp.Id = SET_KILL_BIT_ID;
                    // A kill password that is not valid hex makes FromHexString throw. The catch
                    // below turns that into the status message.
                    killOp.KillPassword = TagData.FromHexString(theViewModel.killPassword);

                    // include the kill tag operation
                    tagOpSequence.Ops.Add(killOp);

                    reader.DeleteAllOpSequences();
                    reader.AddOpSequence(tagOpSequence);
                    reader.Start();
                }
                catch (Exception ex)
                {
                    theViewModel.statusMessage = String.Format("Error during Kill tag operation: {0}", ex.InnerException == null ? ex.Message : ex.Message + "; " + ex.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// When the kill box is ticked, this goes to SetKillBit. Otherwise it sends one TagLockOp
        /// that sets all four lock fields together from the view model's selected states. The tag
        /// is targeted by the EPC from the last status read, and the operation is authorised with
        /// the access password field.
        /// </summary>
        private void SetTagLockStatusButton_Clicked(object sender, RoutedEventArgs e)
        {
            theViewModel.statusMessage = "Setting tag lock status...";
            // lockBitsToSet is reset here, and then incremented once below when the lock op is
            // recorded.
            theViewModel.lockBitsToSet = 0;

            // kill tag path
            if (theViewModel.SetTagKillBit)
            {
                SetKillBit();
            }
            else
            {
                try
                {
                    // Define a sequence with a single lock operation that sets all lock states at once.
                    TagOpSequence tagOpSequence = new TagOpSequence();

                    // A fresh TargetTag is assigned before its fields are set, so any filter left
                    // on the object by the constructor is replaced.
                    tagOpSequence.TargetTag = new TargetTag();
                    // Target the operation at the tag with the current EPC
                    tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
                    tagOpSequence.TargetTag.BitPointer = 32;
                    tagOpSequence.TargetTag.Data = theViewModel.epcFromTag;

                    // The access password comes from the editable field, not from
                    // accessPasswordFromTag, so an edited but unwritten password is what gets
                    // sent.
                    TagData accessPassword = TagData.FromHexString(theViewModel.accessPassword);

                    TagLockOp lockOp = new TagLockOp();
                    lockOp.Id = LOCK_AS_ONE_OPERATION_ID;
                    lockOp.AccessPassword = accessPassword;
                    // Parsing ignores case and expects TagLockState names, such as those
                    // ProcessTagReadOpResult stores with ToString. Any other text throws and is
                    // caught below.
                    lockOp.KillPasswordLockType = (TagLockState)(Enum.Parse(typeof(TagLockState), theViewModel.SetKillPasswordLockState, true));
                    lockOp.AccessPasswordLockType =  (TagLockState)(Enum.Parse(typeof(TagLockState), theViewModel.SetAccessPasswordLockState, true));
                    lockOp.EpcLockType = (TagLockState)(Enum.Parse(typeof(TagLockState), theViewModel.SetEpcLockState, true));
                    lockOp.UserLockType = (TagLockState)(Enum.Parse(typeof(TagLockState), theViewModel.SetUserMemoryLockState, true));

                    // include the lock as one tag operation
                    tagOpSequence.Ops.Add(lockOp);
                    // Records the lock op as pending before it is sent. The stored value is 0,
                    // because of the reset above and the post-increment. Only the key is used
                    // later: success removes it, and a leftover key is reported as "Lock
                    // operation".
                    LockOperationsRequested[LOCK_AS_ONE_OPERATION_ID] = theViewModel.lockBitsToSet++;

                    if (tagOpSequence.Ops.Count != 0)
                    {
                        reader.DeleteAllOpSequences();
                        reader.AddOpSequence(tagOpSequence);
                        reader.Start();
                    }
                    else
                    {
                        MessageBox.Show("No lock bits selected to write to tag.");
                    }
                }
                catch (Exception ex)
                {
                    theViewModel.statusMessage = String.Format("Error setting tag lock status: {0}", ex.InnerException == null ? ex.Message : ex.Message + "; " + ex.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// Confirms and then writes the access password field into reserved words 2 and 3. The
        /// write is authorised with the password last read from the tag, or with all zeros if none
        /// was read.
        /// </summary>
        private void SetAccessPasswordButton_Clicked(object sender, RoutedEventArgs e)
        {
            string alertMessage;

            // The confirmation wording depends on whether a password has been read from the tag.
            // With nothing read, it offers "set to" instead of "changed from".
            if (String.IsNullOrEmpty(theViewModel.accessPasswordFromTag))
            {
                alertMessage = String.Format("Access password will be set to {0}. Continue?", theViewModel.accessPassword);
            }
            else
            {
                alertMessage = String.Format("Access password will be changed from {0} to {1}. Continue?", theViewModel.accessPasswordFromTag, theViewModel.accessPassword);
            }

            MessageBoxResult result = MessageBox.Show(alertMessage, "Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Warning);

            if (result == MessageBoxResult.OK)
            {
                theViewModel.statusMessage = "Writing Access Password...";

                try
                {
                    // Define a sequence of a tag write operation 
                    // Write the Access Password
                    TagOpSequence tagOpSequence = new TagOpSequence();

                    tagOpSequence.TargetTag = new TargetTag();

                    // Without a read EPC, the EPC filter is skipped. The kill-password and kill
                    // paths always assign epcFromTag without this check.
                    if (!String.IsNullOrEmpty(theViewModel.epcFromTag))
                    {
                        // Target the operation at the tag with the current EPC
                        tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
                        tagOpSequence.TargetTag.BitPointer = 32;
                        tagOpSequence.TargetTag.Data = theViewModel.epcFromTag;
                    }

                    TagWriteOp writeOp = new TagWriteOp();
                    writeOp.Id = SET_ACCESS_PASSWORD_ID;

                    // Unlock password defaults to zero
                    if (!String.IsNullOrEmpty(theViewModel.accessPasswordFromTag))
                    {
                        // The old password read from the tag is what authorises the write.
                        // Overwriting the field with the new value leaves accessPasswordFromTag
                        // unchanged until the next status read.
                        writeOp.AccessPassword = TagData.FromHexString(theViewModel.accessPasswordFromTag);
                    }
                    else
                    {
                        writeOp.AccessPassword = TagData.FromHexString("00000000");
                    }


                    writeOp.MemoryBank = MemoryBank.Reserved;
                    // The write starts at word 2, matching the access password read at word 2. The
                    // two words written are the 8 hex digits of the field.
                    writeOp.WordPointer = 2;
                    writeOp.Data = TagData.FromHexString(theViewModel.accessPassword);

                    // include the write operation
                    tagOpSequence.Ops.Add(writeOp);

                    reader.DeleteAllOpSequences();
                    reader.AddOpSequence(tagOpSequence);
                    reader.Start();
                }
                catch (Exception ex)
                {
                    theViewModel.statusMessage = String.Format("Writing Access password attempt failed: {0}", ex.InnerException == null ? ex.Message : ex.Message + "; " + ex.InnerException.Message);
                }
            }
            else
            {
                theViewModel.statusMessage = "Writing Access password cancelled";
            }
        }

        /// <summary>
        /// Confirms and then writes the kill password field into reserved words 0 and 1. The tag is
        /// targeted by the last read EPC. The confirmation compares the new value with
        /// killPasswordFromTag.
        /// </summary>
        private void SetKillPasswordButton_Clicked(object sender, RoutedEventArgs e)
        {
            string alertMessage;

            if (String.IsNullOrEmpty(theViewModel.killPasswordFromTag))
            {
                alertMessage = String.Format("Kill password will be set to {0}. Continue?", theViewModel.killPassword);
            }
            else
            {
                alertMessage = String.Format("Kill password will be changed from {0} to {1}. Continue?", theViewModel.killPasswordFromTag, theViewModel.killPassword);
            }

            MessageBoxResult result = MessageBox.Show(alertMessage, "Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Warning);

            if (result == MessageBoxResult.OK)
            {
                theViewModel.statusMessage = "Writing Kill Password...";

                try
                {
                    // Define a sequence of a tag write operation 
                    // Write the Kill Password
                    TagOpSequence tagOpSequence = new TagOpSequence();

                    tagOpSequence.TargetTag = new TargetTag();
                    
                    // Target the operation at the tag with the current EPC
                    tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
                    tagOpSequence.TargetTag.BitPointer = 32;
                    tagOpSequence.TargetTag.Data = theViewModel.epcFromTag;

                    TagWriteOp writeOp = new TagWriteOp();
                    writeOp.Id = SET_KILL_PASSWORD_ID;

                    // Unlock password defaults to zero
                    if (!String.IsNullOrEmpty(theViewModel.accessPasswordFromTag))
                    {
                        // The write is authorised by the access password last read from the tag,
                        // not by the kill password. With nothing read, zeros are used, as in the
                        // access password path.
                        writeOp.AccessPassword = TagData.FromHexString(theViewModel.accessPasswordFromTag);
                    }
                    else
                    {
                        writeOp.AccessPassword = TagData.FromHexString("00000000");
                    }

                    writeOp.MemoryBank = MemoryBank.Reserved;
                    // Word 0 is the start of the kill password. This matches killPasswordReadOp.
                    writeOp.WordPointer = 0;
                    writeOp.Data = TagData.FromHexString(theViewModel.killPassword);

                    // include the write operation
                    tagOpSequence.Ops.Add(writeOp);

                    reader.DeleteAllOpSequences();
                    reader.AddOpSequence(tagOpSequence);
                    reader.Start();
                }
                catch (Exception ex)
                {
                    theViewModel.statusMessage = String.Format("Writing kill password attempt failed: {0}", ex.InnerException == null ? ex.Message : ex.Message + "; " + ex.InnerException.Message);
                }
            }
            else
            {
                theViewModel.statusMessage = "Writing kill password cancelled";
            }
        }

        #endregion button handlers

        #region octanesdk event handlers

        // Called when the reader sees a Tag Operation complete
        public void reader_TagOpComplete(ImpinjReader reader, TagOpReport results)
        {
            // Stop the reader ASAP as long as any tag operation has completed
            try
            {
                // Stops inventory as soon as the first report arrives, so a started sequence does
                // not keep running. If Stop throws, a message box shows the error and processing
                // of the results still continues.
                reader.Stop();
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Exception: {0}", ex.Message));
            }
            
            // Loop through all the tagops
            foreach (TagOpResult result in results)
            {
                // identify chip type via tid
                string tid = result.Tag.Tid.ToHexString();
                // An unrecognised TID is decoded as GenericMonza, not as the type of an earlier tag.
                if (tid.StartsWith(M730_TID_Identifier) || tid.StartsWith(M750_TID_Identifier) ||  tid.StartsWith(M770_TID_Identifier) || tid.StartsWith(M775_TID_Identifier) || tid.StartsWith(M780_TID_Identifier) || tid.StartsWith(M781_TID_Identifier)  || tid.StartsWith(M830_M850_TID_Identifier))
                {
                    // Each result overwrites tagType before its Process* call. A read result is
                    // therefore decoded with the bit layout of the tag it came from.
                    tagType = TagType.M7xx;
                }
                else if (tid.StartsWith(MR6_TID_Identifier))
                {
                    tagType = TagType.MonzaR6;
                }
                else
                {
                    tagType = TagType.GenericMonza;
                }


                // Dispatches by concrete result type. The read handler then branches again on
                // OpId, because a single status request returns three read results.
                if (result is TagLockOpResult)
                {
                    ProcessTagLockOpResult(result as TagLockOpResult);
                }
                else if (result is TagWriteOpResult)
                {
                    ProcessTagWriteOpResult(result as TagWriteOpResult);
                }
                else if (result is TagReadOpResult)
                {
                    ProcessTagReadOpResult(result as TagReadOpResult);
                }
                else if (result is TagKillOpResult)
                {
                    ProcessTagKillOpResult(result as TagKillOpResult);
                }
                else
                {
                    // Reached only for result types other than lock, write, read or kill. The text
                    // says "Read" whatever the actual type was.
                    theViewModel.statusMessage = "Tag Read operation failed.";
                }
            }

            // Any key left at this point had no successful lock result in this report. For
            // example, a failed lock with ID 10 leaves its key, and the box shows "Errors
            // performing:" followed by "Lock operation". A report without any lock result also
            // leaves the key, so it is listed too.
            if (LockOperationsRequested.Count != 0)
            {
                String errorMessage = "Errors performing: ";

                foreach (KeyValuePair<int, int> e in LockOperationsRequested)
                {

                    // Keys not matched by any case add no text, but they are still cleared below.
                    switch (e.Key)
                    {
                        case LOCK_AS_ONE_OPERATION_ID:
                            errorMessage += "\n\tLock operation";
                            break;

                        case SET_KILL_PW_LOCK_ID:
                            errorMessage += "\n\tKill password lock";
                            break;

                        case SET_KILL_PW_UNLOCK_ID:
                            errorMessage += "\n\tKill password unlock";
                            break;

                        case SET_KILL_PW_PERMALOCK_ID:
                            errorMessage += "\n\tKill password permalock";
                            break;

                        case SET_ACCESS_PW_LOCK_ID:
                            errorMessage += "\n\tAccess password lock";
                            break;

                        case SET_ACCESS_PW_UNLOCK_ID:
                           errorMessage += "\n\tAccess password unlock";
                            break;

                        case SET_ACCESS_PW_PERMALOCK_ID:
                           errorMessage += "\n\tAccess password permalock";
                            break;

                        case SET_EPC_LOCK_ID:
                           errorMessage += "\n\tEPC lock";
                            break;

                        case SET_EPC_UNLOCK_ID:
                           errorMessage += "\n\tEPC unlock";
                            break;

                        case SET_EPC_PERMALOCK_ID:
                           errorMessage += "\n\tEPC permalock";
                            break;

                        case SET_USER_MEM_LOCK_ID:
                           errorMessage += "\n\tUser Memory lock";
                            break;

                        case SET_USER_MEM_UNLOCK_ID:
                           errorMessage += "\n\tUser Memory unlock";
                            break;

                        case SET_USER_MEM_PERMALOCK_ID:
                           errorMessage += "\n\tUser Memory permalock";
                            break;
                    } 

                }
                    
                MessageBox.Show(errorMessage, "Error!", MessageBoxButton.OK, MessageBoxImage.Warning);

                // Clearing after the message means a pending lock is reported at most once, even
                // if a later report arrives.
                LockOperationsRequested.Clear();
            }
        }

        /// <summary>
        /// Sets the status from the lock result. On success, it removes the op's ID from
        /// LockOperationsRequested so that reader_TagOpComplete does not list it as an error. A
        /// failure leaves the entry in place for that summary.
        /// </summary>
        private void ProcessTagLockOpResult(TagLockOpResult lockOpResult)
        {
            if (lockOpResult.Result == LockResultStatus.Success)
            {
                theViewModel.statusMessage = "Lock operation succeeded.";

                // clear off the operation from the requested operations
                int value;
                // OpId is looked up as an int key. Only IDs recorded by
                // SetTagLockStatusButton_Clicked are present, so other successful lock results
                // remove nothing.
                if (LockOperationsRequested.TryGetValue(lockOpResult.OpId, out value))
                {
                    LockOperationsRequested.Remove(lockOpResult.OpId);
                }
            }
            else
            {
                theViewModel.statusMessage = "Lock operation failed.";
            }
        }

        /// <summary>
        /// Reports success or failure only for the two password write IDs. The failure text
        /// includes the SDK's result status name.
        /// </summary>
        private void ProcessTagWriteOpResult(TagWriteOpResult tagWriteOpResult)
        {
            if (tagWriteOpResult.Result == WriteResultStatus.Success)
            {

                if (tagWriteOpResult.OpId == SET_ACCESS_PASSWORD_ID)
                {
                    theViewModel.statusMessage = "Write Access password operation succeeded.";
                }
                else if (tagWriteOpResult.OpId == SET_KILL_PASSWORD_ID)
                {
                    theViewModel.statusMessage = "Write Kill password operation succeeded.";
                }
            }
            else
            {
                if (tagWriteOpResult.OpId == SET_ACCESS_PASSWORD_ID)
                {
                    theViewModel.statusMessage = String.Format("Write Access password operation failed: {0}", tagWriteOpResult.Result.ToString());
                }
                else if (tagWriteOpResult.OpId == SET_KILL_PASSWORD_ID)
                {
                    theViewModel.statusMessage = String.Format("Write Kill password operation failed: {0}", tagWriteOpResult.Result.ToString());
                }
            }
        }

        /// <summary>
        /// Handles the three reads from GetTagLockStatusButton_Clicked. For the lock word, each
        /// field's lock and permalock bits are decoded into a "Get" bit status and a "Set" lock
        /// state, so the set controls start at the tag's current state. Password reads fill both
        /// the editable field and the FromTag copy. Failed reads change nothing, not even the
        /// status message.
        /// </summary>
        private void ProcessTagReadOpResult(TagReadOpResult tagReadOpResult)
        {

            if (tagReadOpResult.Result == ReadResultStatus.Success)
            {

                if (tagReadOpResult.OpId == RES_MEM_OP_ID)
                {
                    theViewModel.statusMessage = "Read tag lock bits operation succeeded.";
                    // The EPC of the tag that answered is kept. The later write, lock and kill
                    // sequences use it as their target filter.
                    theViewModel.epcFromTag = tagReadOpResult.Tag.Epc.ToHexString();

                    // The two words read become one 32-bit value. Every IsBitSet call below tests
                    // a position in it.
                    uint value = tagReadOpResult.Data.ToUnsignedInt();

                    bool b;

                    // KillPW read
                    b = false;
                    // The kill password lock bit sits at an M7xx-specific position. GenericMonza
                    // and MonzaR6 share the other position, both taken from the view model.
                    switch (tagType)
                    {
                        case TagType.GenericMonza:
                        case TagType.MonzaR6:
                            b = IsBitSet(value, theViewModel.KillPasswordLockBit);
                            break;
                        case TagType.M7xx:
                            b = IsBitSet(value, theViewModel.M7xxKillPasswordLockBit);
                            break;
                    }

                    if (b)
                    {
                        theViewModel.GetKillPasswordLockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetKillPasswordLockState = TagLockState.Locked.ToString();
                    }
                    else
                    {
                        theViewModel.GetKillPasswordLockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetKillPasswordLockState = TagLockState.Unlocked.ToString();
                    }

                    // The lock-bit result is saved before b is reused. That lets the permalock
                    // step tell the lock-only case apart from the case where neither bit is set.
                    bool killPasswordLockBitSet = b;

                    b = false;
                    switch (tagType)
                    {
                        case TagType.GenericMonza:
                        case TagType.MonzaR6:
                            b = IsBitSet(value, theViewModel.KillPasswordPermalockBit);
                            break;
                        case TagType.M7xx:
                            b = IsBitSet(value, theViewModel.M7xxKillPasswordPermalockBit);
                            break;
                    }

                    // A permalock bit shows as PermLocked whatever the lock bit says. When neither
                    // bit is set, the state is Unlocked. When only the lock bit is set, Locked is
                    // kept and the permalock status shows the bit as not set.
                    if (b)
                    {
                        theViewModel.GetKillPasswordPermalockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetKillPasswordLockState = TagLockState.PermLocked.ToString();
                    }
                    else if (!killPasswordLockBitSet)
                    {
                        theViewModel.GetKillPasswordPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetKillPasswordLockState = TagLockState.Unlocked.ToString();
                    }
                    else
                    {
                        theViewModel.GetKillPasswordPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                    }

                    // AP read
                    if (IsBitSet(value, theViewModel.AccessPasswordLockBit))
                    {
                        theViewModel.GetAccessPasswordLockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetAccessPasswordLockState = TagLockState.Locked.ToString();
                    }
                    else
                    {
                        theViewModel.GetAccessPasswordLockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetAccessPasswordLockState = TagLockState.Unlocked.ToString();
                    }

                    // The access password, and the EPC and user memory fields below, use the state
                    // string just set from the lock bit instead of a saved bool. For example, lock
                    // bit set with permalock clear keeps "Locked", while both clear gives
                    // "Unlocked".
                    if (IsBitSet(value, theViewModel.AccessPasswordPermalockBit))
                    {
                        theViewModel.GetAccessPasswordPermalockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetAccessPasswordLockState = TagLockState.PermLocked.ToString();
                    }
                    else if (theViewModel.SetAccessPasswordLockState != TagLockState.Locked.ToString())
                    {
                        theViewModel.GetAccessPasswordPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetAccessPasswordLockState = TagLockState.Unlocked.ToString();
                    }
                    else
                    {
                        theViewModel.GetAccessPasswordPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                    }

                    // TID read
                    // no operation needed

                    // EPC read
                    b = false;
                    // For EPC, MonzaR6 has its own lock and permalock positions. M7xx shares the
                    // GenericMonza positions.
                    switch (tagType)
                    {
                        case TagType.GenericMonza:
                        case TagType.M7xx:
                            b = IsBitSet(value, theViewModel.EPCLockBit);
                            break;
                        case TagType.MonzaR6:
                            b = IsBitSet(value, theViewModel.MR6EPCLockBit);
                            break;
                    }

                    if (b)
                    {
                        theViewModel.GetEpcLockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetEpcLockState = TagLockState.Locked.ToString();
                    }
                    else
                    {
                        theViewModel.GetEpcLockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetEpcLockState = TagLockState.Unlocked.ToString();
                    }

                    b = false;
                    switch (tagType)
                    {
                        case TagType.GenericMonza:
                        case TagType.M7xx:
                            b = IsBitSet(value, theViewModel.EPCPermalockBit);
                            break;
                        case TagType.MonzaR6:
                            b = IsBitSet(value, theViewModel.MR6PermalockBit);
                            break;
                    }

                    if (b)
                    {
                        theViewModel.GetEpcPermalockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetEpcLockState = TagLockState.PermLocked.ToString();
                    }
                    else if (theViewModel.SetEpcLockState != TagLockState.Locked.ToString())
                    {
                        theViewModel.GetEpcPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetEpcLockState = TagLockState.Unlocked.ToString();
                    }
                    else
                    {
                        theViewModel.GetEpcPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                    }

                    // User mem read
                    if (IsBitSet(value, theViewModel.UserMemoryLockBit))
                    {
                        theViewModel.GetUserMemoryLockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetUserMemoryLockState = TagLockState.Locked.ToString();
                    }
                    else
                    {
                        theViewModel.GetUserMemoryLockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetUserMemoryLockState = TagLockState.Unlocked.ToString();
                    }

                    // User memory uses the same bit positions for every tag type.
                    if (IsBitSet(value, theViewModel.UserMemoryPermalockBit))
                    {
                        theViewModel.GetUserMemoryPermalockBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        theViewModel.SetUserMemoryLockState = TagLockState.PermLocked.ToString();
                    }
                    else if (theViewModel.SetUserMemoryLockState != TagLockState.Locked.ToString())
                    {
                        theViewModel.GetUserMemoryPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetUserMemoryLockState = TagLockState.Unlocked.ToString();
                    }
                    else
                    {
                        theViewModel.GetUserMemoryPermalockBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                    }

                    // TagKill read
                    b = false;
                    // The kill bit has an M7xx-specific position. GenericMonza and MonzaR6 share
                    // the other one.
                    switch (tagType)
                    {
                        case TagType.GenericMonza:
                        case TagType.MonzaR6:
                            b = IsBitSet(value, theViewModel.KillBit);
                            break;
                        case TagType.M7xx:
                            b = IsBitSet(value, theViewModel.M7xxKillBit);
                            break;
                    }

                    if (b)
                    {
                        theViewModel.GetTagKillBitStatus = ViewModel.TagLockBitStatus.BitSet;
                        // Setting SetTagKillBit from the tag means that, while it stays true, the
                        // next click of the set-lock button goes to the kill path instead of
                        // sending a lock op.
                        theViewModel.SetTagKillBit = true;
                    }
                    else
                    {
                        theViewModel.GetTagKillBitStatus = ViewModel.TagLockBitStatus.BitNotSet;
                        theViewModel.SetTagKillBit = false;
                    }
                }
                else if (tagReadOpResult.OpId == GET_ACCESS_PASSWORD_ID)
                {
                    theViewModel.statusMessage = "Read Access password operation succeeded.";
                    // Spaces are stripped from the TagData text, leaving plain hex digits. In that
                    // form the value can go back through TagData.FromHexString when writes are
                    // authorised.
                    theViewModel.accessPassword = tagReadOpResult.Data.ToString().Replace(" ", String.Empty);
                    theViewModel.accessPasswordFromTag = theViewModel.accessPassword;
                }
                else if (tagReadOpResult.OpId == GET_KILL_PASSWORD_ID)
                {
                    theViewModel.statusMessage = "Read Kill password operation succeeded.";
                    // killPasswordFromTag is only used to word the kill password confirmation.
                    // Writes still authorise with the access password.
                    theViewModel.killPassword = tagReadOpResult.Data.ToString().Replace(" ", String.Empty);
                    theViewModel.killPasswordFromTag = theViewModel.killPassword;
                }
            }
            
        }

        /// <summary>
        /// Shows the kill result. On failure, the SDK's status name is appended to the message.
        /// </summary>
        private void ProcessTagKillOpResult(TagKillOpResult tagKillOpResult)
        {
            if (tagKillOpResult.Result == KillResultStatus.Success)
            {
                theViewModel.statusMessage = "Tag Kill operation succeeded.";
            }
            else
            {
                theViewModel.statusMessage = String.Format("Tag Kill operation failed: {0}", tagKillOpResult.Result.ToString());
            }
        }

        #endregion octanesdk event handlers

        #region utilities

        /// <summary>
        /// Tests bit pos of b, counting from the least significant bit as 0. For example, b = 5
        /// (binary 101) gives true for pos 0 and 2 and false for pos 1.
        /// </summary>
        private Boolean IsBitSet(uint b, int pos)
        {
            // The int shift uses only the low 5 bits of pos, so positions are expected in 0 to 31.
            // At pos 31, 1 << 31 is negative, but the uint and int operands are widened to long.
            // The bit still lines up, and the test still works.
            return (b & (1 << pos)) != 0;
        }

        #endregion utilities


    }
}
