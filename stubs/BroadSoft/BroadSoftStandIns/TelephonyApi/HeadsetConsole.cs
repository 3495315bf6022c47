// Stand-in for the user's hands on the headset and for the USB port it plugs into: reads typed
// commands and turns them into button presses and state changes of the simulated headset, and into
// the plug/unplug notices a host gets from the operating system.
using System;
using System.Collections.Generic;
using System.IO;

namespace TelephonyApi
{
    /// <summary>
    /// Commands, one a line:
    ///   offhook | onhook          hook switch (answer / hang up / dial the typed digits)
    ///   mute | redial | reject | flash | firealarm
    ///   key DIGITS                press and release keypad keys 0-9 * # (+ is the accents key)
    ///   clear                     the keypad's clear key
    ///   state lineBusy|offHook on|off
    ///   firealarmnumber NUMBER    store the number the fire-alarm button dials
    ///   unplug | plug             take the headset off or put it back on the USB port
    ///   quit                      end (end of input does the same)
    /// </summary>
    public static class HeadsetConsole
    {
        /// <summary>The USB path of the simulated headset.</summary>
        public const string DevicePath = @"\\?\hid#vid_0000&pid_0001#simulated-headset#1";

        /// <summary>Raised when the headset is put on the USB port, with its paths.</summary>
        public static event Action<List<string>> Plugged;

        /// <summary>Raised when the headset is taken off the USB port, with its paths.</summary>
        public static event Action<List<string>> Unplugged;

        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") return;
                try
                {
                    Execute(words);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[headset] " + ex.Message);
                }
            }
        }

        private static void Execute(string[] words)
        {
            switch (words[0])
            {
                case "plug":
                    Plugged?.Invoke(new List<string> { DevicePath });
                    return;
                case "unplug":
                    Unplugged?.Invoke(new List<string> { DevicePath });
                    return;
            }

            var headset = SimulatedHeadset.Current;
            if (headset == null)
            {
                Console.WriteLine("[headset] no headset is attached (type plug)");
                return;
            }
            switch (words[0])
            {
                case "offhook": headset.Press(ButtonId.hookSwitch, true); break;
                case "onhook": headset.Press(ButtonId.hookSwitch, false); break;
                case "mute": headset.Press(ButtonId.microphoneMute, true); break;
                case "redial": headset.Press(ButtonId.redial, true); break;
                case "reject": headset.Press(ButtonId.rejectCall, true); break;
                case "flash": headset.Press(ButtonId.flash, true); break;
                case "firealarm": headset.Press(ButtonId.fireAlarm, true); break;
                case "clear":
                    headset.Press(ButtonId.phoneClearDisplay, true);
                    headset.Press(ButtonId.phoneClearDisplay, false);
                    break;
                case "key":
                    foreach (var c in string.Join("", words, 1, words.Length - 1))
                    {
                        var key = Key(c);
                        headset.Press(key, true);
                        headset.Press(key, false);
                    }
                    break;
                case "state":
                    headset.ChangeState((StateId)Enum.Parse(typeof(StateId), words[1], true), words[2] == "on");
                    break;
                case "firealarmnumber":
                    headset.StorePhoneNumber(PhoneNumberId.FireAlarmNumber, words[1]);
                    break;
                default:
                    Console.WriteLine("[headset] unknown command: " + words[0]);
                    break;
            }
        }

        private static ButtonId Key(char c)
        {
            if (c >= '0' && c <= '9') return ButtonId.phoneKey0 + (c - '0');
            if (c == '*') return ButtonId.phoneKeyStar;
            if (c == '#') return ButtonId.phoneKeyOctothorpe;
            if (c == '+') return ButtonId.phoneKeyAccents;
            throw new ArgumentException("no key for " + c);
        }
    }
}
