// The start: builds the tracking scene, hands it an expedition as the previous scene would, then reads
// commands on standard input that stand for the mouse, the buttons and the keys, and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BeastBreaker.Expedition;
using UnityEngine;

namespace BeastBreaker.Example
{
    /// <summary>
    /// Main parses the options, builds the scene and then runs a read–run–print loop. The loop ends
    /// on end of input, on quit, or once the scene transitioner fires.
    /// </summary>
    public static class Program
    {
        const string Usage =
            "usage: dotnet run --project example -- [biome] [location] [quest] [--beast KEY] [--companions K1,K2,K3] [--conditions]\n" +
            "                                      [--clues QUEST] [--test-setup]\n" +
            "  biome, quest, beast and companions are content keys (src/Content; \"forest\" = \"biome/forest\"); location is a\n" +
            "  location name (the map seed). Defaults: forest, its first location, no quest, companions granny,alchemilla,poppy.\n" +
            "  --conditions: beast conditions unlocked; --clues QUEST: an expedition needing clues from this biome is on offer;\n" +
            "  --test-setup: no region is started: the scene's TestSetup button does it (press Test Setup).";

        const string Help =
            "commands:\n" +
            "  click q r s      click the cell at cube coordinates (q,r,s) (q+r+s = 0)\n" +
            "  hover q r s      move the pointer over a cell (tile info)\n" +
            "  press NAME [n]   press the visible button called NAME (object name or label; n-th if several),\n" +
            "                   or a GUI button with that label (e.g. press Test Setup)\n" +
            "  select NAME [n]  select/hover a button (e.g. a recipe) without pressing it\n" +
            "  action PATH      fire an input action, e.g. action UI/Menu, action UI/Inspect\n" +
            "  debug            press the debug key (opens/closes the debug panel)\n" +
            "  confirm | cancel press the confirm / cancel button\n" +
            "  type VALUE       type a value into the open value popup\n" +
            "  ritual           spawn the ritual site (RegionViewController.SpawnRitualLocation)\n" +
            "  wait N           let N frames pass\n" +
            "  map              print the screen again (coords: print each row's coordinates)\n" +
            "  help | quit";

        /// <summary>
        /// Both are written only by the onTransition handler registered in Main. A non-null
        /// targetScene ends the command loop, and handedOver is printed one item at a time through
        /// Describe.
        /// </summary>
        static SceneID? targetScene;
        static object[] handedOver;

