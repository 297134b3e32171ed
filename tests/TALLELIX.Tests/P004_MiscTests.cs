/*
 * Drives several gameplay and UI components frame by frame. Each test builds its component
 * inactive through Host, sets Inspector fields, activates it, then feeds input, colliders, save
 * data or audio and steps EngineLoop. Results are checked through public state, events and sibling
 * components. Levels builds a level scene and can be called twice on one save asset, which shows
 * how a fresh scene reads saved progress.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.GameplaySystem.AudioSystem;
using TALLELIX.UIModule.Utility;
using TALLELIX.UtilitySystem.CollisionSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P004_MiscTests : EngineTest
    {
        [Fact]
        public void Counter_RaisesOnlyWhenItReachesTheFinalCount()
        {
            // Counting from 1 toward a final count of 3, the first increase must raise nothing;
            // over the next two increases, which reach and then pass 3, exactly one raise is
            // expected.
            var counter = Host.Add<Mn_Counter>().Set("startingCounter", 1).Set("finalCounter", 3);
            int reached = 0;
            counter.onCounterReached.AddListener(() => reached++);
            counter.gameObject.SetActive(true);
            counter.IncreaseCounter();
            Assert.Equal(0, reached);
            counter.IncreaseCounter();
            counter.IncreaseCounter();
            Assert.Equal(1, reached);
        }

        /// <summary>
        /// Builds an Animator with or without a runtime controller; the bridge test uses one of
        /// each to show that move parameters are set only where a controller exists.
        /// </summary>
        static Animator Animated(bool withController)
        {
            var a = new GameObject("anim").AddComponent<Animator>();
            if (withController) a.runtimeAnimatorController = new RuntimeAnimatorController();
            return a;
        }

        [Fact]
        public void AnimatorsBridge_KeysAndStickToggleMoveTriggers_WithHysteresis()
        {
            var animated = Animated(true);
            var bare = Animated(false);
            var bridge = Host.Add<Mn_MoveAnimatorsInputBridge>().Set("animators", new List<Animator> { animated, bare }).Set("logWarnings", false);
            bridge.gameObject.SetActive(true);

            // Holding A for one step should give direction Left and set move_on on the controlled
            // animator, while the bare one keeps false. Releasing A sets move_off and clears
            // move_on.
            Input.SetKey(KeyCode.A, true);
            EngineLoop.Step();
            Assert.Equal(Mn_MoveAnimatorsInputBridge.MoveDir.Left, bridge.CurrentDir);
            Assert.True(animated.GetBool("move_on") && !bare.GetBool("move_on"));
            Input.SetKey(KeyCode.A, false);
            EngineLoop.Step();
            Assert.True(animated.GetBool("move_off") && !animated.GetBool("move_on"));

            // Hysteresis trace: from rest, 0.4 does not start movement and 0.6 starts it to the
            // Right, so the start threshold is above 0.4. Back at 0.4 it keeps moving, and 0.3
            // stops it with move_off, so the stop threshold lies between 0.3 and 0.4.
            Input.SetAxis("Horizontal", 0.4f);
            EngineLoop.Step();
            Assert.False(bridge.IsMoving);
            Input.SetAxis("Horizontal", 0.6f);
            EngineLoop.Step();
            Assert.Equal(Mn_MoveAnimatorsInputBridge.MoveDir.Right, bridge.CurrentDir);
            Input.SetAxis("Horizontal", 0.4f);
            EngineLoop.Step();
            Assert.True(bridge.IsMoving);
            Input.SetAxis("Horizontal", 0.3f);
            EngineLoop.Step();
            Assert.False(bridge.IsMoving);
            Assert.True(animated.GetBool("move_off"));
        }

        [Fact]
        public void VisionCone_BuildsFanMeshAndTriggerPath_ClippedBySolidObstaclesOnTheMask()
        {
            // A solid 1 by 1 box centred at x = 2, with its near face at x = 1.5, lies in the line
            // of the cone's middle ray.
            var wall = new GameObject("wall").AddComponent<BoxCollider2D>();
            wall.transform.position = new Vector3(2, 0, 0);
            wall.size = new Vector2(1, 1);
            // A trigger collider at x = 1 on the same line; the middle point still reaching 1.5
            // shows that triggers do not occlude.
            var ghost = new GameObject("ghost").AddComponent<BoxCollider2D>();
            ghost.transform.position = new Vector3(1, 0, 0);
            ghost.isTrigger = true;
            // Three occlusion rays with radius 4 give a fan made of the centre plus three edge
            // points: four vertices and two triangles that share vertex 0.
            var cone = Host.Add<Mn_VisionCone2D>().Set("occlusionRayCount", 3).Set("radius", 4f);
            cone.gameObject.SetActive(true);

            var mesh = cone.GetComponent<MeshFilter>().sharedMesh;
            var path = cone.GetComponent<PolygonCollider2D>().GetPath(0);
            Assert.Equal(4, mesh.vertices.Length);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
            Assert.Equal(mesh.vertices.Select(v => (Vector2)v), path);
            Assert.True(cone.GetComponent<PolygonCollider2D>().isTrigger);
            // The middle ray stops 0.01 short of the wall face at 1.5. The unblocked first ray
            // reaches the full radius at 30 degrees off the axis: 4 × cos 30° ≈ 3.464.
            Assert.Equal(1.5f - 0.01f, path[2].x, 3);
            Assert.Equal(4f * Mathf.Cos(30 * Mathf.Deg2Rad), path[1].x, 3);

            // Putting the wall on layer 8 and leaving that layer out of occlusionLayers makes it
            // transparent, so the middle point should reach x = 4. Setting AngleDeg is expected to
            // rebuild, since the path is read again without calling Rebuild.
            wall.gameObject.layer = 8;
            cone.Set("occlusionLayers", (LayerMask)~(1 << 8));
            cone.AngleDeg = 60f;
            Assert.Equal(4f, cone.GetComponent<PolygonCollider2D>().GetPath(0)[2].x, 3);

            // With occlusion off, the rebuilt mesh is expected to have three vertices rather than
            // four.
            cone.Set("enableOcclusion", false);
            cone.Rebuild();
            Assert.Equal(3, cone.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        }

        [Fact]
        public void TagFilter_ForwardsTheSixMessages_ForAllowedTags_WhileEnabled()
        {
            var filter = Host.Add<Mn_Collider2DEvents_TagFilter2D>();
            // Each forwarded event is recorded as its event name plus the other collider's tag, so
            // the checks can tell both which message and which collider got through.
            var seen = new List<string>();
            foreach (var n in new[] { "onCollisionEnter2D", "onCollisionStay2D", "onCollisionExit2D" })
                filter.Get<Mn_Collider2DEvents_TagFilter2D.Collision2DEvent>(n).AddListener(c => seen.Add(n + c.gameObject.tag));
            foreach (var n in new[] { "onTriggerEnter2D", "onTriggerStay2D", "onTriggerExit2D" })
                filter.Get<Mn_Collider2DEvents_TagFilter2D.Trigger2DEvent>(n).AddListener(c => seen.Add(n + c.gameObject.tag));
            filter.gameObject.SetActive(true);
            Collider2D Tagged(string tag) { var c = new GameObject(tag).AddComponent<BoxCollider2D>(); c.gameObject.tag = tag; return c; }
            var player = Tagged("Player");
            var enemy = Tagged("Enemy");

            // Nine messages go in: each collision message once for Player and once for Enemy, and
            // each trigger message for Player. Only the six Player ones are expected through, so
            // the component's default tags allow Player but not Enemy.
            foreach (var msg in new[] { "OnCollisionEnter2D", "OnCollisionStay2D", "OnCollisionExit2D" })
            {
                filter.SendMessage(msg, new Collision2D(player));
                filter.SendMessage(msg, new Collision2D(enemy));
            }
            foreach (var msg in new[] { "OnTriggerEnter2D", "OnTriggerStay2D", "OnTriggerExit2D" })
                filter.SendMessage(msg, player);
            Assert.Equal(6, seen.Count);
            Assert.All(seen, s => Assert.EndsWith("Player", s));

            // With interaction off, Player's enter passes nothing. The allowed list " Enemy "
            // should match the Enemy tag despite its spaces and reject Player. After
            // ClearAllowedTags, Player passes again.
            filter.SetInteraction(false);
            filter.SendMessage("OnTriggerEnter2D", player);
            filter.SetInteraction(true);
            filter.SetAllowedTags(new[] { " Enemy ", "" });
            filter.SendMessage("OnTriggerEnter2D", player);
            filter.SendMessage("OnTriggerEnter2D", enemy);
            filter.ClearAllowedTags();
            filter.SendMessage("OnTriggerExit2D", player);
            Assert.Equal(new[] { "onTriggerEnter2DEnemy", "onTriggerExit2DPlayer" }, seen.Skip(6));
        }

        [Fact]
        public void TriggerFinder_GamepadTriggersFireDownHeldUp_WithHysteresis()
        {
            var finder = Host.Add<Mn_ControllerTriggerFinder>();
            var seen = new List<string>();
            finder.onR2Down.AddListener(() => seen.Add("R2 down"));
            finder.onR2Held.AddListener(() => seen.Add("R2 held"));
            finder.onR2Up.AddListener(() => seen.Add("R2 up"));
            finder.onL2Down.AddListener(() => seen.Add("L2 down"));
            finder.gameObject.SetActive(true);
            EngineLoop.Step();

            var pad = new Gamepad();
            pad.MakeCurrent();
            // R2 is fed rising then falling values, one step each. The expected down, two helds
            // and up mean R2 still counts as held at 0.46, below the value that raised the down.
            // The up is recorded before the left trigger's down.
            foreach (var v in new[] { 0.49f, 0.5f, 0.46f, 0.44f })
            {
                pad.rightTrigger.SetValue(v);
                EngineLoop.Step();
            }
            pad.leftTrigger.SetValue(1f);
            EngineLoop.Step();
            Assert.Equal(new[] { "R2 down", "R2 held", "R2 held", "R2 up", "L2 down" }, seen);
        }

        [Fact]
        public void TriggerFinder_LegacyScanFindsTheMostChangedAxis_AndFiresRangeEvents()
        {
            Input.AddAxis("R2");
            Input.AddAxis("Axis 3");
            var finder = Host.Add<Mn_ControllerTriggerFinder>().Set("enableLegacyMostChangedAxisEvents", true);
            var seen = new List<string>();
            finder.onLegacyMostChangedEnterRange.AddListener(() => seen.Add("enter"));
            finder.onLegacyMostChangedExitRange.AddListener(() => seen.Add("exit"));
            finder.gameObject.SetActive(true);

            // On the first step R2 moves by 0.9 from 0 and Axis 3 by 0.3, so R2 changed most. On
            // the second, Axis 3 moves by 0.2 and R2 by 0, so Axis 3 wins. This shows change is
            // measured between steps, since measured from zero R2's 0.9 would beat 0.5.
            Input.SetAxis("Axis 3", 0.3f);
            Input.SetAxis("R2", 0.9f);
            EngineLoop.Step();
            Assert.Equal("R2", finder.Get<string>("legacyMostChangedAxisName"));
            Input.SetAxis("Axis 3", 0.5f);
            EngineLoop.Step();
            Assert.Equal("Axis 3", finder.Get<string>("legacyMostChangedAxisName"));
            Assert.Equal(new[] { "enter", "exit" }, seen);
        }
    

        /// <summary>
        /// Builds a level scene on the given save asset: a first level plus three levels, portals
        /// and buttons. Enumerable.Range(2, 3) numbers them 2, 3 and 4, so index 0 is level 2.
        /// Fields are set while inactive, and one step runs after activation.
        /// </summary>
        static (Mn_LevelManager manager, GameObject first, List<GameObject> levels, List<GameObject> portals, List<Button> buttons) Levels(SO_LevelSaveData save)
        {
            List<T> Three<T>(System.Func<int, T> make) => Enumerable.Range(2, 3).Select(make).ToList();
            var first = new GameObject("level 1");
            var levels = Three(n => new GameObject("level " + n));
            var portals = Three(n => new GameObject("portal " + n));
            var buttons = Three(n => new GameObject("button " + n).AddComponent<Button>());
            var manager = Host.Add<Mn_LevelManager>().Set("LevelSaveData", save).Set("FirstLevel", first)
                .Set("LevelsParents", levels).Set("ToLevels", portals).Set("Levels", buttons);
            manager.gameObject.SetActive(true);
            EngineLoop.Step();
            return (manager, first, levels, portals, buttons);
        }

        static bool[] Active(IEnumerable<GameObject> gos) => gos.Select(g => g.activeSelf).ToArray();

        [Fact]
        public void LevelManager_StartsANewGame_OpensAndUnlocksLevels_AndReopensTheSavedOne()
        {
            var save = ScriptableObject.CreateInstance<SO_LevelSaveData>();
            var (manager, first, levels, portals, buttons) = Levels(save);
            Assert.True(first.activeSelf);
            // Take(3) of the concatenation covers only the three level parents; the portals are
            // checked after OpenLevel.
            Assert.Equal(new[] { false, false, false }, Active(levels.Concat(portals).Take(3)));
            Assert.All(buttons, b => Assert.False(b.interactable));

            // IncreaseLevel on the save should make level 2's button interactable at once, without
            // a step. OpenLevel(3) then shows index 1 of levels and portals, hides the first
            // level, and leaves the buttons for levels 2 and 3 interactable.
            save.IncreaseLevel();
            Assert.True(buttons[0].interactable);
            manager.OpenLevel(3);
            Assert.False(first.activeSelf);
            Assert.Equal(new[] { false, true, false }, Active(levels));
            Assert.Equal(new[] { false, true, false }, Active(portals));
            Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.interactable));

            // A second scene built on the same save with current level 4 opens that level
            // directly: the first level stays hidden, index 2 is active and every button is
            // interactable.
            save.SetCurrentLevel(4);
            var again = Levels(save);
            Assert.False(again.first.activeSelf);
            Assert.Equal(new[] { false, false, true }, Active(again.levels));
            Assert.Equal(new[] { true, true, true }, again.buttons.Select(b => b.interactable));
        }

        [Fact]
        public void LevelManager_SetLevelAndReload_ClampsSavesAndReloadsTheSceneOrTheDefaultOne()
        {
            SceneManager.SetBuildScenes("Menu", "Game");
            var loaded = new List<string>();
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoad = (scene, mode) => loaded.Add(scene.name);
            SceneManager.sceneLoaded += onLoad;
            try
            {
                var save = ScriptableObject.CreateInstance<SO_LevelSaveData>();
                var manager = Levels(save).manager;
                // Level 9 is clamped to 4, the highest of the four levels, and 0 is clamped to 1.
                // The first reload is expected to load Menu, and the second, taken from the
                // default scene name, Game.
                manager.SetLevelAndReloadScene(9);
                Assert.Equal(4, save.GetCurrentLevel());
                Assert.True(save.GetUnlockedLevels()[2]);
                manager.Set("reloadUsesDefaultSceneName", true);
                manager.SetLevelAndReloadScene(0);
                Assert.Equal(1, save.GetCurrentLevel());
                Assert.Equal(new[] { "Menu", "Game" }, loaded);
            }
            finally { SceneManager.sceneLoaded -= onLoad; }
        }

        [Fact]
        public void InstantYFlip_SetsYTo0Or180_KeepingXAndZ()
        {
            // Starts from Euler angles (10, 30, 20). Activation with initialFlip Y180 changes only
            // Y, to 180; each Toggle swaps Y between 0 and 180, and SetY0 and SetY180 set it
            // directly.
            var flip = Host.Add<Mn_UIInstantYFlip>().Set("initialFlip", Mn_UIInstantYFlip.E_FlipY.Y180);
            var rt = flip.gameObject.AddComponent<RectTransform>();
            rt.localEulerAngles = new Vector3(10, 30, 20);
            flip.gameObject.SetActive(true);
            Assert.Equal(new Vector3(10, 180, 20), Round(rt.localEulerAngles));
            flip.Toggle();
            Assert.Equal(new Vector3(10, 0, 20), Round(rt.localEulerAngles));
            flip.Toggle();
            flip.SetY0();
            Assert.Equal(0f, Round(rt.localEulerAngles).y);
            flip.SetY180();
            Assert.Equal(180f, Round(rt.localEulerAngles).y);
        }

        static Vector3 Round(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));

        [Fact]
        public void AudioByRole_PlaysTheActiveRolesClips_WithoutRepeat_ThroughTheBaseType()
        {
            var m = AudioScene.Manager(new[] { 1f, 1f, 1f, 1f },
                ("howl", AudioScene.Clip("howl", 1f), AudioScene.Fx), ("bleat", AudioScene.Clip("bleat", 1f), AudioScene.Fx),
                ("baa", AudioScene.Clip("baa", 1f), AudioScene.Fx));
            GameObject wolf = new GameObject("wolf"), sheep = new GameObject("sheep");
            wolf.SetActive(false);
            var byRole = Host.Add<Mn_AudioUserRandomClips_ByRole>()
                .Set("wolfGO", wolf).Set("sheepGO", sheep)
                .Set("wolfClips", new List<string> { "howl" }).Set("sheepClips", new List<string> { "bleat", "baa" });
            byRole.gameObject.SetActive(true);
            Mn_AudioUserRandomClips user = byRole;

            var played = new List<string>();
            // Four plays with a stop after each. With two sheep clips and no repeat allowed,
            // consecutive picks must differ, which forces bleat and baa to alternate.
            for (int i = 0; i < 4; i++) { user.Play(); played.Add(m.Voice("effectsPool").clip.name); user.Stop(); }
            Assert.Equal(Mn_AudioUserRandomClips_ByRole.E_AudioRole.Sheep, byRole.GetRole());
            for (int i = 1; i < 4; i++) Assert.NotEqual(played[i - 1], played[i]);
            Assert.Contains("bleat", played);

            // Swapping which GameObject is active switches the role to Wolf, whose only clip is
            // howl. Pause and resume stop and restart the playing voice, and Stop leaves no voice
            // in the effects pool.
            sheep.SetActive(false);
            wolf.SetActive(true);
            user.Play();
            var voice = m.Voice("effectsPool");
            Assert.Equal("howl", voice.clip.name);
            user.OnPause();
            Assert.False(voice.isPlaying);
            user.OnResume();
            Assert.True(voice.isPlaying);
            user.Stop();
            Assert.Empty(m.Voices("effectsPool"));
        }
    }
}
