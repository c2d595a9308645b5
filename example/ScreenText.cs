// What the screen would show, as text: the hex map with fog of war, the side panels, the tile info and
// the open dialogs with their buttons. Reads the scene's objects; decides nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BeastBreaker.Expedition;
using Galnefen;
using Galnefen.Localization;
using BeastBreaker.DebugTools;
using BeastBreaker.Dialogue;
using BeastBreaker.Resources;
using BeastBreaker.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BeastBreaker.Example
{
    public static class ScreenText
    {
        /// <summary>
        /// Maps each object type to one character, matching the letters in Legend. A type missing
        /// here prints as '?' (see Letter), so a new RegionObjectType needs an entry both here and
        /// in Legend.
        /// </summary>
        static readonly Dictionary<RegionObjectType, char> letters = new Dictionary<RegionObjectType, char>
        {
            [RegionObjectType.Beast] = 'B', [RegionObjectType.CorruptionPool] = 'P', [RegionObjectType.Settlement] = 'S',
            [RegionObjectType.Tower] = 'T', [RegionObjectType.Obstacle] = 'O', [RegionObjectType.Obstacle2] = 'Q',
            [RegionObjectType.Material1] = '1', [RegionObjectType.Material2] = '2', [RegionObjectType.Material3] = '3',
            [RegionObjectType.Lure] = 'L', [RegionObjectType.Tracks] = 't', [RegionObjectType.Clue] = 'C',
            [RegionObjectType.Character] = 'H', [RegionObjectType.Pit] = 'p', [RegionObjectType.SpawnSite] = 'x',
        };

        /// <summary>
        /// Describes the three-character cells that Cell writes and Map lays out. It is kept in
        /// step with letters and Cell by hand.
        /// </summary>
        public const string Legend =
            "map: each cell [party][object][fog]: '@' party; '~' unexplored; ' X ' visible with object X ('.' empty);\n" +
            "     '(X)' explored but in fog, X = object last seen there. B beast, S settlement, P pool, T tower, O/Q obstacle,\n" +
            "     1-3 materials, L lure, t tracks, C clue, H character, x spawn site, p pit. Rows: s = const; q grows to the left.";

        /// <summary>
        /// No object gives '.', and an object whose type has no letter gives '?', so an empty cell
        /// and an unmapped object stay distinguishable.
        /// </summary>
        static char Letter(RegionObject o) => o == null ? '.' : letters.TryGetValue(o.type, out var l) ? l : '?';

        /// <summary>
        /// Draws the hex region as text, one row per s from -n to n, where n = region.size. Each
        /// row holds the cells with cube coordinates (q, -q-s, s) whose three coordinates all lie
        /// in [-n, n], and each row ends in '\n'.
        /// </summary>
        public static string Map(RegionViewController rvc)
        {
            var region = rvc.region;
            if (region == null) return "(no region yet)";
            var sb = new StringBuilder();
            int n = region.size;
            for (int s = -n; s <= n; s++)
            {
                // World x grows with y - x, so in one row (fixed s) q decreases from left to right.
                var row = new StringBuilder(new string(' ', 8 * n + 4));
                // These bounds keep all three coordinates in range. With n = 2 and s = 1, q runs
                // -2..1 (four cells, because q = 2 would make the middle coordinate -3). With s =
                // -2, q runs 0..2 (three cells), and the middle row s = 0 has 2n+1 cells.
                int qMax = Math.Min(n, n - s), qMin = Math.Max(-n, -n - s);
                for (int q = qMin; q <= qMax; q++)
                {
                    var cell = region.GetCell(new Vector3Int(q, -q - s, s));
                    // This works out to column 4n - 4q - 2s, so neighbours in a row sit four
                    // characters apart (three for the cell, one gap) and each row shifts by two
                    // per step of s, which gives the hex stagger. For n = 1 and s = 0, the cells q
                    // = 1, 0, -1 land at columns 0, 4 and 8. The largest column anywhere is 8n, so
                    // a row 8n + 4 wide always has room for a three-character cell.
                    int col = ((-q - s) - q + 2 * n) * 2;
                    // Removing and inserting exactly three characters keeps the row at its fixed
                    // width so later columns stay aligned, which is why Cell must always return
                    // three characters.
                    row.Remove(col, 3).Insert(col, Cell(rvc, cell));
                }
                // The prefix names the row and its q range in screen order (qMax on the left, qMin
                // on the right). TrimEnd drops the unused padding on the right.
                sb.Append($"s={s,3} q={qMax,2}..{qMin,-3}|").Append(row.ToString().TrimEnd()).Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>
        /// The cell is the party mark or a space, then a letter, then the fog mark. A visible cell
        /// shows its current object. A cell seen before but now fogged shows the remembered object
        /// in parentheses, with '@' replacing the opening one when the party stands there. A cell
        /// never seen shows '~'. isVisible is tested first, so a visible cell never shows the
        /// remembered object.
        /// </summary>
        static string Cell(RegionViewController rvc, RegionCell cell)
        {
            bool party = cell.coords == rvc.avatarCoords;
            char first = party ? '@' : ' ';
            if (cell.isVisible) return $"{first}{Letter(cell.regionObject)} ";
            if (cell.wasVisible) return party ? $"@{Letter(cell.lastVisibleObj)})" : $"({Letter(cell.lastVisibleObj)})";
            return $"{first}~ ";
        }

        /// <summary>
        /// Formats cube coordinates as "(x,y,z)"; in Map's terms that is (q, r, s).
        /// </summary>
        static string C(Vector3Int v) => $"({v.x},{v.y},{v.z})";

        /// <summary>The objects shown on the map (visible ones and what fogged cells remember), with coordinates.</summary>
        public static string Objects(RegionViewController rvc)
        {
            var region = rvc.region;
            if (region == null) return "";
            var seen = region.allCells
                .Select(c => (c, o: c.isVisible ? c.regionObject : c.wasVisible ? c.lastVisibleObj : null))
                .Where(x => x.o != null)
                .Select(x => $"{Letter(x.o)}{C(x.c.coords)}{(x.c.isVisible ? "" : "?")}");
            return "seen: " + string.Join(" ", seen) + $"\nparty at {C(rvc.avatarCoords)}";
        }

        /// <summary>
        /// A missing text, or one inactive itself or through a parent, gives "", so hidden labels
        /// drop out instead of showing old text.
        /// </summary>
        static string T(TextView t) => t == null || !t.gameObject.activeInHierarchy ? "" : t.text ?? "";

        /// <summary>
        /// Reads the named member through Get; anything that is not a TextView comes out as "".
        /// </summary>
        static string Label(Component c, string field) => T(c.Get(field) as TextView);

        static string Res(ResourceView v) => v == null ? "" : v.text ?? "";

        /// <summary>
        /// Returns "(no slot)" when the slot view is inactive. It returns "-" when the named data
        /// is empty, and Unity's == also counts a destroyed object as empty. Otherwise it returns
        /// the data's displayName when that is a string, else the object's name.
        /// </summary>
        static string Item(Component view, string field)
        {
            if (!view.gameObject.activeInHierarchy) return "(no slot)";
            var data = view.Get(field) as Object;
            return data == null ? "-" : (data.Get("displayName") as string ?? data.name);
        }

        /// <summary>The side panels as their views show them.</summary>
        public static string Panels(RegionViewController rvc)
        {
            var sb = new StringBuilder();
            var sv = rvc.statsView;
            // The stats line waits for a region, as the map does.
            if (rvc.region != null)
            {
                var icon = sv.materialIcon.sprite;
                sb.Append($"stats: materials {Res(sv.materialView)}{(icon != null ? $" ({icon.name})" : "")} | essence {Item(sv.essenceView, "essenceData")}" +
                    $" | consumables [{string.Join(", ", sv.consumableViews.Select(v => Item(v, "consumableData")))}]" +
                    $" | recon {rvc.stats.recon} | crystals {rvc.stats.crystals}\n");
            }
            var traits = rvc.beastStatsView;
            // The beast line is written whenever stats are set, even when its CanvasGroup has
            // faded the panel to alpha 0; the note in the text marks that case.
            if (traits.stats != null)
            {
                string V(string field) => Res(traits.Get(field) as ResourceView);
                // A view with no element prints "-".
                var element = traits.Get<BeastBreaker.Beasts.BeastElementView>("elementView").element;
                sb.Append($"beast{(traits.GetComponent<CanvasGroup>()?.alpha == 0 ? " (panel faded out)" : "")}: {Label(traits, "nameLabel")} | element {element?.displayName ?? "-"} | level {V("lvlView")} aggro {V("ramView")}" +
                    $" strength {V("atkView")} defense {V("grwView")}" + Trait(traits, "strengthView", "strength") + Trait(traits, "weaknessView", "weakness") + "\n");
            }
            // Each pool view under the tracking pools controller adds its label and its icon's
            // sprite name; there is no pools line when there are no views.
            var poolViews = rvc.trackingCorruptionPoolsViewController.GetComponentsInChildren<TrackingCorruptionPoolView>().ToList();
            if (poolViews.Count > 0)
                sb.Append("pools: " + string.Join(" | ", poolViews.Select(v =>
                    $"{Label(v, "label")} [{v.Get<Image>("icon").sprite?.name}]")) + "\n");
            var tile = rvc.tileInfoView;
            var tileName = Label(tile, "nameLabel");
            // An inactive name label reads as "", so this line appears only while the view shows a
            // name.
            if (tileName != "") sb.Append($"tile info: {tileName} - {Label(tile, "descriptionLabel")}\n");
            var site = rvc.ritualLocationViewController.Get("ritualCell") as RegionCell;
            // Each direction indicator is mapped back to the map cell under its position, and
            // indicators that fall on no cell are dropped.
            var arrows = rvc.ritualLocationViewController.GetComponentsInChildren<RitualLocationDirectionIndicator>()
                .Select(a => rvc.view.GetCellAtPoint(a.transform.position)).Where(c => c != null).Select(c => C(c.coords)).ToList();
            if (site != null || arrows.Count > 0)
                sb.Append($"ritual site: {(site == null ? "-" : C(site.coords))} (hidden until stood on){(arrows.Count > 0 ? " | arrows on " + string.Join(" ", arrows) : "")}\n");
            // This and the lookups below search the whole scene, not only under rvc, so overlays
            // created elsewhere are reported too. Unity's FindObjectsOfType returns only active
            // objects.
            var tooltips = Object.FindObjectsOfType<ShowTooltipWhenSelected>().Where(x => !string.IsNullOrEmpty(x.tooltip)).Select(x => x.tooltip).ToList();
            if (tooltips.Count > 0) sb.Append("tooltip: " + string.Join(" / ", tooltips) + "\n");
            // Only an overlay that currently has a line is shown.
            foreach (var overlay in Object.FindObjectsOfType<DialogueOverlayController>().Where(x => x.currentLine != null))
                sb.Append($"dialogue: {overlay.currentLine}   (confirm to go on)\n");
            foreach (var prompt in Object.FindObjectsOfType<BeastBreaker.Shared.Tutorial.TutorialPrompt>())
                sb.Append($"tutorial prompt: {prompt.name}\n");
            foreach (var view in Object.FindObjectsOfType<FoundClueView>())
                sb.Append($"clue found: {view.shownText}   (confirm to go on)\n");
            foreach (var view in Object.FindObjectsOfType<InspectEquipmentController>())
                sb.Append($"inspecting: {view.shownText}   (confirm or cancel to close)\n");
            foreach (var view in Object.FindObjectsOfType<DebugToolViewController>().Where(x => x.isValuePopupOpen))
                sb.Append("value popup open: type VALUE\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns "" when the trait view is missing or hidden, so the beast line lists only the
        /// traits on screen.
        /// </summary>
        static string Trait(TrackingBeastTraitsView traits, string field, string name)
        {
            var view = traits.Get(field) as TrackingBeastTraitView;
            if (view == null || !view.gameObject.activeInHierarchy) return "";
            return $" | {name}: {Label(view, "label")}";
        }

        /// <summary>
        /// Joins the non-empty texts under root, skipping those inside a ToggleButton, since
        /// Buttons prints those with their button.
        /// </summary>
        static string Texts(Component root) => string.Join(" / ", root.GetComponentsInChildren<TextView>()
            .Where(t => !(t.GetComponentInParent<ToggleButton>())).Select(t => t.text).Where(x => x != ""));

        /// <summary>
        /// True when the GameObject in the named member is active, its parents included.
        /// </summary>
        static bool On(Component c, string field) => c.Get<GameObject>(field).activeInHierarchy;

        /// <summary>The open dialogs and menus: their texts (buttons are listed below them).</summary>
        public static string Dialogs(RegionViewController rvc)
        {
            var sb = new StringBuilder();
            foreach (var view in Object.FindObjectsOfType<OpenCloseView>())
                sb.Append($"open: {view.name}: {Texts(view)}\n");
            var recipes = rvc.recipesViewController;
            if (recipes.gameObject.activeInHierarchy)
            {
                // Only the warning and prompt objects that are active are named; when none is,
                // DefaultIfEmpty prints "-".
                var prompts = new[] { "costWarning", "settlementWarning", "inventoryFullWarning", "craftPrompt" }.Where(x => On(recipes, x));
                sb.Append($"open: crafting menu{(recipes.isReady ? "" : " (opening)")}: {Texts(recipes.Get<Component>("detailsView"))}" +
                    $" | prompt: {string.Join(", ", prompts.DefaultIfEmpty("-"))}\n  recipes: ");
                // Only recipe views that have data are listed, and a recipe whose toggle button is
                // not usable is marked "(can't craft)".
                sb.Append(string.Join("  ", recipes.GetComponentsInChildren<TrackingRecipeView>().Where(v => v.data != null).Select(v =>
                    $"[{(v.data as Object).Get("displayName")} cost {Res(v.Get<ResourceView>("materialCost"))}{(v.Get<ToggleButton>("toggleButton").isUsable ? "" : " (can't craft)")}]")));
                sb.Append('\n');
            }
            var companions = rvc.companions.view;
            // The Length check keeps an empty promptObjects array from throwing, and only the
            // first prompt object decides whether the prompt counts as open.
            if (companions.promptObjects.Length > 0 && companions.promptObjects[0].activeInHierarchy)
                sb.Append($"companion prompt: {companions.promptHeaderStringEvent.text} - {companions.promptFieldStringEvent.text} (click a cell or cancel)\n");
            // Only the first pause menu found is reported.
            var pause = Object.FindObjectsOfType<PauseMenu>().FirstOrDefault();
            if (pause != null) sb.Append($"open: pause menu{(pause.warnOnQuit ? $" (quit warning: {pause.unsavedAlertContent})" : "")}\n");
            return sb.ToString();
        }

        /// <summary>Open dialogs and menus with their visible buttons (name, label, usable).</summary>
        public static string Buttons(SceneSetup scene)
        {
            // Recipes are listed with the crafting menu; buttons inside another button are part of it.
            var groups = scene.ActiveButtons()
                .Where(b => !b.GetComponent<TrackingRecipeView>() && !(b.transform.parent && b.transform.parent.GetComponentInParent<ToggleButton>()))
                .GroupBy(b => Owner(b));
            var sb = new StringBuilder();
            foreach (var g in groups)
                sb.Append($"{g.Key}: ").Append(string.Join("  ", g.Select(ButtonText))).Append('\n');
            return sb.ToString();
        }

        /// <summary>
        /// Buttons under the same top-level object share one key and therefore one line in Buttons.
        /// The parent names are matched exactly, and the loop also stops at the scene root.
        /// </summary>
        static string Owner(ToggleButton b)
        {
            // The top-level view under the canvas (or the root of an instantiated overlay).
            var t = b.transform;
            while (t.parent != null && t.parent.name != "Canvas" && t.parent.name != "Tracking") t = t.parent;
            return SceneSetup.Clean(t.name);
        }

        /// <summary>
        /// Formats one button as "[*name: label (unusable) +inner]". The '*' appears when the
        /// button is selected, the label is the first non-empty text anywhere under it, and
        /// "(unusable)" appears when it is not usable. For example, a selected, usable button named
        /// Craft whose text reads Make prints as "[*Craft: Make]", if Clean leaves the name
        /// unchanged.
        /// </summary>
        static string ButtonText(ToggleButton b)
        {
            var label = b.GetComponentsInChildren<TextView>().Select(t => t.text).FirstOrDefault(x => !string.IsNullOrEmpty(x));
            // Buttons inside this one (a companion's speech bubble) are shown with it.
            var inner = b.GetComponentsInChildren<ToggleButton>().Where(x => x != b && x.gameObject.activeInHierarchy).Select(x => " +" + SceneSetup.Clean(x.gameObject.name));
            return $"[{(b.isSelected ? "*" : "")}{SceneSetup.Clean(b.gameObject.name)}{(label != null ? ": " + label : "")}{(b.isUsable ? "" : " (unusable)")}{string.Concat(inner)}]";
        }

        /// <summary>
        /// Joins all the sections for one frame. Objects ends without a newline, hence the "\n"
        /// after it. With no region, Map gives "(no region yet)" and Objects gives "", so that text
        /// stands alone on its line.
        /// </summary>
        public static string All(SceneSetup scene)
        {
            var rvc = scene.rvc;
            return $"--- frame {EngineHost.frameCount} ---\n{Map(rvc)}{Objects(rvc)}\n{Panels(rvc)}{Dialogs(rvc)}{Buttons(scene)}";
        }
    }
}
