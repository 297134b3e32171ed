/*
 * Runs a typewriter component over a TextMeshPro label holding "Hi yo" and compares snapshots of
 * what a reader sees. Build points the component at a fresh label, sets 0.1 s per character and a
 * given fade, and hooks every start, character and finish event of the three directions into a
 * shared log. Each character event records Shown() at that moment, and RunToEnd steps frames until
 * a finish arrives. The log and the label field are shared state, so every test calls Build before
 * anything else.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.UIModule.TextTyperSystem;
using TMPro;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P057_TextTyperTests : EngineTest
    {
        /// <summary>
        /// Filled by the event listeners; "end" marks a finish in any direction and is what
        /// RunToEnd waits for.
        /// </summary>
        readonly List<string> log = new List<string>();
        TextMeshProUGUI text;

        /// <summary>What a reader sees: each character, '_' when hidden (past maxVisibleCharacters or alpha 0), '~' mid-fade.</summary>
        string Shown()
        {
            var info = text.textInfo;
            return new string(Enumerable.Range(0, info.characterCount).Select(i =>
            {
                char c = info.characterInfo[i].character;
                // Alpha is read from vertex i * 4, the first of the four vertices per character
                // quad; whitespace is passed through whatever its state.
                byte a = info.meshInfo[0].colors32[i * 4].a;
                return char.IsWhiteSpace(c) ? c : i >= text.maxVisibleCharacters || a == 0 ? '_' : a == 255 ? c : '~';
            }).ToArray());
        }

        Mn_TextTyperComponent Build(float fade, bool playOnStart = false)
        {
            text = Host.Add<TextMeshProUGUI>();
            text.gameObject.SetActive(true);
            var typer = Host.Add<Mn_TextTyperComponent>();
            // The fields are assigned by name before activation, so the component starts with
            // them.
            typer.Set("targetTextMesh", text).Set("message", "Hi yo").Set("playOnStart", playOnStart)
                 .Set("writingSettings", new S_WritingSettings { timePerCharacter = 0.1f, fadeDuration = fade });
            foreach (var e in new[] { typer.onStartWriting, typer.onStartReverseWriting, typer.onStartReverseFromStartWriting })
                e.AddListener(() => log.Add("start " + Shown()));
            foreach (var e in new[] { typer.onCharacterTyped, typer.onCharacterReverseTyped, typer.onCharacterReverseFromStartTyped })
                e.AddListener(() => log.Add(Shown()));
            foreach (var e in new[] { typer.onFinishWriting, typer.onFinishReverseWriting, typer.onFinishReverseFromStartWriting })
                e.AddListener(() => log.Add("end"));
            // Activated last, so every listener is in place before a play-on-start run can fire
            // its first event.
            typer.gameObject.SetActive(true);
            return typer;
        }

        /// <summary>
        /// Fails if no finish event arrives within 300 frames.
        /// </summary>
        void RunToEnd() => Assert.True(EngineLoop.RunUntil(() => log.Contains("end"), 300));

        [Theory, InlineData(0f), InlineData(0.05f)]
        public void TypeForward_RevealsOneCharacterPerStep_HiddenTextStaysHidden(float fade)
        {
            var typer = Build(fade, playOnStart: true);
            EngineLoop.Step();
            // One frame after starting, every letter is hidden and the space keeps its place.
            Assert.Equal("__ __", Shown());
            RunToEnd();
            // One entry per letter, none for the space, and no '~' with either fade, so each
            // snapshot sees every revealed letter fully shown.
            Assert.Equal(new[] { "start __ __", "H_ __", "Hi __", "Hi y_", "Hi yo", "end" }, log);
            Assert.Equal(Mn_TextTyperComponent.E_TypingState.Idle, typer.GetTypingState());
        }

        [Theory, InlineData(0f), InlineData(0.05f)]
        public void EraseFromEnd_HidesTheLastCharacterFirst(float fade)
        {
            var typer = Build(fade);
            typer.StartReverseWrite();
            RunToEnd();
            // Erasing from the end starts fully shown and hides o, y, i, then H.
            Assert.Equal(new[] { "start Hi yo", "Hi y_", "Hi __", "H_ __", "__ __", "end" }, log);

            // Finished instantly midway, a second run still reports each of its 4 characters once.
            log.Clear();
            typer.StartReverseWrite();
            EngineLoop.Run(8);
            typer.SetInstantTypingOn();
            // Entries other than the start and end lines are the character events.
            Assert.Equal((4, "end"), (log.Count(l => !l.StartsWith("start") && l != "end"), log.Last()));
        }

        [Theory, InlineData(0f), InlineData(0.05f)]
        public void EraseFromStart_HidesTheFirstCharacterFirst(float fade)
        {
            var typer = Build(fade);
            typer.StartReverseWriteFromStart();
            RunToEnd();
            // From the start the order is H, i, y, o; the front letters can only read '_' through
            // alpha 0, since the visible count cuts from the end.
            Assert.Equal(new[] { "start Hi yo", "_i yo", "__ yo", "__ _o", "__ __", "end" }, log);

            // Finished instantly midway, a second run still reports each of its 4 characters once.
            log.Clear();
            typer.StartReverseWriteFromStart();
            EngineLoop.Run(8);
            typer.SetInstantTypingOn();
            Assert.Equal((4, "end"), (log.Count(l => !l.StartsWith("start") && l != "end"), log.Last()));
        }

        [Fact]
        public void Stop_Reset_InstantTypingAndNewMessage()
        {
            var typer = Build(0f);
            typer.StartWrite();
            EngineLoop.Run(8);
            // Stopping after 8 frames freezes the text: 60 more frames change nothing and IsTyping
            // reports false.
            typer.StopTyping();
            string stopped = Shown();
            EngineLoop.Run(60);
            Assert.Equal((stopped, false), (Shown(), typer.IsTyping()));
            Assert.Equal("Hi __", stopped);

            // Resetting hides all four letters at once.
            typer.ResetVisibleCharactersToZero();
            Assert.Equal("__ __", Shown());

            // Finished instantly midway, the run still reports each of its 4 characters once.
            log.Clear();
            typer.StartWrite();
            EngineLoop.Run(8);
            typer.SetInstantTypingOn();
            Assert.Equal(("Hi yo", 4, "end"), (Shown(), log.Count(l => !l.StartsWith("start") && l != "end"), log.Last()));
            // Instant typing is switched back off, at 0.1 s per character, before the next run.
            typer.SetInstantTypingOff(0.1f);

            typer.StartWrite();
            EngineLoop.Run(8);
            // Swapping the message mid-run and then finishing instantly shows the whole new text
            // and still fires the finish event.
            typer.SetMessage("Ok");
            typer.SetInstantTypingOn();
            Assert.Equal(("Ok", "end"), (Shown(), log.Last()));
        }
    }
}
