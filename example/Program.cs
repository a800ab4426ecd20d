// The start: plays the host's part around the loading screen, the engine's frame loop, the loaded
// level's (its initialization, then IAmLoadedLevelAndIAmReady) and the player's (a tap once the
// screen waits for it), and prints what the screen shows as it changes.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Host
{
    const string USAGE = "usage: (scene NAME | mission LEVEL SCENEPATH) [hint TYPE] [still] [message TEXT] [input pointer|shade|gamepad]";
    /// <summary>
    /// The last value printed for each label, so that Show prints a label only when its value
    /// changes.
    /// </summary>
    static Dictionary<string, string> _shown = new Dictionary<string, string>();

    public static int Main(string[] args)
    {
        Loading loading;
        LevelBuilderUtility.LevelDescription mission = null;
        HintMessageType hint = HintMessageType.None;
        bool move = true;
        string message = null;
        string input = "pointer";
        try
        {
            // Options start after the command's own arguments: at index 3 for mission LEVEL
            // SCENEPATH and at 2 for scene NAME. With no arguments at all, args[0] throws
            // IndexOutOfRangeException, which ends in the usage text.
            for (int i = args[0] == "mission" ? 3 : 2; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // args[++i] takes the next argument as the value. A missing value throws
                    // IndexOutOfRangeException and an unknown type name throws ArgumentException;
                    // both are caught below.
                    case "hint": hint = Enum.Parse<HintMessageType>(args[++i]); break;
                    case "still": move = false; break;
                    // Only a mission takes a message: after scene NAME this option falls to
                    // default and ends with the usage text.
                    case "message" when args[0] == "mission": message = args[++i]; break;
                    // The value is checked before it is taken, so input with any other value also
                    // falls to default.
                    case "input" when Array.IndexOf(new[] { "pointer", "shade", "gamepad" }, args[i + 1]) >= 0: input = args[++i]; break;
                    default: throw new ArgumentException(args[i]);
                }
            }
            if (args[0] == "mission")
            {
                mission = new LevelBuilderUtility.LevelDescription { levelName = args[1], scenePath = args[2] };
                loading = message == null ? Loading.LoadMission(mission, "", move, hint) : Loading.LoadMission(mission, "", message, move, hint);
            }
            else if (args[0] == "scene")
                loading = Loading.LoadScene(args[1], "", move, hint);
            else
                throw new ArgumentException(args[0]);
        }
        catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
        {
            Console.Error.WriteLine(USAGE);
            return 2;
        }
        // The scene whose load the level's part below waits for: the given name for scene, the
        // scene path for mission.
        string scene = mission == null ? args[1] : mission.scenePath;
        GameMessenger.Subscribe(GameMessenger.Messages.NeedTapOnLoading, param => Console.WriteLine("NeedTapOnLoading sent"));
        Transform left = Utils.FindTransform(loading.transform, "BackgroundLeft");
        Transform right = Utils.FindTransform(loading.transform, "BackgroundRight");
        UIButton shade = Utils.FindComponent<UIButton>(loading.transform, "Shadow");
        Material bar = Utils.FindComponent<Renderer>(loading.transform, "ProgressBar").material;
        SpriteText tapLabel = Utils.FindComponent<SpriteText>(loading.transform, "TapLabel");
        SpriteText tip = Utils.FindComponent<SpriteText>(loading.transform, "FactoidLabel");
        SpriteText info = Utils.FindComponent<SpriteText>(loading.transform, "InfoLabel");
        int shownFor = 0;
        // At most 999 frames; a screen still there after them gives exit code 1.
        for (int frame = 1; frame < 1000; frame++)
        {
            EngineLoop.RunFrame();
            if (!Loading.Exist)
            {
                Console.WriteLine($"frame {frame,3}: the screen is gone");
                return 0;
            }
            Show(frame, "panels", $"{left.position.x:0} / {right.position.x:0}, shade alpha {shade.Color.a:0.00}");
            Show(frame, "scene", Application.loadedLevelName);
            Show(frame, "progress", bar.GetFloat("_Percent").ToString("0.00"));
            Show(frame, "tip", tip.Text);
            Show(frame, "message", info.Text);
            Show(frame, "tap label", tapLabel.Hidden ? "hidden" : "shown");
            // Plays the loaded level once its scene is current. Each frame adds 0.25, so from 0
            // the progress reads 0.25, 0.5, 0.75 and then 1, over four frames.
            // IAmLoadedLevelAndIAmReady is called on the frame it reaches 1, and after that the
            // condition fails.
            if (Application.loadedLevelName == scene && LevelRoot.InitializationProgress < 1f)
            {
                // Null when a plain scene was loaded.
                LevelRoot.LoadedLevelDescription = mission;
                LevelRoot.InitializationProgress = Mathf.Min(1f, LevelRoot.InitializationProgress + 0.25f);
                if (LevelRoot.InitializationProgress == 1f)
                    Loading.IAmLoadedLevelAndIAmReady();
            }
            // ++shownFor runs only while the label shows, so the tap comes once, on the third such
            // frame; after that the count passes 3 and never matches again.
            if (!tapLabel.Hidden && ++shownFor == 3)
            {
                Console.WriteLine($"frame {frame,3}: tap ({input}); LastLoadingTime {Loading.LastLoadingTime:0.00} s");
                Tap(loading, input, POINTER_INFO.INPUT_EVENT.TAP);
            }
        }
        Console.WriteLine("the screen is still there");
        return 1;
    }

    static void Show(int frame, string what, string value)
    {
        // A label not yet seen reads null, so its first non-null value is always printed.
        if (_shown.GetValueOrDefault(what) != value)
            Console.WriteLine($"frame {frame,3}: {what}: {value}");
        _shown[what] = value;
    }

    // The player's input: a pointer event through UIManager, on the shade button, or gamepad button A.
    public static void Tap(Loading loading, string input, POINTER_INFO.INPUT_EVENT evt)
    {
        POINTER_INFO ptr = new POINTER_INFO { evt = evt };
        if (input == "pointer")
            UIManager.instance.DispatchPointer(ptr);
        else if (input == "shade")
            Utils.FindComponent<UIButton>(loading.transform, "Shadow").OnInput(ptr);
        else
        {
            // Every element that Loading lists gets A Down; a BaseControlledElement taps its
            // button only when one of its mappings is A Down.
            foreach (BaseControlledElement element in Loading.OnMappingActiveElements())
                element.OnAction(ControlledActions.ActionType.A, ControlledActions.ActionState.Down);
        }
    }
}
