// Stands in for the Unity player (the program that hosts the engine): it loads the boot scene, builds the "Game"
// scene when the game asks for it, runs the player loop of the Unity stand-in frame by frame (60 frames a second
// of real time, as the server's answers come in real time) and feeds it input read from standard input, one
// command a line (a line starting with # is a comment; the end of the input quits):
//   frames N            run N frames
//   tap ID              click the centre of the visible UI control with that id
//   tapat X Y           click at the screen pixel (X, Y)
//   drag X1 Y1 X2 Y2    press at (X1, Y1), move to (X2, Y2) over 10 frames, release
//   key NAME            press and release a key (a KeyCode name, e.g. Escape)
//   type TEXT           type TEXT into the focused text input
//   scroll DELTA [X Y]  turn the mouse wheel by DELTA for one frame (Input.GetAxis("Mouse ScrollWheel"); > 0 zooms
//                       in) with the pointer at (X, Y), else where it is (the screen's centre if it has not moved yet)
//   pause / resume      the application goes to the background / comes back: OnApplicationPause(true/false) to
//                       every active script, as the Unity player sends it (frames run on only with `frames`)
//   dump                print the current screen, each visible UI control with an id or a text (id, type, screen
//                       rect, text), the town and its objects (type, id, level, screen position; an object kept
//                       with the town has an id above 0, one the client made for the moment (units arriving, effects) below)
//   quit                quit
// Screen pixels have their origin at the top left, y down, as dump prints them. The game's data folder (its
// PlayerPrefs) is $UNITY_DATA_DIR, else ./data.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Priralin;
using UnityEngine;

public static class Player
{
    const float FrameSeconds = 1f / 60f;
    static DateTime lastClick = DateTime.MinValue;

