/*
 * Drives the app from standard input. A background thread feeds each typed line into a blocking
 * queue. The main loop then alternates between running one queued command and advancing the host
 * by a frame, paced to about 60 frames a second. Run handles quit, show, wait, raw touch and key
 * input, and adding a script by type name; any other verb goes to OnObject, which finds an active
 * object by path and presses, clicks or sets it. A pending wait holds back both later commands and
 * the end-of-input exit while frames keep running.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Plays Unity's part: builds the scenes, runs the frames in real time and hands typed commands to the
    /// scripts as touches, clicks and keys. End of input quits.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Target frame length in seconds, about 16.7 ms; the pacing at the bottom of the loop
        /// sleeps toward the next multiple of it.
        /// </summary>
        private const float FRAME = 1f / 60f;

        public static void Main(string[] args)
        {
            Scenes.Register();
            // Reading happens on its own thread so the frame loop never blocks on the console;
            // IsBackground keeps a blocked ReadLine from holding the process open after Main
            // returns.
            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                // Marks the end of input, so IsCompleted turns true once the queue is also empty.
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            Console.WriteLine("data folder: " + Application.persistentDataPath);
            Host.Start(0);
            Host.Frame(FRAME);
            Host.Focus(true);
            var clock = Stopwatch.StartNew();
            // In seconds since the stopwatch started: next is when the next frame is due,
            // waitUntil ends any pending wait, last is when the previous frame ran.
            double next = 0, waitUntil = 0, last = 0;
            while (true)
            {
                // TryTake does not block, and commands come before frames: a burst of queued lines
                // runs back to back with no frame between them, unless a wait intervenes.
                if (clock.Elapsed.TotalSeconds >= waitUntil && commands.TryTake(out string command))
                {
                    try
                    {
                        // Run returns false only for quit, which leaves the loop and quits the
                        // host.
                        if (!Run(command.Trim(), clock.Elapsed.TotalSeconds, ref waitUntil)) break;
                    }
                    catch (Exception e)
                    {
                        // Logs the inner exception when there is one, so a wrapped failure shows
                        // its cause; the loop then carries on.
                        UnityEngine.Debug.LogException(e.InnerException ?? e);
                    }
                    continue;
                }
                // Stops only when input is closed, every command has been taken and any wait has
                // passed, so a trailing wait still lets frames run to its end.
                if (commands.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil) break;
                double now = clock.Elapsed.TotalSeconds;
                // Each frame receives the real time since the previous one rather than FRAME, so a
                // slow frame or command shows up as a longer delta.
                Host.Frame((float)(now - last));
                last = now;
                // The Max keeps the schedule from piling up. With next at 1.000 and now at 1.100
                // after a stall, next becomes 1.100 instead of queuing six catch-up frames.
                next = Math.Max(next + FRAME, now);
                // Whole milliseconds until the next frame; truncation or lateness gives 0 or less,
                // and then the loop does not sleep.
                int sleep = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
                if (sleep > 0) Thread.Sleep(sleep);
            }
            Host.Quit();
        }

        /// <summary>
        /// Splits into at most two parts, so the argument keeps its inner spaces; returns whether
        /// the main loop should go on.
        /// </summary>
        private static bool Run(string command, double now, ref double waitUntil)
        {
            string[] words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing.
            if (words.Length == 0) return true;
            string arg = words.Length > 1 ? words[1].Trim() : null;
            switch (words[0])
            {
                case "quit":
                    return false;
                case "show":
                    Console.Write(Host.Describe(arg));
                    break;
                case "wait":
                    // Seconds in invariant culture: "wait 0.5" at now = 3 sets waitUntil to 3.5. A
                    // missing or malformed number throws, and Main logs it.
                    waitUntil = now + double.Parse(arg, CultureInfo.InvariantCulture);
                    break;
                case "touch":
                    // Expects "x y" separated by single spaces; only the first two numbers are
                    // used, and fewer than two throws.
                    float[] xy = arg.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                    // The touch stays down across frames until "lift".
                    Input.Touching = true;
                    break;
                case "lift":
                    Input.Touching = false;
                    break;
                case "back":
                    // Escape is the key BackButtonCatcherScript treats as the device back key.
                    Input.PressKey(KeyCode.Escape);
                    break;
                case "add":
                    // Matches by simple name within ViewController's assembly; when names repeat
                    // across namespaces, the first type found wins.
                    Type type = typeof(launchpadunity.Assets.Scripts.View.ViewController).Assembly.GetTypes().FirstOrDefault(t => t.Name == arg);
                    if (type == null) Console.WriteLine("no such script: " + arg);
                    else new GameObject(arg).AddComponent(type);
                    break;
                default:
                    OnObject(words[0], arg);
                    break;
            }
            return true;
        }

        /// <summary>
        /// For "set", the argument splits at its first space into path and value: "set
        /// Canvas/MasterVolume 0.5" gives path Canvas/MasterVolume and value 0.5. Every other verb
        /// uses the whole argument as the path.
        /// </summary>
        private static void OnObject(string verb, string arg)
        {
            string path = arg ?? string.Empty;
            string value = null;
            if (verb == "set")
            {
                int space = path.IndexOf(' ');
                // Run already trimmed the argument, so a space is never at index 0; with no space
                // at all, value stays null.
                value = space > 0 ? path.Substring(space + 1) : null;
                path = space > 0 ? path.Substring(0, space) : path;
            }
            GameObject target = Host.Find(path);
            // Inactive objects count as missing, so hidden dialogs and panels cannot be driven
            // until something shows them.
            if (target == null || !target.activeInHierarchy)
            {
                Console.WriteLine("no active object at " + path);
                return;
            }
            switch (verb)
            {
                case "down":
                    Host.Pointer(target, true);
                    break;
                case "up":
                    Host.Pointer(target, false);
                    break;
                case "tap":
                    Host.Pointer(target, true);
                    Host.Pointer(target, false);
                    // Tap sends press and release within one command, so no frame runs between
                    // them; down and up let frames pass in between.
                    break;
                case "click":
                    var button = target.GetComponent<UnityEngine.UI.Button>();
                    // Only an interactable button is clicked, as a disabled button would ignore a
                    // real click.
                    if (button != null && button.interactable) button.onClick.Invoke();
                    else Console.WriteLine("no interactable button at " + path);
                    break;
                case "set":
                    var slider = target.GetComponent<UnityEngine.UI.Slider>();
                    // A slider wins over an input field; a null value on a slider throws, and an
                    // object with neither component is left unchanged without a message.
                    if (slider != null) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                    else if (target.GetComponent<UnityEngine.UI.InputField>() is UnityEngine.UI.InputField field) field.text = value ?? string.Empty;
                    break;
                default:
                    Console.WriteLine("unknown command: " + verb);
                    break;
            }
        }
    }
}
