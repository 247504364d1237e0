/*
 * Checks through xUnit that AppViewModel reports property changes by name: each test subscribes to
 * PropertyChanged after any setup, records the names raised, and compares them in order alongside
 * the property values.
 */
using System.Collections.Generic;
using Xunit;

namespace ViewModel.Tests
{
    public class AppViewModelTests
    {
        [Fact]
        public void ReaderConnectStatusDrivesReaderConnected()
        {
            AppViewModel viewModel = new AppViewModel();
            List<string> changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // The expected list puts readerConnected ahead of readerConnectStatus, so the derived
            // flag's notice must come first.
            viewModel.readerConnectStatus = ReaderConnectStatus.Connected;
            Assert.True(viewModel.readerConnected);
            Assert.Equal(new[] { "readerConnected", "readerConnectStatus" }, changed);

            viewModel.readerConnectStatus = ReaderConnectStatus.Disconnected;
            Assert.False(viewModel.readerConnected);

            // Going back to Connected first shows that ConnectionError itself, not a leftover
            // Disconnected, clears readerConnected.
            viewModel.readerConnectStatus = ReaderConnectStatus.Connected;
            viewModel.readerConnectStatus = ReaderConnectStatus.ConnectionError;
            Assert.False(viewModel.readerConnected);
        }

        [Fact]
        public void UpdateTagLockStatesRaisesTheFourLockStateNames()
        {
            AppViewModel viewModel = new AppViewModel();
            // Set before subscribing, so this change's own notice stays out of the recorded list.
            viewModel.SetEpcLockState = "PermLocked";
            List<string> changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            viewModel.UpdateTagLockStates();

            Assert.Equal(new[] { "SetKillPasswordLockState", "SetAccessPasswordLockState", "SetEpcLockState", "SetUserMemoryLockState" }, changed);
            Assert.Equal("PermLocked", viewModel.SetEpcLockState);
            Assert.Equal("None", viewModel.SetKillPasswordLockState);
        }
    }
}