        /// <summary>
        /// Returns 1 when an option or a content key is wrong, and 0 for help, quit, end of input
        /// or a scene transition.
        /// </summary>
        public static int Main(string[] args)
        {
            var positional = new List<string>();
            string beast = null;
            string[] companions = { "granny", "alchemilla", "poppy" };
            bool testSetup = false, conditions = false;
            string clues = null;
            for (int i = 0; i < args.Length; i++)
            {
                // An option that takes a value consumes the next argument only when there is one.
                // A trailing "--beast" with nothing after it falls through to the "--" check and
                // is reported as an unknown option.
                if (args[i] == "--beast" && i + 1 < args.Length) beast = args[++i];
                else if (args[i] == "--companions" && i + 1 < args.Length) companions = args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                else if (args[i] == "--test-setup") testSetup = true;
                else if (args[i] == "--conditions") conditions = true;
                else if (args[i] == "--clues" && i + 1 < args.Length) clues = args[++i];
                else if (args[i] == "-h" || args[i] == "--help") { Console.WriteLine(Usage + "\n" + Help); return 0; }
                else if (args[i].StartsWith("--")) { Console.WriteLine($"unknown option {args[i]}\n{Usage}"); return 1; }
                else positional.Add(args[i]);
            }
            // The party's formation has places for three companions.
            if (companions.Length > 3) { Console.WriteLine($"--companions takes at most three keys\n{Usage}"); return 1; }
            // The positional arguments come in the order biome, location, quest. Any beyond the
            // third are ignored.
            string biome = positional.ElementAtOrDefault(0) ?? "forest";
            // An empty location argument becomes null, so StartRegion falls back to the biome's
            // first location. For example, `forest "" QUEST` starts at the first location with
            // that quest.
            string location = positional.ElementAtOrDefault(1) is { Length: > 0 } l ? l : null;
            string quest = positional.ElementAtOrDefault(2);

            // The handler is registered before the scene is built, so a transition fired during
            // setup is also captured.
            SceneTransitioner.onTransition += (scene, data) => { targetScene = scene; handedOver = data.data; };

            SceneSetup scene;
            try
            {
                // With --test-setup, companions, armor, weapons, beast and biome go to the
                // TestSetup component. The avatar then receives none of them in the next line, and
                // the region starts only when Test Setup is pressed.
                scene = SceneSetup.Build(testSetup ? new TestSetupKeys { biome = biome, beast = beast ?? SceneSetup.defaultBeastKey, location = location, companions = companions, conditions = conditions, armor = "leather", weapons = new[] { "sword", "bow" } } : null);
                scene.SetUpAvatar(testSetup ? null : companions, testSetup ? null : new[] { "sword", "bow" }, testSetup ? null : "leather", conditions, clues, biome);
                // In test-setup mode no region is started. The frames are still settled so the
                // first screen shows the scene at rest.
                if (!testSetup) scene.StartRegion(biome, location, quest, beast);
                else scene.Settle();
            }
            catch (ArgumentException e)
            {
                // Load throws ArgumentException for a key missing from the content, so a misspelt
                // biome, beast or companion ends here with the usage text.
                Console.WriteLine(e.Message + "\n" + Usage);
                return 1;
            }

            Console.WriteLine(Help + "\n" + ScreenText.Legend);
            Console.Write(ScreenText.All(scene));
            while (targetScene == null)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null) break;
                // Echoing the command when input is piped keeps the printed transcript readable,
                // with each command shown before its screen.
                if (Console.IsInputRedirected) Console.WriteLine(line);
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit" || words[0] == "exit") return 0;
                try
                {
                    // Only the command word is lowercased. Arguments keep their case, because type
                    // passes its value through unchanged.
                    var answer = Run(scene, words[0].ToLowerInvariant(), words.Skip(1).ToArray());
                    // A non-null answer is an error or information text, printed in place of the
                    // screen.
                    if (answer != null) { Console.WriteLine(answer); continue; }
                }
                catch (Exception e)
                {
                    // A failing command does not end the session. The error is printed and the
                    // screen is still redrawn below it.
                    Console.WriteLine($"[error] {e.GetType().Name}: {e.Message}");
                }
                // Once a transition has fired, the final screen is skipped and only the hand-off
                // is printed.
                if (targetScene == null) Console.Write(ScreenText.All(scene));
            }
            if (targetScene != null)
            {
                Console.WriteLine($"=== scene transition -> {targetScene} ===");
                foreach (var item in handedOver ?? new object[0]) Console.WriteLine(Describe(item));
            }
            return 0;
        }

        /// <summary>Runs one command; returns a message instead of a screen when the command is wrong.</summary>
        static string Run(SceneSetup scene, string command, string[] a)
        {
            // Returns null when the command ran, so the caller prints the screen. Any string
            // returned is shown instead of the screen.
            switch (command)
            {
                case "help": return Help + "\n" + ScreenText.Legend;
                case "click":
                case "hover":
                    if (a.Length != 3 || !int.TryParse(a[0], out var q) || !int.TryParse(a[1], out var r) || !int.TryParse(a[2], out var s))
                        return $"usage: {command} q r s (three whole numbers)";
                    // Cube coordinates must sum to zero. For example, 1 2 -3 is accepted and 1 1 1
                    // is refused.
                    if (q + r + s != 0) return $"({q},{r},{s}) is not a cube coordinate: q + r + s must be 0";
                    var coords = new Vector3Int(q, r, s);
                    // The region is null until a region starts, which in --test-setup mode happens
                    // only after Test Setup is pressed.
                    if (scene.rvc.region == null) return "the region is not generated yet";
                    bool ok = command == "click" ? scene.Click(coords) : scene.Hover(coords);
                    // Click and Hover return false when the coordinates have no cell in the
                    // region, or the cell has no view.
                    return ok ? null : $"({q},{r},{s}) is off the map (size {scene.rvc.region.size})";
                case "press":
                case "select":
                    if (a.Length == 0) return $"usage: {command} NAME [n]";
                    int index = 1;
                    var name = string.Join(" ", a);
                    // A trailing number counts as the 1-based index only when there are other
                    // words. "press craftButton 2" presses the second craftButton, while "press 2"
                    // looks for a button named "2".
                    if (a.Length > 1 && int.TryParse(a[^1], out var n)) { index = n; name = string.Join(" ", a[..^1]); }
                    // Unlike press, select has no fallback to the immediate-mode GUI button.
                    if (command == "select") return scene.Select(name, index) ? null : $"no visible button \"{name}\"{(index > 1 ? $" #{index}" : "")}";
                    if (scene.Press(name, index)) return null;
                    // The GUI button is tried only after no toggle button matched the name.
                    if (scene.PressGui(name)) return null;
                    // On failure, the message lists the distinct names of the visible buttons with
                    // "(Clone)" removed, so pooled copies appear once.
                    return $"no visible button \"{name}\"{(index > 1 ? $" #{index}" : "")}; visible: " +
                        string.Join(", ", scene.ActiveButtons().Select(b => SceneSetup.Clean(b.gameObject.name)).Distinct());
                case "action":
                    if (a.Length != 1) return "usage: action PATH (e.g. UI/Menu)";
                    scene.Action(a[0]);
                    return null;
                case "debug": scene.Debug(); return null;
                case "confirm": scene.Confirm(); return null;
                case "cancel": scene.Cancel(); return null;
                case "type":
                    if (a.Length != 1) return "usage: type VALUE";
                    return scene.Type(a[0]);
                case "ritual":
                    if (scene.rvc.region == null) return "the region is not generated yet";
                    scene.rvc.SpawnRitualLocation();
                    scene.Settle();
                    return null;
                case "wait":
                    if (a.Length != 1 || !int.TryParse(a[0], out var frames) || frames < 0) return "usage: wait N (a whole number of frames)";
                    EngineHost.Step(frames);
                    return null;
                case "map":
                    // A plain "map", or "map" with any other argument, returns null and so just
                    // redraws the screen.
                    if (a.Length == 1 && a[0] == "coords") return Coords(scene.rvc);
                    return null;
                default: return $"unknown command \"{command}\"; type help";
            }
        }

        /// <summary>
        /// For each s from -n to n, q covers every value that keeps q, r = -q-s and s within [-n,
        /// n], printed from the highest q down. For n = 1 and s = 1 this gives (0,-1,1) (-1,0,1).
        /// </summary>
        static string Coords(RegionViewController rvc)
        {
            if (rvc.region == null) return "(no region yet)";
            int n = rvc.region.size;
            return string.Join("\n", Enumerable.Range(-n, 2 * n + 1).Select(s =>
                $"s={s,3}: " + string.Join(" ", Enumerable.Range(Math.Max(-n, -n - s), Math.Min(n, n - s) - Math.Max(-n, -n - s) + 1)
                    .Reverse().Select(q => $"({q},{-q - s},{s})"))));
        }

        /// <summary>One line per public field or property of the handed-over data.</summary>
        static string Describe(object item)
        {
            // Public instance fields come first, then public properties without index parameters.
            // Each is printed on its own indented line.
            if (item == null) return "null";
            var t = item.GetType();
            var members = t.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => (f.Name, v: f.GetValue(item)))
                .Concat(t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
                    .Select(p => (p.Name, v: p.GetValue(item))));
            return t.Name + ":\n" + string.Join("\n", members.Select(m => $"  {m.Name} = {Value(m.v)}"));
        }

        /// <summary>
        /// Strings are matched before IEnumerable because a string is itself enumerable. Unity
        /// objects print their name, or "null" once destroyed, through Unity's overloaded ==.
        /// Classes that keep object's ToString are expanded field by field, recursively. Structs
        /// and classes with their own ToString use it.
        /// </summary>
        static string Value(object v) => v switch
        {
            null => "null",
            string s => $"\"{s}\"",
            UnityEngine.Object o => o == null ? "null" : o.name,
            System.Collections.IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Value)) + "]",
            _ when v.GetType().IsClass && v.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType == typeof(object) =>
                "{" + string.Join(", ", v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => $"{f.Name} {Value(f.GetValue(v))}")) + "}",
            _ => v.ToString(),
        };
    }
}
