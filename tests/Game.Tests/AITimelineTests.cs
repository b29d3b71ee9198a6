/*
 * Checks an AI_State built from timed AIDataEvent entries as a timeline. On its first step it must
 * call its observers for entering, then for each event once as the time reaches it, then for
 * leaving once the last event's span has passed. A looping state instead wraps back to its first
 * event and stays active. Observers are plain objects whose method names match the calls.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    // Level play: enemy AI states step a timeline of named events and call their observers.
    public class AITimelineTests
    {
        /// <summary>
        /// Logs each call by name, so the test can compare the exact order and count of observer
        /// calls.
        /// </summary>
        public class Recorder
        {
            public readonly List<string> Calls = new List<string>();
            public void StateIn() { Calls.Add("StateIn"); }
            public void Stun() { Calls.Add("Stun"); }
            public void Roar() { Calls.Add("Roar"); }
            public void StateOut() { Calls.Add("StateOut"); }
        }

        [Fact]
        public void TimelineCallsEachEventOnceInOrderAndLeavesAtTheEnd()
        {
            // The numbers are spans laid end to end, as the assertions need. Starting at 10, Stun
            // covers 10 to 11 and Roar covers 11 to 13, so 10.9 is in Stun, 12 is in Roar, and
            // 13.5 is past the end.
            var state = new AI_State(new[] { new AIDataEvent(1f, "Stun"), new AIDataEvent(2f, "Roar") });
            var recorder = new Recorder();
            state.Observers += recorder;

            state.StartTime = 10f;
            state.Execute(10.5f);
            state.Execute(10.9f);
            Assert.Equal("Stun", state.CurrentEventName);
            state.Execute(12f);
            Assert.Equal("Roar", state.CurrentEventName);
            state.Execute(13.5f);

            Assert.Equal(new[] { "StateIn", "Stun", "Roar", "StateOut" }, recorder.Calls);
            Assert.False(state.Activated);
        }

        [Fact]
        public void LoopingTimelineWrapsToTheFirstEvent()
        {
            // With two one-second spans starting at 5, 6.5 falls in Roar (6 to 7). At 7.25 the
            // loop wraps to Stun (7 to 8), and the state stays active.
            var state = new AI_State(new[] { new AIDataEvent(1f, "Stun"), new AIDataEvent(1f, "Roar") }, true);
            state.StartTime = 5f;
            state.Execute(6.5f);
            Assert.Equal("Roar", state.CurrentEventName);
            state.Execute(7.25f);
            Assert.Equal("Stun", state.CurrentEventName);
            Assert.True(state.Activated);
        }
    }
}
