/*
 * Drives the pad screen as a player would, pressing and releasing pad views through Host.Pointer,
 * moving the mouse through Input, and stepping time with Player.Frames, Seconds and Until. Each
 * test then checks three things: the sound engine's state and position, the pad views' colours and
 * sprites, and the audio log, which it reads with Player.Audio (a number captured by a regex) and
 * Player.Printed. The constructor resets everything and opens the pad screen. It keeps the
 * ViewController and its sound engine, so every assertion in a test reads the same engine the
 * views drive. Two tests instead build their own FMODSoundEngine or call the engine's effect
 * methods directly.
 */
using System.Collections.Generic;
using System.Linq;
using launchpadunity.Assets.Scripts.Model;
using System.Text.RegularExpressions;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.ResManager;
using launchpadunity.Assets.Scripts.SE;
using launchpadunity.Assets.Scripts.SE.FMODSoundEngine;
using launchpadunity.Assets.Scripts.View;
using launchpadunity.Assets.Scripts.View.Fx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PadTests
    {
        private readonly ViewController vc;
        private readonly SoundEngine engine;

        public PadTests()
        {
            Player.Fresh();
            Player.StartToPadScreen();
            vc = Player.Get<ViewController>("ViewController");
            engine = vc.soundEngine;
        }

        /// <summary>
        /// Passing true includes inactive children, so effect pads are found while hidden and their
        /// visibility can be asserted.
        /// </summary>
        private T[] Views<T>() => Player.Find("Canvas/Grid").GetComponentsInChildren<T>(true);

        /// <summary>
        /// Press and release happen before any frame runs, so the view sees a complete tap within
        /// one frame.
        /// </summary>
        private static void Tap(Component view)
        {
            Host.Pointer(view.gameObject, true);
            Host.Pointer(view.gameObject, false);
        }

        [Fact]
        public void LoopsWaitForTheBarStartInPhaseStopAndReplaceTheirGroup()
        {
            LoopPadView[] loops = Views<LoopPadView>();
            // With nothing else playing, the first loop is expected to be playing two frames after
            // the tap.
            Tap(loops[0]);
            Player.Frames(2);
            Assert.Equal(LoopPad.STATE_PLAYING, engine.GetState(loops[0].attachedPad));

            // A loop tapped 0.7 s later, while another plays, must wait and show the
            // "loop_waiting" sprite instead of starting at once.
            Player.Seconds(0.7f);
            Tap(loops[5]);
            Player.Frames(1);
            Assert.Equal(LoopPad.STATE_WAITING_TO_PLAY, engine.GetState(loops[5].attachedPad));
            Assert.Equal("loop_waiting", loops[5].GetComponent<Image>().sprite.name);

            // When the waiting loop starts, the first loop must be under 0.15 into its position,
            // meaning the start was held for the bar's beginning. Both positions must then be
            // equal, meaning the two loops play in phase.
            Player.Until(() => engine.GetState(loops[5].attachedPad) == LoopPad.STATE_PLAYING, 5);
            Assert.True(engine.GetPosition(loops[0].attachedPad) < 0.15f, "at " + engine.GetPosition(loops[0].attachedPad) + " time " + Time.time);
            Assert.Equal(engine.GetPosition(loops[0].attachedPad), engine.GetPosition(loops[5].attachedPad));
            Player.Frames(2);
            Assert.Equal(loops[5].activeColor, loops[5].GetComponent<Image>().color);
            Assert.Equal("loop_active", loops[5].GetComponent<Image>().sprite.name);

            // Tapping a playing loop stops it within a frame and restores its inactive colour.
            // Once loops[1] plays, loops[0] is expected to be stopped, because a loop replaces the
            // one playing in its group.
            Tap(loops[5]);
            Tap(loops[1]);
            Player.Frames(1);
            Assert.Equal(LoopPad.STATE_STOPPED, engine.GetState(loops[5].attachedPad));
            Assert.Equal(loops[5].inactiveColor, loops[5].GetComponent<Image>().color);
            Player.Until(() => engine.GetState(loops[1].attachedPad) == LoopPad.STATE_PLAYING, 5);
            Assert.Equal(LoopPad.STATE_STOPPED, engine.GetState(loops[0].attachedPad));
        }

        [Fact]
        public void OneshotPlaysFromItsStartAndIsLitWhileHeld()
        {
            OneshotPadView shot = Views<OneshotPadView>()[0];
            Host.Pointer(shot.gameObject, true);
            Player.Frames(1);

            // The number captured is the millisecond position of the shot's channel. Under 50 ms
            // means it restarted from its beginning.
            Assert.True(Player.Audio(@"channel dh_shot_1\.wav: volume 1 at (\d+) ms") < 50);
            Assert.Equal(shot.activeColor, shot.GetComponent<Image>().color);

            Host.Pointer(shot.gameObject, false);
            Player.Frames(1);
            Assert.Equal(shot.inactiveColor, shot.GetComponent<Image>().color);
        }

        [Fact]
        public void EffectPadsShowOverTheirCellsAndHoldTheirEffect()
        {
            // The FxButton shows every effect pad. The grid cell right after the first effect view
            // must then be hidden, so that the effect pad shows over the cell it replaces.
            Player.Tap("Canvas/FxButton");
            Player.Frames(1);
            FxPadView[] fx = Views<FxPadView>();
            Assert.All(fx, p => Assert.True(p.gameObject.activeSelf));
            Transform grid = Player.Find("Canvas/Grid").transform;
            Assert.False(grid.GetChild(fx[0].transform.GetSiblingIndex() + 1).gameObject.activeSelf);

            // One entry per effect view, in grid order. A null entry means no "on" line is checked
            // for that pad, and the pitch and filter pads are checked through the audio log below
            // instead.
            string[] expected =
            {
                "fmod: ECHO on (delay=250, feedback=50, wetlevel=-4.436)", "fmod: FLANGE on (mix=50, depth=1, rate=0.5)", null, null, null, "fmod: TREMOLO on (frequency=8)", "fmod: DISTORTION on (level=0.7)",
            };
            for (int i = 0; i < fx.Length; i++)
            {
                Player.ClearPrinted();
                Host.Pointer(fx[i].gameObject, true);
                Player.Frames(2);
                Assert.Equal(fx[i].activeColor, fx[i].GetComponent<Image>().color);
                if (expected[i] != null) Assert.True(Player.Printed(expected[i]), expected[i]);
                // While held, the pitch pad must set the master pitch to 1.5. The simple lowpass
                // cutoff must lie between 800 and 21000, since a sweep may still be easing.
                if (fx[i].pad is PitchPad) Assert.Equal(1.5f, Player.Audio(@"masterChannelGroup: volume [\d.]+ pitch ([\d.]+)"));
                if (fx[i].pad is FilterPad) Assert.InRange(Player.Audio(@"LOWPASS_SIMPLE \(cutoff=([\d.]+)\)"), 800, 21000);
                Host.Pointer(fx[i].gameObject, false);
                Player.Frames(2);
                // Releasing must print the same effect name followed by "off".
                if (expected[i] != null) Assert.True(Player.Printed(expected[i].Split(" on ")[0] + " off"));
            }
            // After every pad has been released, the master pitch must be back at 1.
            Assert.Equal(1f, Player.Audio(@"masterChannelGroup: volume [\d.]+ pitch ([\d.]+)"));

            Player.Tap("Canvas/FxButton");
            Player.Frames(1);
            Assert.All(Views<FxPadView>(), p => Assert.False(p.gameObject.activeSelf));
        }

        [Fact]
        public void XYPadFiltersWhileTouchedWithinTheZone()
        {
            // The touch is written as a base point plus an offset. The expected cutoff, resonance,
            // dot position and effect colour are the values the zone gives at that point.
            Input.mousePosition = new Vector3(900 + 150, 100 + 75, 0);
            Input.Touching = true;
            Player.Frames(2);

            Assert.True(Player.Printed("fmod: LOWPASS on (cutoff=5507.5, resonance=1.75)"));
            Assert.True(Player.Find("Canvas/XYZone/Dot").activeSelf);
            Assert.Equal(new Vector3(1050, 175, 0), Player.Find("Canvas/XYZone/Dot").transform.position);
            // The colour is rebuilt with the same HSVToRGB and ToString as the stub, so the check
            // compares text, not floats.
            Assert.Contains("Color_27DFB592=" + Color.HSVToRGB((3 * 0.5f + 0.25f) * 0.25f, (0.5f + 2 * 0.25f) * 0.25f, 1f), Player.Get<XYTouchZone>("Canvas/XYZone").matVFX.ToString());

            // Moving to (1400, 50) while still touching must open the lowpass fully (cutoff 22000,
            // resonance 1) and hide the dot. The effect only ends when the touch ends.
            Input.mousePosition = new Vector3(1400, 50, 0);
            Player.Frames(1);
            Assert.Equal(22000f, Player.Audio(@"LOWPASS \(cutoff=([\d.]+), resonance=1\)"));
            Assert.False(Player.Find("Canvas/XYZone/Dot").activeSelf);

            Input.Touching = false;
            Player.Frames(1);
            Assert.True(Player.Printed("fmod: LOWPASS off"));
        }

        [Fact]
        public void MixerSetsVolumesEasesFiltersAndMetersFollowTheLevel()
        {
            Player.Get<Slider>("Canvas/MasterVolume").value = 0.5f;
            // The test expects the slider tagged #2 to drive channelGroup1 and the filter slider
            // tagged #1 to fill channelFilterValuesOld[0].
            Player.Get<Slider>("Canvas/MixerVolumes/ChannelVolume(Clone)#2").value = 0.25f;
            Player.Get<Slider>("Canvas/MixerFilters/ChannelFilter(Clone)#1").value = -0.5f;
            Player.Frames(1);

            Assert.Equal(0.5f, Player.Audio(@"masterChannelGroup: volume ([\d.]+)"), 3);
            Assert.Equal(0.25f, Player.Audio(@"channelGroup1: volume ([\d.]+)"), 3);
            // One frame after the filter slider moves to -0.5, the stored value has only reached
            // -0.05, a tenth of the way. After 1.5 s it must sit within 0.01 of the target.
            Assert.Equal(-0.05f, vc.channelFilterValuesOld[0], 3);
            Player.Seconds(1.5f);
            Assert.InRange(vc.channelFilterValuesOld[0], -0.5f, -0.49f);

            // vc.sliders follow channel levels. While the first loop plays, slider 0 rises above
            // 0.05 and slider 1 stays near zero. After the loop stops, slider 0 must fall below
            // 0.001 within 1.5 s.
            Tap(Views<LoopPadView>()[0]);
            Player.Seconds(0.3f);
            Assert.True(vc.sliders[0].value > 0.05f);
            Assert.True(vc.sliders[1].value < 0.001f);
            Tap(Views<LoopPadView>()[0]);
            Player.Seconds(1.5f);
            Assert.True(vc.sliders[0].value < 0.001f);
        }

        [Fact]
        public void BeatLightFollowsTheBar()
        {
            Image light = Player.Get<Image>("Canvas/BeatLight");
            Tap(Views<LoopPadView>()[0]);
            // seen starts with the colour from before any frame and gains an entry only when the
            // colour changes. Only the first five entries are compared, so the pattern must begin
            // red, green, yellow, green and return to red within 130 frames.
            var seen = new System.Collections.Generic.List<Color> { light.color };
            for (int i = 0; i < 4 * 30 + 10; i++)
            {
                Player.Frames(1);
                if (light.color != seen[^1]) seen.Add(light.color);
            }

            Assert.Equal(new[] { Color.red, Color.green, Color.yellow, Color.green, Color.red }, seen.Take(5));
        }

        [Fact]
        public void LoopGroupsFromOneKeepTheBarAndStartWaitingLoops()
        {
            Preset preset = ResourceManager.LoadDefaultPresets().First(p => p.Id == 11);
            // Raising every LoopGroupId by one numbers the groups one above the stored default
            // preset. The test checks that beats and waiting loops still work with that numbering.
            foreach (LoopPad loop in preset.Pads.OfType<LoopPad>()) loop.LoopGroupId++;
            // This engine is separate from the view controller, so the test must call Tick itself
            // each frame and Release it at the end.
            var shifted = new FMODSoundEngine();
            var beats = new List<int>();
            shifted.OnBpmBeatListener = beats.Add;
            shifted.LoadPreset(preset);
            LoopPad first = preset.Pads.OfType<LoopPad>().First();
            LoopPad second = preset.Pads.OfType<LoopPad>().Last();

            // The first loop starts and one tick runs before the second is queued. After 150
            // ticked frames, the second must be playing, and the beat listener must have received
            // 0, 1, 2, 3 in order.
            shifted.PlayLoop(first);
            shifted.Tick();
            shifted.PlayLoop(second);
            for (int i = 0; i < 150; i++)
            {
                Player.Frames(1);
                shifted.Tick();
            }

            Assert.Equal(LoopPad.STATE_PLAYING, shifted.GetState(second));
            Assert.Equal(new[] { 0, 1, 2, 3 }, beats.Take(4));
            shifted.Release();
        }

        [Fact]
        public void EffectStopWithAStaleIdDoesNothing()
        {
            int first = engine.StartDelay(250, 0.5f, 0.5f);
            Player.Frames(1);
            int second = engine.StartDelay(250, 0.5f, 0.5f);
            Player.ClearPrinted();

            // Starting a second delay makes the first id stale. Stopping with the stale id must
            // leave the echo running, and only the latest id may turn it off.
            engine.StopDelay(first);
            Assert.False(Player.Printed("fmod: ECHO off"));
            engine.StopDelay(second);
            Assert.True(Player.Printed("fmod: ECHO off"));
        }

        [Fact]
        public void SweepEasesTowardItsGoalAndBack()
        {
            int id = engine.StartFilter(800, true);
            Player.Frames(1);
            // One frame after a sweeping filter starts, the cutoff is still high, between 20000
            // and 21999. It eases to within 10 of the 800 goal over 3 s.
            float first = Player.Audio(@"LOWPASS_SIMPLE \(cutoff=([\d.]+)\)");
            Assert.InRange(first, 20000, 21999);
            Player.Seconds(3);
            Assert.InRange(Player.Audio(@"LOWPASS_SIMPLE \(cutoff=([\d.]+)\)"), 800, 810);

            engine.StopFilter(id);
            Player.Frames(1);
            // After the stop, the cutoff must climb back: it reads 1000 to 2500 one frame later
            // and 21900 to 22000 after 3 s.
            Assert.InRange(Player.Audio(@"LOWPASS_SIMPLE \(cutoff=([\d.]+)\)"), 1000, 2500);
            Player.Seconds(3);
            Assert.InRange(Player.Audio(@"LOWPASS_SIMPLE \(cutoff=([\d.]+)\)"), 21900, 22000);
        }

        [Fact]
        public void StutterLoopsASliceAndItsStopRestoresTheLoop()
        {
            Tap(Views<LoopPadView>()[0]);
            Player.Seconds(0.3f);

            int id = engine.StartStutter(125);
            Player.Frames(1);
            // The regex accepts an end of 124 or 125 ms, allowing for rounding of the 125 ms
            // slice. The test expects eight channels to be looping it.
            Assert.Equal(8, Regex.Matches(FMOD.Mixer.Describe(), "looping 0-12[45] ms").Count);
            Player.Seconds(0.5f);
            // After half a second the loop's position must still lie within the first 125 ms, so
            // playback keeps repeating the slice.
            Assert.InRange(Player.Audio(@"dh_loop_a1\.wav: volume 1 at (\d+) ms"), 0, 125);

            engine.StopStutter(id);
            Player.Frames(1);
            // Stopping the stutter must remove every slice loop from the mixer's description.
            Assert.DoesNotContain("looping", FMOD.Mixer.Describe());
        }
    }
}
