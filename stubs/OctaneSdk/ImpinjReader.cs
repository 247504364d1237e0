// Stand-in for the Octane SDK and a reader with one simulated tag: there is no network and no
// device; the reader and its tag live in this process.
using System;
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    public delegate void TagOpCompleteHandler(ImpinjReader reader, TagOpReport report);

    /// <summary>
    /// A reader with one simulated Gen2 tag always in its field.
    /// </summary>
    public class ImpinjReader
    {
        private readonly SimulatedTag tag = new SimulatedTag();
        private readonly List<TagOpSequence> sequences = new List<TagOpSequence>();
        private Settings settings = new Settings();
        private bool running;

        public event TagOpCompleteHandler TagOpComplete;

        public bool IsConnected { get; private set; }

        // With no network, any name stands for a reader that answers.
        public void Connect(string address)
        {
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
            running = false;
        }

        public Settings QueryDefaultSettings()
        {
            return new Settings();
        }

        public void ApplySettings(Settings settings)
        {
            this.settings = settings;
        }

        public void AddOpSequence(TagOpSequence sequence)
        {
            sequences.Add(sequence);
        }

        public void DeleteAllOpSequences()
        {
            sequences.Clear();
        }

        /// <summary>
        /// Runs the queued sequences in order on the tag, each one whose target matches, and raises
        /// TagOpComplete for it on the caller's thread; sequences stay queued until deleted.
        /// </summary>
        public void Start()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("The reader is not connected.");
            }

            running = true;
            foreach (TagOpSequence sequence in sequences.ToArray())
            {
                // A killed tag, or one that no enabled antenna reaches, answers nothing.
                if (!running || tag.IsKilled || !settings.Antennas.AnyEnabled())
                {
                    break;
                }
                if (!tag.Matches(sequence.TargetTag))
                {
                    continue;
                }

                TagOpReport report = new TagOpReport();
                foreach (TagOp op in sequence.Ops)
                {
                    report.Results.Add(tag.Run(op));
                }
                TagOpComplete?.Invoke(this, report);
            }
            running = false;
        }

        public void Stop()
        {
            running = false;
        }
    }
}
