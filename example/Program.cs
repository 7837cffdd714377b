// The host's part, and no more: what BepInEx and the game do around SevenUI, through the stand-ins' own entry points.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Bootstrap;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI.Example;

/// <summary>
/// Loads the plug-ins, starts a run and builds the HUD, then plays one-line commands from a script,
/// echoing each one and printing any exception as an error line so the script goes on.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Keys are the names that --with accepts, matched after trimming and lower-casing, so
    /// "LookingGlass" finds lookingglass; each value is the plug-in type to load.
    /// </summary>
    private static readonly Dictionary<string, Type> OptionalMods = new()
    {
        ["riskofoptions"] = typeof(RiskOfOptions.RiskOfOptionsPlugin),
        ["lookingglass"] = typeof(LookingGlass.LookingGlassPlugin),
        ["musicdisplay"] = typeof(MusicDisplay.MusicDisplayPlugin),
    };

    private static int Main(string[] args)
    {
        var plugins = new List<Type> { typeof(SevenUIPlugin) };
        string file = null;
        for (int i = 0; i < args.Length; i++)
        {
            // Any word other than --with is taken as the script file, and a later one replaces an
            // earlier one. --with takes the next word as a comma list, so --with
            // riskofoptions,LookingGlass adds two mods; an unknown name is reported but does not
            // stop the run.
            if (args[i] != "--with") { file = args[i]; continue; }
            foreach (string name in args[++i].Split(','))
            {
                if (OptionalMods.TryGetValue(name.Trim().ToLowerInvariant(), out Type mod)) plugins.Add(mod);
                else Console.WriteLine($"error: no optional mod {name}");
            }
        }

        BepInEx.Logging.Logger.LogWritten += Console.WriteLine;
        Chainloader.Load(plugins.ToArray());
        GameHost.StartRun();
        GameHost.CreateHud();
        Host.RunFrames(2);
        PrintOptionsPage();

        TextReader input = file == null ? Console.In : new StreamReader(file);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // A failing command prints its message and the next line runs. Examples are a missing
            // word (IndexOutOfRangeException), a bad number or an unknown key name.
            try { Run(line); }
            catch (Exception e) { Console.WriteLine($"error: {e.Message}"); }
        }
        return 0;
    }

    private static void Run(string line)
    {
        // Words are split on spaces with empty entries dropped. rest is everything after the
        // command word with its inner spacing kept, for music and tree, whose arguments may hold
        // spaces.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        string target = Target(words);
        // given leaves out a trailing target word so that Count never parses it. For "give Syringe
        // boss", words has 3, given is 2 and Count(2, 1) gives 1; for "give Syringe 3 boss", given
        // is 3 and the count is 3.
        int given = target == null ? words.Length : words.Length - 1;
        int Count(int index, int otherwise) => given > index ? int.Parse(words[index]) : otherwise;
        switch (words[0])
        {
            case "frames": Host.RunFrames(Count(1, 1)); break;
            // The key name parses as a KeyCode ignoring case, so "key f8" works; one frame then
            // runs before the next command.
            case "key": Host.Press(Enum.Parse<KeyCode>(words[1], true)); Host.RunFrame(); break;
            case "set": Set(words[1], words[2]); break;
            case "give": GameHost.GiveItem(words[1], Count(2, 1), target); break;
            case "equip": GameHost.Equip(words[1]); break;
            // Word 2 is the stack count and word 3 the seconds, and both are optional. "buff Slow
            // 2 5 boss" gives given 4, count 2 and 5 seconds on the boss, while "buff Slow" gives
            // one stack and 0 seconds.
            case "buff": GameHost.Buff(words[1], Count(2, 1), given > 3 ? float.Parse(words[3]) : 0f, target); break;
            case "damage": GameHost.Damage(float.Parse(words[1]), target); break;
            case "heal": GameHost.Heal(float.Parse(words[1]), target); break;
            case "use": if (!GameHost.Use(words[1])) Console.WriteLine($"error: {words[1]} is not ready"); break;
            case "survivor": GameHost.Survivor(words[1]); break;
            case "swap": GameHost.Swap(); break;
            case "money": GameHost.Money(uint.Parse(words[1])); break;
            case "lunar": GameHost.Lunar(uint.Parse(words[1])); break;
            case "karma": GameHost.Karma(int.Parse(words[1])); break;
            case "artifact": GameHost.EnableArtifact(words[1]); break;
            case "screen": Host.SetScreenSize(int.Parse(words[1]), int.Parse(words[2])); break;
            case "ally": GameHost.AddAlly(words[1], Count(2, 1)); break;
            case "boss": GameHost.StartBoss(words[1]); break;
            case "countdown": GameHost.Countdown(words[1], float.Parse(words[2])); break;
            case "charge": GameHost.Charge(float.Parse(words[1])); break;
            case "objective": GameHost.Objective(words[1], words.Length > 2 ? words[2] : null); break;
            case "scoreboard": GameHost.ToggleScoreboard(); break;
            case "pause": GameHost.TogglePause(); break;
            case "chat": GameHost.ToggleChat(); break;
            case "dialog": GameHost.OpenDialog(); break;
            case "hover": if (!GameHost.Hover(words[1])) Console.WriteLine($"error: {words[1]} is not in the item bar or the equipment slot"); break;
            case "player": GameHost.AddPlayer(words[1], words.Skip(2).ToArray()); break;
            case "point": GameHost.PointAtScoreboard(int.Parse(words[1]), words.Length > 2 ? words[2] : null); break;
            case "click": GameHost.ClickScoreboard(int.Parse(words[1]), words[2]); break;
            case "picker": GameHost.OpenPicker(words.Skip(1).ToArray()); break;
            case "scrapper": GameHost.OpenScrapper(); break;
            case "look": GameHost.Look(words[1]); break;
            case "pickup": GameHost.Pickup(words[1]); break;
            case "music": Music(rest); break;
            case "tree": Console.Write(Tree(rest)); break;
            default: Console.WriteLine($"error: unknown command {words[0]}"); break;
        }
    }

    // The word naming whom give, buff, damage and heal act on (boss, ally) comes last; without it they act on the player.
    private static string Target(string[] words) => words.Length > 2 && words[^1] is "boss" or "ally" ? words[^1] : null;

    // As the options page does: the entry's value is set, which raises its SettingChanged and saves the file.
    private static void Set(string name, string value)
    {
        // The name splits at its first dot into section and key, so "Section.Key" is section
        // Section and key Key. A name with no dot, or with no matching entry, throws, and Main
        // prints that as an error.
        int dot = name.IndexOf('.');
        var config = Chainloader.PluginInfos[SevenUIPlugin.PluginGUID].Instance.Config;
        config[name.Substring(0, dot), name.Substring(dot + 1)].SetSerializedValue(value);
    }

    private static void Music(string track)
    {
        if (!Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.MusicDisplay"))
        {
            Console.WriteLine("error: music needs Music Display (--with musicdisplay)");
            return;
        }
        // Text before a bar is the track, and text after it is the second argument to Play (empty
        // when there is no bar). "music" with nothing after it stops playback.
        string[] parts = track.Split('|');
        if (parts[0].Trim().Length == 0) MusicDisplay.MusicDisplayPlugin.Stop();
        else MusicDisplay.MusicDisplayPlugin.Play(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "");
    }

    private static void PrintOptionsPage()
    {
        if (!RiskOfOptions.ModSettingsManager.Pages.TryGetValue(SevenUIPlugin.PluginGUID, out var page)) return;
        Console.WriteLine($"Options page {page.Name}: {page.Description}");
        if (page.Icon) Console.WriteLine($"  icon {page.Icon.rect.width}x{page.Icon.rect.height}");
        foreach (var option in page.Options)
            Console.WriteLine($"  {option.Entry.Definition.Section}.{option.Entry.Definition.Key} = {option.Entry.GetSerializedValue()}");
    }

    // The objects under a path of the HUD's root (or of a named screen), one a line, with the look of each graphic and text,
    // and what scrolls and clips.
    private static string Tree(string path)
    {
        string[] parts = path.Split('/', 2);
        Transform top = GameHost.Screen(parts[0]);
        // When the first part names a screen, it is dropped and the rest of the path is looked up
        // under that screen. Otherwise the whole path is looked up under the hud screen, so "tree"
        // alone lists the whole HUD.
        if (top) path = parts.Length > 1 ? parts[1] : "";
        else top = GameHost.Screen("hud");
        Transform start = path.Length == 0 ? top : top ? top.Find(path) : null;
        if (!start) return $"error: no object at {path}\n";
        var output = new StringBuilder();
        Describe(start, 0, output);
        return output.ToString();
    }

    private static void Describe(Transform node, int depth, StringBuilder output)
    {
        output.Append(' ', depth * 2).Append(node.name);
        if (!node.gameObject.activeSelf) output.Append(" (inactive)");
        // The is var place pattern always matches; it only names OnScreen's result, so every
        // RectTransform prints its size and screen position.
        if (node is RectTransform rect && OnScreen(rect) is var place)
            output.Append($" [{rect.rect.width:0.#}x{rect.rect.height:0.#} at {place.x:0.#},{place.y:0.#}]");
        if (node.GetComponent<ScrollRect>() is ScrollRect scroll) output.Append($" ScrollRect content {(scroll.content ? scroll.content.name : "none")}");
        if (node.GetComponent<RectMask2D>() is RectMask2D mask && mask.enabled) output.Append(" RectMask2D clips");
        // The search starts at the parent, so a node's own mask clips its children but not the
        // node itself. Only the nearest mask above is tested.
        RectMask2D clip = node.parent ? node.parent.GetComponentInParent<RectMask2D>() : null;
        if (clip && clip.enabled && node is RectTransform inner && !Within(inner, clip.rectTransform)) output.Append(" (clipped)");
        foreach (Graphic graphic in node.GetComponents<Graphic>())
        {
            output.Append($" {graphic.GetType().Name} #{Hex(graphic.color)}");
            if (graphic is Image image && image.sprite) output.Append($" sprite {image.sprite.name}");
            if (graphic is RawImage raw && raw.texture) output.Append($" texture {raw.texture.name}");
            if (graphic is TMP_Text text) output.Append($" \"{text.text?.Replace("\n", "\\n")}\" {(text.font ? text.font.name : "no font")} {text.fontSize:0.#}");
            if (!graphic.enabled) output.Append(" (off)");
        }
        output.AppendLine();
        // Enumerating a Transform yields every direct child, inactive ones too, so the walk covers
        // the whole subtree depth first.
        foreach (Transform child in node) Describe(child, depth + 1, output);
    }

    // Whether the rect lies inside the clip's rect on screen; one reaching past it is drawn only in part, or not at all.
    private static bool Within(RectTransform rect, RectTransform clip)
    {
        Rect inner = OnScreen(rect), outer = OnScreen(clip);
        // A hundredth of a pixel of slack keeps float rounding at shared edges from marking a rect
        // that fits exactly.
        return inner.xMin >= outer.xMin - 0.01f && inner.yMin >= outer.yMin - 0.01f
            && inner.xMax <= outer.xMax + 0.01f && inner.yMax <= outer.yMax + 0.01f;
    }

    // Where the rect lies on the screen, in pixels from its lower left: the HUD's canvases are overlays, drawn without a camera.
    private static Rect OnScreen(RectTransform rect)
    {
        var corners = new Vector3[4];
        // GetWorldCorners fills lower left, upper left, upper right and lower right, so corners 0
        // and 2 give the minimum and maximum.
        rect.GetWorldCorners(corners);
        return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
    }

    /// <summary>
    /// The Color converts to Color32, so each channel prints as two hex digits in RGBA order;
    /// opaque white, for example, is FFFFFFFF.
    /// </summary>
    private static string Hex(Color32 color) => $"{color.r:X2}{color.g:X2}{color.b:X2}{color.a:X2}";
}
