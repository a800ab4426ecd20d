/*
 * Tests drive the loading screen from Loading.LoadScene or Loading.LoadMission through simulated
 * frames of EngineLoop until the target scene is loaded, the level reports itself ready and the
 * tap label appears, then dismiss it with Host.Tap input. Results are read from named children
 * found under the screen's transform, from material floats, from static flags and from the event
 * lists of both analytics services. Because Loading and its collaborators keep static state, every
 * test starts from the reset done in the constructor. The helpers at the top are shared by all
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using EVENT = POINTER_INFO.INPUT_EVENT;

public class LoadingTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test and no test
    /// depends on state left by another.
    /// </summary>
    public LoadingTests()
    {
        EngineLoop.Reset();
        LevelRoot.LoadedLevelDescription = null;
        LevelRoot.InitializationProgress = 0f;
        Singleton.SetCurrentSeasonInfo(null);
        Singleton.ShopData.SetBureauGroupUnlocked(false);
        TutorialHelper.IsFirstMission = TutorialHelper.IsSecondMission = TutorialHelper.IsNextMission = TutorialHelper.IsForcingPurchase = false;
        GameAnalytics.Events.Clear();
        GameAnalyticsKontagent.Events.Clear();
    }

    /// <summary>
    /// The scene path follows from the name, so "Mission3" gives "Assets/Scenes/Mission3.unity";
    /// mission tests wait for loadedLevelName to equal this path, not the bare name.
    /// </summary>
    static LevelBuilderUtility.LevelDescription Mission(string name)
    {
        return new LevelBuilderUtility.LevelDescription { levelName = name, scenePath = "Assets/Scenes/" + name + ".unity" };
    }
    static T Find<T>(Loading loading, string name) where T : Component
    {
        return Utils.FindComponent<T>(loading.transform, name);
    }
    /// <summary>
    /// The condition is checked before each frame, so no frame runs when it is already true; after
    /// 500 frames the test fails, which at the default 1/30 s step is about 16.7 s of simulated
    /// time.
    /// </summary>
    static void RunUntil(Func<bool> done, float seconds = 1f / 30f)
    {
        for (int frame = 0; !done(); frame++)
        {
            Assert.True(frame < 500, "timed out");
            EngineLoop.RunFrame(seconds);
        }
    }
    // The scene loads, the level says it is ready, and the tap label shows.
    static void LoadToEnd(Loading loading, string scene, float seconds = 1f / 30f)
    {
        RunUntil(() => Application.loadedLevelName == scene, seconds);
        // The test makes the call a loaded level would make, and only after the target scene is
        // current.
        Loading.IAmLoadedLevelAndIAmReady();
        RunUntil(() => !Find<SpriteText>(loading, "TapLabel").Hidden, seconds);
    }
    static void Dismiss(Loading loading)
    {
        // The two frames come before the tap because a tap made in the same frame the tap label
        // appears is expected to leave the screen up.
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Host.Tap(loading, "pointer", EVENT.TAP);
        RunUntil(() => !Loading.Exist);
    }
    static List<string> Factoids(Loading loading)
    {
        // GetField returns null if _factoids is renamed, and the GetValue call then throws a
        // NullReferenceException instead of failing an assertion.
        return (List<string>)typeof(Loading).GetField("_factoids", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loading);
    }

    [Fact]
    public void LoadSceneCoversTheScreenUntilTheLevelIsReady()
    {
        Loading loading = Loading.LoadScene("maps", true);
        object tapNeeded = null;
        GameMessenger.Subscribe(GameMessenger.Messages.NeedTapOnLoading, param => tapNeeded = param);
        LoadToEnd(loading, "maps");
        Assert.True(Loading.Exist);
        Assert.Equal(-320f, Find<Transform>(loading, "BackgroundLeft").position.x);
        Assert.Equal(320f, Find<Transform>(loading, "BackgroundRight").position.x);
        // The progress bar is expected to be full once the level has reported that it is ready.
        Assert.Equal(1f, Find<Renderer>(loading, "ProgressBar").material.GetFloat("_Percent"));
        Assert.Same(loading, tapNeeded);
        Assert.True(Loading.LastLoadingTime > 0f);
    }

    [Theory]
    [InlineData("pointer")]
    [InlineData("shade")]
    [InlineData("gamepad")]
    public void InputDismissesTheScreenOnceItWaits(string input)
    {
        Loading loading = Loading.LoadScene("maps", true);
        bool post = false;
        loading.SetPostLoadingEndDelegate(() => post = true);
        RunUntil(() => Application.loadedLevelName == "maps");
        // GameplayRoot is added after the scene swap with IsGameplayStarted cleared, so the
        // dismissing tap is what must set it.
        new GameObject("GameplayRoot").AddComponent<GameplayRoot>();
        GameplayRoot.IsGameplayStarted = false;
        LoadToEnd(loading, "maps");
        // These references are captured while the screen exists, so that after it goes they can be
        // checked against null.
        Texture2D background = Find<Renderer>(loading, "BackgroundLeft").material.mainTexture;
        Material bar = Find<Renderer>(loading, "ProgressBar").material;
        SpriteText tapLabel = Find<SpriteText>(loading, "TapLabel");
        Host.Tap(loading, input, EVENT.TAP);
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        // The first tap, two frames and a pointer move must all leave the label shown; only the
        // second tap hides it.
        Host.Tap(loading, "pointer", EVENT.MOVE);
        Assert.False(tapLabel.Hidden);

        Host.Tap(loading, input, EVENT.TAP);
        Assert.True(tapLabel.Hidden);
        Assert.True(GameplayRoot.IsGameplayStarted);
        RunUntil(() => !Loading.Exist);
        Assert.True(post);
        // The captured texture and material are expected to compare equal to null once the screen
        // is gone, while bar is still a reference whose mainTexture can be read.
        Assert.True(background == null && bar == null && bar.mainTexture == null);
        Assert.Empty(Loading.OnMappingActiveElements());
        // UIManager's private _listeners field is read by reflection and is expected to be cleared
        // once the screen is gone.
        Assert.Null(typeof(UIManager).GetField("_listeners", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIManager.instance));
    }

    [Fact]
    public void EndlessMissionLoadsWithScoringTipsAndTheSeason()
    {
        Singleton.SetCurrentSeasonInfo(new OneTimePrizeInfo { prefab = "Assets/Resources/Prefabs/Loading/LoadingScreenDefault.prefab" });
        LevelBuilderUtility.LevelDescription endless = Mission("mapEndless");
        Loading loading = Loading.LoadMission(endless, "", true, HintMessageType.Factoid);
        Assert.Same(endless, Loading.LevelDescription);
        // This is set before the scene finishes loading, and the bar is then expected to read 0.75
        // to three decimal places.
        LevelRoot.InitializationProgress = 0.5f;
        RunUntil(() => Application.loadedLevelName == endless.scenePath);
        Assert.Equal(0.75f, Find<Renderer>(loading, "ProgressBar").material.GetFloat("_Percent"), 3);
        Assert.StartsWith("SCORINGTIP", Find<SpriteText>(loading, "FactoidLabel").Text);
        Transform season = Find<Transform>(loading, "offsetFoto").Cast<Transform>().Single();
        // The expected x is -1280 / 720 * 720 / 2, which is -640.
        Assert.Equal(-1280f / 720f * 720f / 2f, season.localPosition.x, 3);
    }

    [Theory]
    [InlineData("mapEndless", true)]
    [InlineData("Assets/Scenes/EventVillage1.unity", true)]
    [InlineData("Mission3", false)]
    public void EventMapsReloadTheEventSeasonalContent(string scene, bool eventMap)
    {
        // Event maps are loaded with false as the second argument, non-event maps with true; both
        // the endless name and the full EventVillage1 path are expected to load event content.
        Loading.LoadScene(scene, !eventMap);
        Assert.Equal(eventMap, Singleton.EventMapContentLoaded);
    }

    [Fact]
    public void MissionWithMessageShowsItInsteadOfTheRightPanelAndTip()
    {
        Loading loading = Loading.LoadMission(Mission("Mission3"), "", "Hold the bridge", true, HintMessageType.Factoid);
        LoadToEnd(loading, Mission("Mission3").scenePath);
        Assert.Equal("Hold the bridge", Find<SpriteText>(loading, "InfoLabel").Text);
        // With a message, BackgroundRight is expected at 1600 rather than the 320 seen without
        // one, and the factoid text is expected to be empty.
        Assert.Equal(1600f, Find<Transform>(loading, "BackgroundRight").position.x);
        Assert.Equal("", Find<SpriteText>(loading, "FactoidLabel").Text);
        Dismiss(loading);
    }

    [Theory]
    [InlineData(HintMessageType.None, "")]
    [InlineData(HintMessageType.DeathFromBullet, "HintDeathFromBullet")]
    [InlineData(HintMessageType.DeathFromGrenade, "HintDeathFromGrenade")]
    [InlineData(HintMessageType.DeathFromMine, "HintDeathFromMine")]
    [InlineData(HintMessageType.DeathFromPlane, "HintDeathFromPlane")]
    [InlineData(HintMessageType.DeathFromTank, "HintDeathFromTank")]
    [InlineData(HintMessageType.SkippedPlanes, "HintSkippedPlanes")]
    public void HintShowsItsOwnString(HintMessageType hint, string text)
    {
        Loading loading = Loading.LoadScene("maps", "", false, hint);
        // The assertions run once the Loading scene is current, before the target scene has
        // loaded.
        RunUntil(() => Application.loadedLevelName == "Loading");
        // HintMessageType.None is expected to give an empty label, and each other hint the string
        // named after it.
        Assert.Equal(text, Find<SpriteText>(loading, "FactoidLabel").Text);
        Assert.Equal(text, Find<SpriteText>(loading, "ShadowFactoidLabel").Text);
    }

    [Fact]
    public void FactoidPoolFollowsEndlessAndTheBureauGroup()
    {
        Assert.Equal(35, Factoids(Loading.LoadScene("maps", true)).Count);
        Assert.Equal(15, Factoids(Loading.LoadMission(Mission("mapEndless"), "", true, HintMessageType.Factoid)).Count);
        LevelRoot.LoadedLevelDescription = Mission("mapEndless");
        // The endless pool of 15 is also chosen when only LoadedLevelDescription is endless, even
        // though the call loads "maps".
        Assert.Equal(15, Factoids(Loading.LoadScene("maps", true)).Count);
        Singleton.ShopData.SetBureauGroupUnlocked(true);
        List<string> pool = Factoids(Loading.LoadMission(Mission("Mission3"), "", true, HintMessageType.Factoid));
        // With the bureau group unlocked, a non-endless mission is expected to have 35 + 6 + 7 + 4
        // = 52 factoids, CHALLENGETIP4 among them.
        Assert.Equal(35 + 6 + 7 + 4, pool.Count);
        Assert.Contains("CHALLENGETIP4", pool);
    }

    [Fact]
    public void PreRunsBeforeTheSceneSwapAndPostBeforeTheDestroy()
    {
        List<string> calls = new List<string>();
        Loading loading = Loading.LoadScene("maps", true);
        // Each delegate records when it ran: the pre delegate records the loaded level name, which
        // is expected to be empty, and the post delegate records whether the screen still exists.
        loading.SetPreLoadingEndDelegate(() => calls.Add("pre in '" + Application.loadedLevelName + "'"));
        loading.AddPreLoadingEndDelegate(() => calls.Add("added pre"));
        loading.SetPostLoadingEndDelegate(() => calls.Add("post, exists " + Loading.Exist));
        loading.AddPostLoadingEndDelegate(() => calls.Add("added post"));
        LoadToEnd(loading, "maps");
        Dismiss(loading);
        Assert.Equal(new[] { "pre in ''", "added pre", "post, exists True", "added post" }, calls);
    }

    [Theory]
    [InlineData(0, "First_Mission_Loaded", "First_Mission_Started")]
    [InlineData(1, "Second_Mission_Loaded", "Second_Mission_Started")]
    [InlineData(2, null, "Next_Mission_Started_NN")]
    [InlineData(3, "First_Map_Loading_Completed", "Open_LevelUp_popup")]
    public void TutorialStepsReachBothServices(int step, string loaded, string started)
    {
        // Exactly one tutorial flag is true in each case, chosen by step.
        TutorialHelper.IsFirstMission = step == 0;
        TutorialHelper.IsSecondMission = step == 1;
        TutorialHelper.IsNextMission = step == 2;
        TutorialHelper.IsForcingPurchase = step == 3;
        Loading loading = Loading.LoadMission(Mission("Mission3"), "", true, HintMessageType.None);
        LoadToEnd(loading, Mission("Mission3").scenePath);
        // Step 2 expects no event after loading, and only GameAnalytics appends the mission name
        // to the started event.
        string[] atEnd = loaded == null ? new string[0] : new[] { loaded };
        Assert.Equal(atEnd, GameAnalytics.Events);
        Assert.Equal(atEnd, GameAnalyticsKontagent.Events);
        Dismiss(loading);
        Assert.Equal(started + (step == 2 ? " Mission3" : ""), GameAnalytics.Events.Last());
        Assert.Equal(started, GameAnalyticsKontagent.Events.Last());
    }

    [Fact]
    public void ProgressFillsWithTimeAndTheTapLabelBlinksInRealTime()
    {
        Loading loading = Loading.LoadScene("maps", true);
        Material bar = Find<Renderer>(loading, "ProgressBar").material;
        RunUntil(() => Application.loadedLevelName == "Loading");
        for (int frame = 1; frame <= 3; frame++)
        {
            EngineLoop.RunFrame(6f);
            // Each 6 s frame adds 0.25 to the expected base; on frame 1 that gives 0.25 + 0.75 *
            // (6 / 30)^0.8, and on frame 2 0.5 + 0.5 * (12 / 30)^0.8.
            float progress = 0.25f * frame;
            Assert.Equal(progress + (1f - progress) * MathF.Pow(6f * frame / 30f, 0.8f), bar.GetFloat("_Percent"), 4);
        }
        LoadToEnd(loading, "maps", 0.35f);
        // Setting the slow-motion effect to 0 means a blink that followed game time would stand
        // still, so the alpha values below can only be met in real time.
        TimeManager.RunSlomoEffectImmediately(0f);
        SpriteText tapLabel = Find<SpriteText>(loading, "TapLabel");
        // 18 s of async load, then a frame for the scene and one for the end of loading.
        float time = 18f + 0.35f * 2;
        for (int frame = 0; frame < 4; frame++)
        {
            EngineLoop.RunFrame(0.35f);
            time += 0.35f;
            // The alpha rises over each half second and falls over the next; at 19.05 s
            // floor(38.1) = 38 is even and rise = 0.1, so alpha is 0.1, and at 19.75 s floor(39.5)
            // = 39 is odd and rise = 0.5, so alpha is 1 - 0.5 = 0.5.
            float rise = (time - 0.5f * MathF.Floor(time * 2f)) * 2f;
            Assert.Equal(MathF.Floor(time * 2f) % 2 == 0 ? rise : 1f - rise, tapLabel.Color.a, 3);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GuiAtlasesAreUnloadedOnlyWhenNoMaterialUsesThem(bool mapAtlasInUse)
    {
        Texture2D gui = new Texture2D { name = "GUIMaterial" };
        Texture2D map = new Texture2D { name = "MapButtonsAtlas" };
        // The GUI atlas always has a material using it, so it is expected to survive; the map
        // atlas survives only when the second material also refers to it.
        new Material { mainTexture = gui };
        if (mapAtlasInUse)
            new Material { mainTexture = map };
        Loading.LoadScene("maps", false);
        RunUntil(() => Application.loadedLevelName == "Loading");
        Assert.True(gui != null);
        Assert.Equal(mapAtlasInUse, map != null);
    }
}
