// The host's part (what a Unity scene and a person would give): makes the scene objects, plays input lines and prints snapshots.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// The ground point the mouse is held over. It persists across Play calls until a line gives
    /// "mouse" again, and while it is null Play leaves the mouse position alone.
    /// </summary>
    static Vector3? mouseGround;

    //what the Unity scene would hold; level null = the shipped level
    public static Main Build(TextAsset level)
    {
        Engine.Reset();
        mouseGround = null;
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("CameraRig"));
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("HUD"));
        new GameObject("CollisionManager").AddComponent<CollisionManager>();
        Main main = new GameObject("Main").AddComponent<Main>();
        // The level must be set before Engine.Frame, because Main.Start reads level.text.
        main.level = level ?? Resources.Load<TextAsset>("Levels/Arena");
        Engine.Frame();
        return main;
    }

    //"0.5 W D mouse 3 4": hold W and D for 0.5 s with the mouse over ground point (3, 4)
    public static void Play(string line)
    {
        // Null separators split on any whitespace. For "0.5 W D mouse 3 4", words[0] is the
        // duration.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        float seconds = float.Parse(words[0], CultureInfo.InvariantCulture);
        HashSet<string> held = new HashSet<string>();
        for (int i = 1; i < words.Length; i++)
        {
            if (words[i] == "mouse")
            {
                // "mouse x z" becomes ground point (x, 0, z), and i += 2 consumes both numbers.
                mouseGround = new Vector3(float.Parse(words[i + 1], CultureInfo.InvariantCulture), 0, float.Parse(words[i + 2], CultureInfo.InvariantCulture));
                i += 2;
            }
            else
            {
                // Other words are key names, compared with KeyCode names and with Mouse0 or
                // Mouse1; any other word has no effect.
                held.Add(words[i]);
            }
        }
        // All five keys are set on every line, so a key not named on a line is released.
        foreach (KeyCode key in new[] { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Space })
        {
            Input.SetKey(key, held.Contains(key.ToString()));
        }
        Input.SetMouseButton(0, held.Contains("Mouse0"));
        Input.SetMouseButton(1, held.Contains("Mouse1"));
        // The line plays in frames of 1/60 s, and the 0.0001 margin keeps float sums from adding a
        // frame. For example, 0.5 s gives 30 frames.
        for (float t = 0; t < seconds - 0.0001f; t += 1 / 60f)
        {
            if (mouseGround.HasValue && Camera.main != null)
            {
                // The screen point is recomputed every frame because the camera moves with the
                // player.
                Input.mousePosition = Camera.main.WorldToScreenPoint(mouseGround.Value);
            }
            Engine.Frame();
        }
    }

    public static int Health(Unit unit)
    {
        // Reads Unit's non-public instance field health by reflection.
        return (int)typeof(Unit).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(unit);
    }

    public static string ActionName(Unit unit)
    {
        Action a = unit.CurrentAction;
        if (a == null) { return "-"; }
        // Compares by reference against each of the unit's action slots, and "?" means none of
        // them match.
        string name = a == unit.PrimaryAction ? "Primary" : a == unit.SecondaryAction ? "Secondary" : a == unit.PrimaryCombo ? "PrimaryCombo"
            : a == unit.SecondaryCombo ? "SecondaryCombo" : a == unit.PrimaryChargedAction ? "PrimaryCharged" : a == unit.SecondaryChargedCombo ? "SecondaryChargedCombo" : "?";
        // Gives, for example, "Primary/" plus the stage type, or "-" after the slash when there is
        // no stage.
        return name + "/" + (a.currentStage == null ? "-" : a.currentStage.type.ToString());
    }

    public static string BestStrategy(Unit unit)
    {
        // Only an AI whose input is an EasedInputSource wrapping a Behavior with scores has a
        // strategy to show.
        if (!(unit.GetAI() is EasedInputSource e) || !(e.GetBaseInput() is Behavior b) || b.GetLastScores() == null)
        {
            return "-";
        }
        float[] scores = b.GetLastScores();
        // IndexOf of the maximum picks the first on a tie, so scores {0.2, 0.7, 0.7} give index 1.
        int best = Array.IndexOf(scores, scores.Max());
        return b.GetStrategies()[best].name + " " + scores[best].ToString("F2", CultureInfo.InvariantCulture);
    }

    public static string Snapshot()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("t=" + Time.time.ToString("F2", CultureInfo.InvariantCulture));
        // Each unit gives one line. Units with level options also show their current option's
        // name.
        foreach (Unit u in UnityEngine.Object.FindObjectsOfType<Unit>())
        {
            ILevelLayerOptions o = u as ILevelLayerOptions;
            Vector3 p = u.transform.position;
            s.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0,-10} {1,-10} pos ({2:F1}, {3:F1}, {4:F1}) hp {5} {6}{7} action {8} strategy {9}",
                u.GetType().Name, o == null ? "" : o.GetOptions()[o.GetCurrentOption()], p.x, p.y, p.z, Health(u), u.isPlayer ? "player" : "AI",
                u.dead ? " DEAD" : "", ActionName(u), u.isPlayer ? "-" : BestStrategy(u)));
        }
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            // Empty texts are skipped, so only the HUD lines that show something are printed.
            if (!string.IsNullOrEmpty(t.text))
            {
                s.AppendLine("  [" + t.gameObject.name + "] " + t.text);
            }
        }
        // TrimEnd drops the final newline so that WriteLine adds no blank line.
        return s.ToString().TrimEnd();
    }
}
