using System;
using System.Collections.Generic;
using System.Threading;
using TelephonyApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BroadSoftIntegrationPart.Tests
{
    /// <summary>
    /// One test per job of the part, loaded as the host loads it, against the softphone and
    /// headset stand-ins.
    /// </summary>
    public class PartJobsTests
    {
        /// <summary>
        /// Each key gets a full press and release before the next key, so a list such as 5, 5, 0, 9
        /// reaches the headset as four separate presses in that order, and a repeated key is
        /// pressed twice.
        /// </summary>
        private static void PressKeys(SimulatedHeadset headset, params ButtonId[] keys)
        {
            foreach (var key in keys)
            {
                headset.Press(key, true);
                headset.Press(key, false);
            }
        }

        [Fact]
        public void Connects_and_reports_connected()
        {
            using (var rig = new Rig())
            {
                Assert.True(rig.IsConnected);
                Assert.Equal(1, rig.Softphone.ConnectedAddins);
            }
        }

        [Fact]
        public void Softphone_going_away_shows_not_connected_and_coming_back_reconnects()
        {
            using (var rig = new Rig())
            {
                rig.Softphone.Stop();
                Rig.Assert(() => !rig.IsConnected, "not connected");
                Assert.False(rig.Part.CurrentIntegrationState.Connected);
                Assert.StartsWith("Make sure BroadSoft UC One is running", rig.Part.CurrentIntegrationState.Message);
                // The part retries a failed connect after 10 s (see Rig), so waiting 11 s lets at
                // least one retry fail before the softphone comes back; the reconnect below then
                // shows the part keeps retrying after a failed attempt.
                Thread.Sleep(11000); // one retry finds no softphone
                rig.Softphone.Start();
                // WaitConnected needs one more SubscribeEvents command than the count saved at the
                // first connection, so the old subscription cannot pass for the reconnect; 15 s
                // covers one more 10 s retry.
                rig.WaitConnected(15000);
            }
        }

        [Fact]
        public void Headset_detached_and_attached_again_takes_over_the_ringing_call()
        {
            using (var rig = new Rig())
            {
                rig.Ring("sip:+4533333333@example.net");
                var first = rig.Headset;
                var paths = new List<string> { HeadsetConsole.DevicePath };
                rig.Part.DeviceRemoved(paths);
                Assert.True(first.IsDisposed);
                rig.Part.DeviceAdded(paths);
                // Re-adding the device makes a new SimulatedHeadset, and the Rig helpers read
                // rig.Headset, so it is replaced before any further check.
                rig.Headset = SimulatedHeadset.Current;
                Assert.NotSame(first, rig.Headset);
                Assert.True(rig.Headset.IsRinging && rig.Headset.IsLocked);
                Assert.Equal("+4533333333", rig.Headset.CallerId);
                // Polled rather than read once, which gives the part up to 5 s to attach its
                // button handlers to the new headset.
                Rig.Assert(() => rig.Headset.HasButtonListeners, "handlers on the new headset");
            }
        }

        [Fact]
        public void Incoming_call_rings_the_headset_with_the_caller_id()
        {
            using (var rig = new Rig())
            {
                rig.Ring("sip:+4512345678@example.net");
                Assert.True(rig.Headset.IsLocked);
                // The caller id is the number from the SIP address, without the sip: prefix and
                // the domain.
                Assert.Equal("+4512345678", rig.Headset.CallerId);
            }
        }

        [Fact]
        public void Answering_one_of_two_ringing_calls_shows_the_other_callers_id()
        {
            using (var rig = new Rig())
            {
                rig.Ring("sip:+4511111111@example.net");
                rig.Softphone.IncomingCall("sip:+4522222222@example.net");
                // Ring waited only for the first call, so this pause lets the second incoming call
                // reach the part before the headset answers.
                Thread.Sleep(500);
                rig.Headset.Press(ButtonId.hookSwitch, true);
                // Going off hook answers one call, and the headset must still ring for the other
                // one and show that caller's number.
                Rig.Assert(() => rig.Headset.IsOffHook && rig.Headset.IsRinging && rig.Headset.CallerId == "+4522222222", "second call rings with its caller id");
            }
        }

        [Fact]
        public void Stop_releases_the_headset_and_Start_again_takes_calls()
        {
            using (var rig = new Rig())
            {
                var first = rig.Headset;
                rig.Part.Stop();
                // Stop must dispose the headset and take the part's button listeners off it, so
                // presses no longer reach the stopped part.
                Assert.True(first.IsDisposed && !first.HasButtonListeners);
                // The restart repeats the host's steps (focus, Start, then the headset's device
                // path), and the new SimulatedHeadset is picked up as after a re-attach.
                rig.Part.SoftphoneInFocus = rig.Part.Id;
                rig.Part.Start();
                rig.Part.DeviceAdded(new List<string> { HeadsetConsole.DevicePath });
                rig.Headset = SimulatedHeadset.Current;
                rig.WaitConnected(15000);
                rig.Ring("sip:+4512345678@example.net");
            }
        }

        [Fact]
        public void Answer_from_the_headset()
        {
            using (var rig = new Rig())
            {
                rig.InCall("sip:alice@example.net");
                // Rig.InCall has already pressed hook off and waited for the open call, and the
                // softphone must have been sent CallAnswer for it.
                Assert.Contains("CallAnswer", rig.Softphone.Commands);
            }
        }

        [Fact]
        public void Reject_from_the_headset()
        {
            using (var rig = new Rig())
            {
                rig.Ring("sip:alice@example.net");
                // Only a press is sent, with no release, and the part must end the ringing call
                // with CallHangup.
                rig.Headset.Press(ButtonId.rejectCall, true);
                rig.AssertIdle();
                Assert.Contains("CallHangup", rig.Softphone.Commands);
            }
        }

        [Fact]
        public void Hang_up_from_the_headset()
        {
            using (var rig = new Rig())
            {
                rig.InCall("sip:alice@example.net");
                rig.Headset.Press(ButtonId.hookSwitch, false);
                rig.AssertIdle();
                Assert.Contains("CallHangup", rig.Softphone.Commands);
            }
        }

        [Fact]
        public void Far_end_hangs_up()
        {
            using (var rig = new Rig())
            {
                rig.InCall("sip:alice@example.net");
                // The call ends on the softphone side only, and the part must bring the headset
                // back to idle from that event.
                rig.Softphone.FarEndHangsUp();
                rig.AssertIdle();
            }
        }

        [Fact]
        public void Mute_from_the_headset()
        {
            using (var rig = new Rig())
            {
                rig.InCall("sip:alice@example.net");
                rig.Headset.Press(ButtonId.microphoneMute, true);
                Rig.Assert(() => rig.Headset.IsMicrophoneMuted, "muted");
                Assert.Contains("CallMute&mute=1", rig.Softphone.Commands);
            }
        }

        [Fact]
        public void Mute_from_the_softphone()
        {
            using (var rig = new Rig())
            {
                rig.InCall("sip:alice@example.net");
                rig.Softphone.Mute(true);
                Rig.Assert(() => rig.Headset.IsMicrophoneMuted, "muted");
                rig.Softphone.Mute(false);
                Rig.Assert(() => !rig.Headset.IsMicrophoneMuted, "unmuted");
            }
        }

        [Fact]
        public void Flash_holds_and_resumes_the_call()
        {
            using (var rig = new Rig())
            {
                var call = rig.InCall("sip:alice@example.net");
                rig.Headset.Press(ButtonId.flash, true);
                Rig.Assert(() => call.State == "onhold" && rig.Headset.IsOnHold && !rig.Headset.IsOffHook, "held");
                rig.Headset.Press(ButtonId.flash, true);
                Rig.Assert(() => call.State == "open" && !rig.Headset.IsOnHold && rig.Headset.IsOffHook, "resumed");
                // FindAll keeps the logged order, so this also requires exactly two hold commands,
                // with hold before resume.
                Assert.Equal(new[] { "CallHold&hold=1", "CallHold&hold=0" }, rig.Softphone.Commands.FindAll(c => c.StartsWith("CallHold")));
            }
        }

        [Fact]
        public void Dial_from_the_keypad()
        {
            using (var rig = new Rig())
            {
                // Trace: 5, 5, 0, 9 collects 5509; the clear key drops only the last digit,
                // leaving 550; then 1 makes 5501, the address expected below.
                PressKeys(rig.Headset, ButtonId.phoneKey5, ButtonId.phoneKey5, ButtonId.phoneKey0, ButtonId.phoneKey9, ButtonId.phoneClearDisplay, ButtonId.phoneKey1);
                rig.Headset.Press(ButtonId.hookSwitch, true);
                Rig.Assert(() => rig.Headset.IsOffHook && rig.Headset.IsLocked, "off hook in the call");
                Rig.Assert(() => rig.Softphone.Commands.Contains("ShowClientWindow"), "window to the front");
                Assert.Contains("StartCommunication&addr=5501&type=VoIPCall", rig.Softphone.Commands);
            }
        }

        [Fact]
        public void Redial_dials_the_last_outgoing_call_again()
        {
            using (var rig = new Rig())
            {
                rig.Softphone.OutgoingCall("sip:bob@example.net");
                Rig.Assert(() => rig.Headset.IsOffHook, "off hook");
                rig.Headset.Press(ButtonId.hookSwitch, false);
                rig.AssertIdle();
                // The last outgoing call was bob's, so after it has ended redial must send his
                // full SIP address as the dial address.
                rig.Headset.Press(ButtonId.redial, true);
                Rig.Assert(() => rig.Softphone.Commands.Contains("StartCommunication&addr=sip:bob@example.net&type=VoIPCall"), "redial");
                Rig.Assert(() => rig.Headset.IsOffHook, "off hook again");
            }
        }

        [Fact]
        public void Fire_alarm_dials_the_number_stored_in_the_headset()
        {
            using (var rig = new Rig())
            {
                // The number lives only in the headset under FireAlarmNumber, and the button press
                // must dial exactly it.
                rig.Headset.StorePhoneNumber(PhoneNumberId.FireAlarmNumber, "5550911");
                rig.Headset.Press(ButtonId.fireAlarm, true);
                Rig.Assert(() => rig.Softphone.Commands.Contains("StartCommunication&addr=5550911&type=VoIPCall"), "fire alarm call");
                Rig.Assert(() => rig.Softphone.Commands.Contains("ShowClientWindow"), "window to the front");
                Rig.Assert(() => rig.Headset.IsOffHook, "off hook");
            }
        }

        [Fact]
        public void Outgoing_call_started_in_the_softphone_takes_the_headset_off_hook()
        {
            using (var rig = new Rig())
            {
                rig.Softphone.OutgoingCall("sip:bob@example.net");
                Rig.Assert(() => rig.Headset.IsOffHook && rig.Headset.IsLocked, "off hook");
            }
        }

        [Fact]
        public void Sign_out_ends_every_call()
        {
            using (var rig = new Rig())
            {
                var held = rig.InCall("sip:+4511111111@example.net");
                rig.Headset.Press(ButtonId.flash, true);
                // The first call is put on hold before the second one rings, so sign-out has to
                // end a held call and a ringing one together.
                Rig.Assert(() => held.State == "onhold" && rig.Headset.IsOnHold, "held");
                rig.Ring("sip:+4522222222@example.net");
                rig.Softphone.SignOut();
                rig.AssertIdle();
            }
        }

        [Fact]
        public void On_hook_while_a_call_rings_leaves_it_ringing()
        {
            using (var rig = new Rig())
            {
                rig.Ring("sip:alice@example.net");
                rig.Headset.Press(ButtonId.hookSwitch, false);
                // The pause gives a wrong hang-up time to show, and the checks below read once
                // rather than poll, since they assert that something did not happen.
                Thread.Sleep(500);
                Assert.True(rig.Headset.IsRinging);
                Assert.DoesNotContain("CallHangup", rig.Softphone.Commands);
            }
        }

        [Fact]
        public void Buttons_are_ignored_while_another_softphone_has_focus_and_no_call_holds_the_headset()
        {
            using (var rig = new Rig())
            {
                // A random id takes focus away from this part while no call is active.
                rig.Part.SoftphoneInFocus = Guid.NewGuid();
                PressKeys(rig.Headset, ButtonId.phoneKey1);
                rig.Headset.Press(ButtonId.hookSwitch, true);
                Thread.Sleep(500);
                Assert.DoesNotContain("ShowClientWindow", rig.Softphone.Commands);
            }
        }
    }
}