    public static void Main()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Application.onLoadLevel = LoadScene;
        PlayerLoop.LoadLevel("MobileBoot");
        string line;
        while (!PlayerLoop.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try
            {
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.Error.WriteLine("Player: can't read '" + line + "': " + e.Message);
            }
        }
        if (!PlayerLoop.quitRequested) Run(new[] { "quit" }, "quit");
    }

    // The scenes: the boot scene, and the objects of the game scene that the game finds by name.
    static void LoadScene(string name)
    {
        if (name == "MobileBoot")
        {
            new GameObject("MobileBoot", typeof(MobileBoot));
        }
        else if (name == "Game")
        {
            // Unity loads a scene's saved objects, but here "Game" is only these few objects built
            // in code, so anything else the game looks up by name in that scene is not found.
            GameObject ui = new GameObject("UI", typeof(Camera));
            ui.layer = 5;
            ui.GetComponent<Camera>().orthographic = true;
            GameObject uiRoot = new GameObject("UIRoot", typeof(UISystemRoot));
            uiRoot.layer = 5;
            uiRoot.transform.parent = ui.transform;

            GameObject game = new GameObject("Game");
            GameObject gameCamera = new GameObject("GameCamera", typeof(Camera));
            gameCamera.GetComponent<Camera>().orthographic = true;
            gameCamera.transform.parent = game.transform;

            GameObject objects = new GameObject("3D Objects");
            new GameObject("decals", typeof(MeshRenderer)).transform.parent = objects.transform;

            new GameObject("GameScripts", typeof(Game));
        }
        else
        {
            Console.Error.WriteLine("Player: there is no scene '" + name + "'");
        }
    }

    static void Run(string[] w, string line)
    {
        switch (w[0])
        {
            case "frames":
                for (int n = int.Parse(w[1]); n > 0; n--) Frame();
                break;
            case "tap":
                UIControl control = FindVisibleControl(w[1]);
                if (control == null)
                {
                    Console.Error.WriteLine("Player: no visible control '" + w[1] + "'");
                    break;
                }
                Rect r = control.ComputeScreenRect();
                Click(r.center.x, r.center.y);
                break;
            case "tapat":
                Click(Number(w[1]), Number(w[2]));
                break;
            case "drag":
                Drag(Number(w[1]), Number(w[2]), Number(w[3]), Number(w[4]));
                break;
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                Input.SetKey(key, true);
                Frame();
                Input.SetKey(key, false);
                Frame();
                break;
            case "type":
                Input.AddInputString(line.Length > 5 ? line.Substring(5) : "");
                Frame();
                break;
            case "scroll":
                if (w.Length > 3) Input.SetMousePosition(Number(w[2]), Screen.height - Number(w[3]));
                else if (Input.mousePosition == Vector3.zero) Input.SetMousePosition(Screen.width / 2f, Screen.height / 2f);
                Input.SetAxis("Mouse ScrollWheel", Number(w[1]));
                Frame();
                break;
            case "pause":
                PlayerLoop.SendApplicationMessage("OnApplicationPause", true);
                break;
            case "resume":
                PlayerLoop.SendApplicationMessage("OnApplicationPause", false);
                break;
            case "dump":
                Dump();
                break;
            case "quit":
                Application.Quit();
                Frame();
                break;
            default:
                Console.Error.WriteLine("Player: unknown command '" + w[0] + "'");
                break;
        }
    }

    static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // One frame, then a pause to the end of its 1/60 s.
    static void Frame()
    {
        Stopwatch watch = Stopwatch.StartNew();
        PlayerLoop.Frame(FrameSeconds);
        int left = (int)(FrameSeconds * 1000 - watch.ElapsedMilliseconds);
        if (left > 0) Thread.Sleep(left);
    }

    // A mouse click (the platform is a desktop one): pressed for a frame, released the next (the click fires then).
    // A button ignores a click on another button within 0.25 s of real time of the last one, so clicks are spaced.
    static void Click(float x, float y)
    {
        double wait = 0.3 - (DateTime.Now - lastClick).TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        Input.SetMousePosition(x, Screen.height - y);
        Input.SetMouseButton(0, true);
        Frame();
        Input.SetMouseButton(0, false);
        Frame();
        lastClick = DateTime.Now;
    }

    static void Drag(float x1, float y1, float x2, float y2)
    {
        const int steps = 10;
        Input.SetMousePosition(x1, Screen.height - y1);
        Input.SetMouseButton(0, true);
        Frame();
        for (int i = 1; i <= steps; i++)
        {
            float t = i / (float)steps;
            Input.SetMousePosition(Mathf.Lerp(x1, x2, t), Screen.height - Mathf.Lerp(y1, y2, t));
            Frame();
        }
        Input.SetMouseButton(0, false);
        Frame();
    }

    // Of the visible controls with the id, the one on top: the highest interaction priority, then the last drawn.
    static UIControl FindVisibleControl(string id)
    {
        UIControl found = null;
        if (UI.current == null) return null;
        UI.current.Accept((c, depth) =>
        {
            if (!c.visible) return VisitResult.SkipBranch;
            if (c.id == id && (found == null || c.CalcInteractionPriority() >= found.CalcInteractionPriority())) found = c;
            return VisitResult.Continue;
        });
        return found;
    }

    static void Dump()
    {
        Console.WriteLine("dump frame " + Time.frameCount);
        Console.WriteLine("screen " + (Game.currentScreen != null ? Game.currentScreen.GetType().Name : "-"));
        if (UI.current != null)
            UI.current.Accept((c, depth) =>
            {
                // the map's draw calls are the town, listed below as objects
                if (!c.visible || c == Map.mapRoot) return VisitResult.SkipBranch;
                UIControl_Label label = c as UIControl_Label;
                string text = label != null ? UIColorCoding.Parse(label.text, new List<UIColorCode>()) : ""; // as drawn: colour codes are not shown
                if (c.id == null && text.Length == 0) return VisitResult.Continue;
                Rect r = c.ComputeScreenRect();
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "control {0} {1} {2:0} {3:0} {4:0} {5:0} \"{6}\"",
                    c.id ?? "-", c.GetType().Name, r.x, r.y, r.width, r.height, text.Replace("\n", "\\n")));
                return VisitResult.Continue;
            });
        GameScreen_Town town = Game.currentScreen as GameScreen_Town;
        if (town != null && town.world != null)
        {
            Console.WriteLine("town " + town.world.worldId + " \"" + town.world.playerName + "\"");
            foreach (DEObject o in town.world.GetObjects<DEObject>(null))
            {
                if (o == null) continue;
                Vector2 p = Map.MapToScreen(o.position2D);
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "object {0} id {1} level {2} at {3:0} {4:0}", o.objectTypeId, o.id, o.level, p.x, p.y));
            }
        }
        Console.WriteLine("dump end");
    }
}
