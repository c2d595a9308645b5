// The tracking scene as Unity's scene file would hold it, built in code, plus the host's devices:
// the scene transitioner's hand-off, the pointer, buttons, input actions and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.Data.Equipment;
using BeastBreaker.DebugTools;
using BeastBreaker.Expedition;
using BeastBreaker.Save;
using BeastBreaker.UI.WeaponSelection;
using Galnefen;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace BeastBreaker.Example
{
    /// <summary>
    /// Holds the built scene and is the only route by which commands reach it. Every device method
    /// ends by stepping frames, either one frame or until Settle finds the scene quiet.
    /// </summary>
    public class SceneSetup
    {
        // Content keys of the universal prefabs and scene assets (src/Content).
        public static string beastPrefabKey = "prefab/beast", lurePrefabKey = "prefab/lure", cluePrefabKey = "prefab/clue",
            characterPrefabKey = "prefab/character", clueFindViewKey = "ui/found-clue", dialogueOverlayKey = "ui/dialogue-overlay",
            debugPanelKey = "ui/debug-panel", arcaneEssenceKey = "essence/arcane";
        /// <summary>
        /// Used when no beast key is given, and always for the beast of the clue expedition that
        /// SetUpAvatar offers.
        /// </summary>
        public static string defaultBeastKey = "beast/mossback";

        public GameObject persistentRoot, root;
        public Camera camera;
        public WorldCamera worldCamera;
        public RegionViewController rvc;
        public TestSetup testSetup;
        public ExpeditionDebugTools debugTools;
        public InputAction debugKey;
        public ExpeditionData expedition;

        /// <summary>
        /// Maps a component type to the scene's instance of it. Make writes into it, and Wiring
        /// receives it when filling references, so a later Make of the same type replaces the
        /// earlier entry.
        /// </summary>
        readonly Dictionary<Type, object> shared = new Dictionary<Type, object>();

        static GameObject NewSceneObject(string name, Transform parent)
        {
            var go = new GameObject(name);
            // SetParent with worldPositionStays false keeps the local position and scale as
            // created. A null parent leaves the object at the hierarchy root.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject NewPrefabObject(string name, Transform parent)
        {
            var go = EngineHost.CreatePrefabObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Unlike Make, this does not itself write the component into shared. It hands the object,
        /// shared and NewSceneObject to Wiring.Add and casts the result.
        /// </summary>
        T Add<T>(GameObject go) where T : Component => (T)Wiring.Add(go, typeof(T), shared, NewSceneObject);

        /// <summary>A new scene object under parent with component T, registered as the scene's T.</summary>
        T Make<T>(string name, Transform parent, bool register = true) where T : Component
        {
            var c = go(name, parent).AddComponent<T>();
            // register is false for pools and button groups, so these do not become the shared
            // instance that other components' references are filled with.
            if (register) shared[typeof(T)] = c;
            return c;
        }

        /// <summary>
        /// A short alias for NewSceneObject, used throughout the building code.
        /// </summary>
        static GameObject go(string name, Transform parent) => NewSceneObject(name, parent);

        /// <summary>A prefab asset (no lifecycle) holding T, its fields filled like a scene object's.</summary>
        T Prefab<T>(string name) where T : Component => (T)Wiring.Add(NewPrefabObject(name, null), typeof(T), shared, NewPrefabObject);

        // ========================================
        // Loading content (the Addressables stand-in completes on later frames)
        // ========================================

        /// <summary>A short name ("forest") stands for the key under its kind's folder ("biome/forest").</summary>
        public static string Key(string kind, string key) => key == null || key.Contains('/') ? key : $"{kind}/{key}";

        /// <summary>
        /// Steps up to 300 frames waiting for the load to complete. It throws ArgumentException
        /// when the load has not finished or yields null, and Main reports that exception as a bad
        /// key.
        /// </summary>
        public static T Load<T>(string key)
        {
            var handle = Addressables.LoadAssetAsync<T>(key);
            EngineHost.RunUntil(() => handle.IsDone, 300);
            if (!handle.IsDone || handle.Result == null) throw new ArgumentException($"no {typeof(T).Name} with key \"{key}\" in the content");
            return handle.Result;
        }

        // ========================================
        // Building
        // ========================================

        /// <summary>
        /// Builds the persistent singletons and the tracking scene. With testSetup the scene holds the
        /// TestSetup button component (companions, equipment, beast and biome from the content keys).
        /// </summary>
        public static SceneSetup Build(TestSetupKeys testSetupKeys = null)
        {
            // Persistent objects come first. The tracking scene reads the Camera and WorldCamera
            // that BuildPersistent registers in shared, and needs the game state NewGame has set
            // up.
            var s = new SceneSetup();
            s.BuildPersistent();
            s.BuildTracking(testSetupKeys);
            return s;
        }

        void BuildPersistent()
        {
            persistentRoot = go("Persistent", null);
            // The root stays inactive while components are added, so under Unity's rules their
            // Awake runs only once everything exists, when the root is activated further down.
            persistentRoot.SetActive(false);
            var p = persistentRoot.transform;
            // These build what they miss themselves (BBToolbox: transitioner and pause menu; WorldCamera: shaker).
            go("GlobalGameData", p).AddComponent<GlobalGameData>();
            go("BBToolbox", p).AddComponent<BBToolbox>();
            go("SoundController", p).AddComponent<SoundController>();
            go("AssetManager", p).AddComponent<AssetManager>();
            go("SaveSystem", p).AddComponent<SaveSystem>();
            var camObject = go("WorldCamera", p);
            camera = camObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.transform.position = new Vector3(0, 0, -10);
            camObject.tag = "MainCamera";
            shared[typeof(Camera)] = camera;
            worldCamera = camObject.AddComponent<WorldCamera>();
            worldCamera.camera = camera;
            shared[typeof(WorldCamera)] = worldCamera;
            persistentRoot.SetActive(true);
            // NewGame runs after activation, and always before SetUpAvatar or StartRegion write to
            // avatarData.
            GlobalGameData.I.NewGame();
        }

        void BuildTracking(TestSetupKeys testKeys)
        {
            root = go("Tracking", null);
            // Inactive for the same reason as the persistent root, until the final SetActive(true)
            // once every reference is set.
            root.SetActive(false);
            var r = root.transform;

            // The controller comes first so that views reading RegionViewController.I in Awake find it.
            rvc = Make<RegionViewController>("RegionViewController", r);
            var cursor = Make<GamepadCursor>("GamepadCursor", r);
            var party = Make<TrackingParty>("TrackingParty", r);
            var statTracker = Make<TrackingStatTracker>("TrackingStatTracker", r);
            var dialogue = Make<TrackingDialogueTriggers>("TrackingDialogueTriggers", r);

            // Canvas: a full-screen rect holding the playfield and the panels.
            var canvas = go("Canvas", r);
            canvas.AddComponent<Canvas>().worldCamera = camera;
            var canvasRect = canvas.AddComponent<RectTransform>();
            // The canvas and playfield both take the full screen size, so the screen points
            // CellScreenPoint computes fall inside the playfield.
            SetRect(canvasRect, Screen.width, Screen.height);
            var playfield = go("Playfield", canvas.transform).AddComponent<RectTransform>();
            SetRect(playfield, Screen.width, Screen.height);
            var c = canvas.transform;

            var view = Make<RegionView>("RegionView", r);
            view.playfield = playfield;
            view.canvasTransform = canvasRect;
            view.worldCamera = worldCamera;
            // The cell pool is not registered, so it does not become the PrefabPool that other
            // views' references are filled with.
            view.cellPool = Make<PrefabPool>("Cells", view.transform, false);
            view.stampInfo = new StampInfo();

            var equipmentMenu = Make<TrackingEquipmentMenuController>("EquipmentMenu", c);
            var inspect = equipmentMenu.inspectPrefab = Prefab<BeastBreaker.UI.InspectEquipmentController>("InspectEquipment");
            // Reparents the close button that wiring created for the inspect prefab under the
            // prefab's button group, so the group contains it like its other buttons.
            inspect.Get<ToggleButton>("closeButton").transform.SetParent(inspect.Get<ToggleButtonGroup>("buttonGroup").transform, false);
            var equipmentView = equipmentMenu.view = Make<TrackingEquipmentMenuView>("EquipmentMenuView", equipmentMenu.transform);
            var equipmentGroup = equipmentView.buttonGroup = Make<ToggleButtonGroup>("equipmentButtons", equipmentView.transform, false);
            equipmentView.equipGrid = Add<EquipGridView>(go("equipGrid", equipmentGroup.transform));
            equipmentView.equipGrid.weaponPool = go("weaponPool", equipmentView.equipGrid.transform).AddComponent<PrefabPool>();
            var weaponPrefab = Prefab<WeaponView>("weapon");
            // Each pooled weapon view gets a ToggleButton, so weapons can be found and pressed by
            // name.
            weaponPrefab.gameObject.AddComponent<ToggleButton>();
            equipmentView.equipGrid.weaponPool.prefab = weaponPrefab;
            equipmentView.armorView = Add<ArmorView>(go("armorView", equipmentGroup.transform));
            equipmentView.armorView.gameObject.AddComponent<ToggleButton>();
            equipmentView.closeButton = Add<ToggleButton>(go("closeButton", equipmentGroup.transform));
            equipmentMenu.uiCamera = camera;
            var stats = Make<RegionStatsView>("RegionStatsView", c);
            stats.buttonGroup = stats.gameObject.AddComponent<ToggleButtonGroup>(); // the panel's buttons sit under its group
            // Three consumable slots, named consumable1 to consumable3, each wired like a scene
            // object.
            stats.consumableViews = Enumerable.Range(0, 3)
                .Select(i => Add<TrackingConsumableView>(go("consumable" + (i + 1), stats.transform))).ToArray();

            var traits = Make<TrackingBeastTraitsView>("BeastTraitsView", c);
            traits.buttonGroup = traits.gameObject.AddComponent<ToggleButtonGroup>();
            // Set assigns the named member and returns the same object, so the assignments chain.
            traits.Set("unknownElement", Asset<BeastElement>("Unknown Element", x => x.displayName = "?"))
                .Set("tauntTooltip", Tooltip("Taunt", "Stronger when taunted."))
                .Set("stunTooltip", Tooltip("Stun", "Reacts to being stunned."))
                .Set("scarTooltip", Tooltip("Scar", "Reacts to scars."))
                .Set("drainTooltip", Tooltip("Drain", "Reacts to draining."));
            // The strength and weakness views share these strings. "{0}" is where the revealed
            // trait text goes.
            foreach (var slot in new[] { "strengthView", "weaknessView" })
                traits.Set(slot, Add<TrackingBeastTraitView>(go(slot, traits.transform))
                    .Set("unknownString", "Unknown").Set("revealedString", "{0}")
                    .Set("unknownTooltip", Tooltip("Unknown", "Gain recon next to the beast to learn this.")));
            var pools = Make<TrackingCorruptionPoolsViewController>("CorruptionPoolsView", c);
            // Its alpha is one of the values Settle watches, so a fade keeps the scene unsettled
            // until it ends.
            pools.gameObject.AddComponent<CanvasGroup>(); // faded by the first tutorial
            var poolsGroup = go("pool", pools.transform);
            var poolPool = poolsGroup.AddComponent<PrefabPool>();
            var poolPrefab = Prefab<TrackingCorruptionPoolView>("CorruptionPool");
            TrackingCorruptionPoolView.BuffData Buff(RegionStats.BeastBuffType type, string name) => new TrackingCorruptionPoolView.BuffData
            {
                type = type,
                unabsorbedTooltip = Tooltip(name, $"If the beast absorbs this pool: {name}."),
                absorbedTooltip = Tooltip(name + " (absorbed)", $"The beast absorbed this pool: {name}."),
            };
            // The unknown entry reuses the Strength type. The five known entries cover Strength,
            // Defense, Level, Speed and Aggro, each with an absorbed and an unabsorbed tooltip.
            poolPrefab.Set("unknownBuffData", Buff(RegionStats.BeastBuffType.Strength, "Unknown"))
                .Set("buffData", new[] { Buff(RegionStats.BeastBuffType.Strength, "Strength +3"), Buff(RegionStats.BeastBuffType.Defense, "Defense +3"),
                    Buff(RegionStats.BeastBuffType.Level, "Level +3"), Buff(RegionStats.BeastBuffType.Speed, "Speed +1"), Buff(RegionStats.BeastBuffType.Aggro, "Aggro -1") })
                .Set("iconSpriteUnknown", new Sprite { name = "buff-unknown" });
            poolPool.prefab = poolPrefab;
            pools.Set("pool", poolPool);

            var highlight = go("TileHighlight", r);
            var tileInfo = Make<TrackingTileInfoView>("TileInfoView", c);
            tileInfo.Set("unknownTitle", "Unknown").Set("unknownDescription", "You haven't seen this tile yet.")
                .Set("emptyTitle", "Empty").Set("emptyDescription", "Nothing was here when you last saw it.");

            var choice = Make<RegionChoiceController>("RegionChoice", c);
            choice.view = Make<RegionChoiceView>("RegionChoiceView", choice.transform);
            var choiceGroup = Make<ToggleButtonGroup>("choiceButtons", choice.view.transform, false);
            choice.view.toggleButtonGroup = choiceGroup;
            // Each choice gets a holder object and, inside it, a button named like "sneakButton".
            // The button name is what press matches.
            foreach (var name in new[] { "avoid", "sneak", "ambush", "notYet" })
            {
                var holder = go(name + "Choice", choiceGroup.transform);
                choice.view.Set(name + "Choice", holder);
                choice.view.Set(name + "Button", Add<ToggleButton>(go(name + "Button", holder.transform)));
            }

            var companionsController = Make<CompanionViewController>("Companions", c);
            companionsController.region = rvc;
            var companionView = Make<CompanionView>("CompanionView", companionsController.transform);
            var companionGroup = Make<ToggleButtonGroup>("companionButtons", companionView.transform, false);
            // The view and its controller share the one button group.
            companionView.toggleButtonGroup = companionsController.toggleButtonGroup = companionGroup;
            companionView.buttonPool = companionGroup.gameObject.AddComponent<PrefabPool>();
            companionView.buttonPool.prefab = Prefab<CompanionButtonView>("companion");
            var prompt = go("prompt", companionView.transform);
            companionView.promptHeaderStringEvent = Add<TextView>(go("promptHeaderStringEvent", prompt.transform));
            companionView.promptFieldStringEvent = Add<TextView>(go("promptFieldStringEvent", prompt.transform));
            companionView.cancelButton = Add<ToggleButton>(go("cancelButton", companionGroup.transform));
            companionView.choiceObjects = new[] { go("choose", companionView.transform) };
            companionView.promptObjects = new[] { prompt, companionView.cancelButton.gameObject };
            // The prompt and the cancel button start hidden. Only the choose object is shown at
            // first.
            foreach (var promptObject in companionView.promptObjects) promptObject.SetActive(false);

            var lose = Make<TrackingLoseController>("TrackingLose", c);
            lose.view = Make<TrackingLoseView>("TrackingLoseView", lose.transform);
            var loseGroup = Make<ToggleButtonGroup>("loseButtons", lose.view.transform, false);
            lose.view.Set("toggleButtonGroup", loseGroup).Set("returnHomeButton", Add<ToggleButton>(go("returnHomeButton", loseGroup.transform)));
            // "{0}" receives the settlement's location in the losing text.
            lose.view.Set("settlementText", Add<TextView>(go("settlementText", lose.view.transform))).Get<TextView>("settlementText").localizedString = "The beast has destroyed the settlement at {0}.";

            var ritual = Make<RitualLocationViewController>("RitualLocation", c);
            var indicators = go("directionIndicatorPool", ritual.transform).AddComponent<PrefabPool>();
            indicators.prefab = Prefab<RitualLocationDirectionIndicator>("DirectionIndicator");
            // The essence is loaded while building, so a missing key throws out of Build.
            ritual.Set("directionIndicatorPool", indicators).Set("arcaneEssence", Load<EssenceData>(arcaneEssenceKey));

            var recipes = Make<TrackingRecipesViewController>("Recipes", c);
            var recipeGroup = Make<ToggleButtonGroup>("recipeButtons", recipes.transform, false);
            recipes.Set("toggleButtonGroup", recipeGroup);
            // Reads the four child components by name, so it must run after wiring has filled
            // them: on the prefab first, then on the divining rod view.
            TrackingRecipeView WithContents(TrackingRecipeView v) => v.Set("contents", new[] { "materialIcon", "materialCost", "consumableView", "essenceView" }
                .Select(x => v.Get<Component>(x).gameObject).ToArray());
            var recipePrefab = WithContents(Prefab<TrackingRecipeView>("recipe"));
            recipes.Set("diviningRodView", WithContents(Add<TrackingRecipeView>(go("diviningRodView", recipes.transform))));
            // Both pools instantiate the same recipe prefab. Their copies are named
            // "recipe(Clone)", which Clean turns back into "recipe".
            foreach (var poolName in new[] { "essenceViewPool", "consumableViewPool" })
            {
                var pool = go(poolName, recipeGroup.transform).AddComponent<PrefabPool>();
                pool.prefab = recipePrefab;
                recipes.Set(poolName, pool);
            }
            recipes.Set("craftButton", Add<ToggleButton>(go("craftButton", recipes.transform)))
                .Set("backButton", Add<ToggleButton>(go("backButton", recipes.transform)))
                .Set("disableGroups", new[] { stats.gameObject.AddComponent<CanvasGroup>(), traits.gameObject.AddComponent<CanvasGroup>() });

            var menu = Make<TrackingMenuController>("TrackingMenu", c);
            menu.view = Add<TrackingMenuView>(menu.gameObject);

            var shadow = Make<TrackingMapShadow>("TrackingMapShadow", r);
            shadow.Set("mainCamera", camera).Set("shadowCamera", go("ShadowCamera", shadow.transform).AddComponent<Camera>());

            // The controller's references.
            rvc.regionCamera = camera;
            rvc.cursor = cursor;
            rvc.statTracker = statTracker;
            rvc.view = view;
            rvc.statsView = stats;
            rvc.beastStatsView = traits;
            rvc.trackingCorruptionPoolsViewController = pools;
            rvc.tileHighlight = highlight;
            rvc.tileInfoView = tileInfo;
            rvc.choice = choice;
            rvc.companions = companionsController;
            rvc.gameOverView = lose;
            rvc.ritualLocationViewController = ritual;
            rvc.recipesViewController = recipes;
            rvc.dialogueController = dialogue;
            rvc.party = party;
            // Prefabs are referenced by the content keys declared at the top of the class and
            // loaded through Addressables when used.
            rvc.beastPrefab = new AssetReferenceGameObject(beastPrefabKey);
            rvc.lurePrefab = new AssetReferenceGameObject(lurePrefabKey);
            rvc.cluePrefab = new AssetReferenceGameObject(cluePrefabKey);
            rvc.characterPrefab = new AssetReferenceGameObject(characterPrefabKey);
            rvc.clueFindView = new AssetReferenceGameObject(clueFindViewKey);
            rvc.discoverBeastStat = "event:/Tracking/DiscoverStat";
            rvc.discoverBeastStrength = "event:/Tracking/DiscoverStrength";
            rvc.discoverBeastWeakness = "event:/Tracking/DiscoverWeakness";
            foreach (var buff in new[] { "Speed", "Level", "Aggro", "Strength", "Defense" })
                rvc.Set("beastBuff" + buff, new Sprite { name = "buff-" + buff.ToLowerInvariant() });
            dialogue.Set("controller", rvc).Set("dialogueOverlay", new AssetReferenceGameObject(dialogueOverlayKey));

            // The party's skipper with its animator, and the default formation.
            party.skipper = Add<TrackingCharacter>(go("Skipper", party.transform));
            party.skipper.gameObject.AddComponent<Animator>();
            party.skipper.animator = party.skipper.GetComponent<Animator>();
            party.defaultFormation = Add<PartyFormation>(go("DefaultFormation", party.transform));
            party.defaultFormation.skipperPoint = new Vector2(0, 4);
            // Three party points, two to the sides and one behind, match the limit of three
            // companions that Main enforces.
            party.defaultFormation.partyPoints = new[] { new Vector2(-12, -6), new Vector2(12, -6), new Vector2(0, -14) };

            // Debug tools: the debug key the host fires and the panel prefab.
            debugTools = Make<ExpeditionDebugTools>("ExpeditionDebugTools", r);
            // Not bound to any device. Debug() fires it through Trigger.
            debugKey = new InputAction("Debug/Toggle");
            debugTools.Set("debugKey", debugKey).Set("viewControllerPrefab", Load<DebugToolViewController>(debugPanelKey));

            if (testKeys != null)
            {
                // Exists only with --test-setup. Every key is loaded here, so a bad key throws
                // ArgumentException out of Build.
                testSetup = Make<TestSetup>("TestSetup", r);
                testSetup.Set("regionViewController", rvc)
                    .Set("companions", testKeys.companions.Select(k => Load<CompanionData>(Key("companion", k))).ToArray())
                    .Set("armor", Load<ArmorSetData>(Key("armor", testKeys.armor)))
                    .Set("weapons", testKeys.weapons.Select(k => Load<Weapon>(Key("weapon", k))).ToArray())
                    .Set("beastIdentity", Load<BeastIdentity>(Key("beast", testKeys.beast)))
                    .Set("biomeData", Load<BiomeData>(Key("biome", testKeys.biome)))
                    .Set("overrideSeed", testKeys.location ?? "")
                    .Set("forceBeastConditions", testKeys.conditions);
            }

            // Everything else the views name: a child per missing reference, as in the scene file.
            foreach (var component in shared.Values.OfType<Component>().Where(x => x.transform.IsChildOf(r)).ToList())
                Wiring.Fill(component, shared, NewSceneObject);

            // Views that open and close start closed, as saved in the scene.
            foreach (var closed in new OpenCloseView[] { choice.view, lose.view, equipmentMenu.view }) closed.gameObject.SetActive(false);

            root.SetActive(true);
        }


        /// <summary>A data asset the scene file would reference (tooltips, the unknown element).</summary>
        static T Asset<T>(string name, Action<T> init) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            init(asset);
            return asset;
        }

        static TooltipData Tooltip(string title, string description) =>
            Asset<TooltipData>(title, x => x.details = new TooltipDetail { title = title, description = description });

        /// <summary>
        /// Sets only the size. Anchors and position stay as the RectTransform was created.
        /// </summary>
        static void SetRect(RectTransform rt, float w, float h) => rt.sizeDelta = new Vector2(w, h);

        // ========================================
        // Starting a region (the scene transitioner's hand-off)
        // ========================================

        /// <summary>
        /// The player's save as earlier scenes leave it: selected companions, equipped weapons and armor,
        /// unlocked beast conditions, and optionally an expedition on offer that needs clues from biomeKey.
        /// </summary>
        public void SetUpAvatar(IEnumerable<string> companionKeys, IEnumerable<string> weaponKeys = null, string armorKey = null,
            bool unlockedConditions = false, string clueQuestKey = null, string biomeKey = null)
        {
            var avatar = GlobalGameData.I.avatarData;
            avatar.unlockedConditions = unlockedConditions;
            // Companions are appended, so calling this twice lists them twice. Null key lists mean
            // nothing is added.
            avatar.selectedCompanions.AddRange((companionKeys ?? new string[0]).Select(k => Load<CompanionData>(Key("companion", k))));
            foreach (var weapon in (weaponKeys ?? new string[0]).Select(k => Load<Weapon>(Key("weapon", k))))
                avatar.equipment.EquipWeapon(weapon, 0);
            if (armorKey != null) avatar.equipment.EquipArmor(Load<ArmorSetData>(Key("armor", armorKey)));
            if (clueQuestKey != null)
            {
                // Main always passes a biome key, so the clue biome is also the expedition's own
                // biome.
                var biome = Load<BiomeData>(Key("biome", biomeKey));
                avatar.availableExpeditions.Add(new ExpeditionData
                {
                    quest = Load<QuestData>(Key("quest", clueQuestKey)), clueBiome = biome, biome = biome, locationName = biome.locationNames.Last(),
                    beast = new BeastData(Load<BeastIdentity>(defaultBeastKey), biome.maxBeastLevel),
                });
            }
        }

        /// <summary>
        /// Builds the expedition the previous scene would hand over and gives the scene's receivers the
        /// scene data, as the scene transitioner does after loading the tracking scene.
        /// </summary>
        public ExpeditionData StartRegion(string biomeKey, string locationName = null, string questKey = null, string beastKey = null, bool settle = true)
        {
            // Adds the biome to the avatar's current biomes only when it is not there yet, so
            // repeated starts do not duplicate it.
            var biome = Load<BiomeData>(Key("biome", biomeKey));
            var avatar = GlobalGameData.I.avatarData;
            if (!avatar.currentBiomes.Contains(biome)) avatar.currentBiomes.Add(biome);
            expedition = new ExpeditionData
            {
                biome = biome,
                beast = new BeastData(Load<BeastIdentity>(Key("beast", beastKey) ?? defaultBeastKey), biome.maxBeastLevel),
                locationName = locationName ?? biome.locationNames.First(),
                quest = questKey == null ? null : Load<QuestData>(Key("quest", questKey)),
            };
            GlobalGameData.I.selectedExpedition = expedition;
            // The metadata marks the hand-off as coming from the settlement scene.
            var data = new SceneData(expedition, new SceneTransitioner.SceneTransitionMetadata { from = SceneID.SettlementMain });
            // The TestSetup component receives the data before the controller, when it exists.
            if (testSetup != null) testSetup.OnReceivedData(data);
            rvc.OnReceivedData(data);
            if (settle) Settle();
            return expedition;
        }

        /// <summary>
        /// Both read members of the controller by name through Get. Settle also watches them.
        /// </summary>
        public bool hasStarted => rvc.Get<bool>("hasStarted");
        public bool isResolving => rvc.Get<bool>("isResolving");

        // ========================================
        // Devices
        // ========================================

        /// <summary>Screen position of a cell's view through the region camera; null when off the map.</summary>
        public Vector2? CellScreenPoint(Vector3Int coords)
        {
            // A null region or a missing cell both give null, which Click and Hover report as off
            // the map.
            var cell = rvc.region?.GetCell(coords);
            if (cell == null) return null;
            var cellView = rvc.view.GetViewForCell(cell);
            if (cellView == null) return null;
            // The z component, the depth, is dropped. Only the screen x and y reach the pointer.
            return (Vector2)rvc.regionCamera.WorldToScreenPoint(cellView.transform.position);
        }

        /// <summary>Moves the pointer over a cell (the tile info follows on the next frame).</summary>
        public bool Hover(Vector3Int coords)
        {
            var point = CellScreenPoint(coords);
            if (point == null) return false;
            GalnefenInput.I.SetPointer(point);
            // Hover steps a single frame, which is enough for the tile info and does not wait for
            // the scene to settle.
            EngineHost.Step();
            return true;
        }

        /// <summary>Points at a cell and presses the interact action, as a mouse click would.</summary>
        public bool Click(Vector3Int coords, bool settle = true)
        {
            var point = CellScreenPoint(coords);
            if (point == null) return false;
            GalnefenInput.I.SetPointer(point);
            // A click is the pointer move followed by the Tracking/Interact action, pressed after
            // the pointer is in place.
            GalnefenInput.I.Press("Tracking/Interact");
            if (settle) Settle(); else EngineHost.Step();
            return true;
        }

        /// <summary>Active toggle buttons in the scene, in hierarchy order.</summary>
        public List<ToggleButton> ActiveButtons() =>
            Object.FindObjectsOfType<ToggleButton>().Where(b => b.gameObject.activeInHierarchy).ToList();

        /// <summary>
        /// Clicks the active button whose object is called name (or whose label reads name); the n-th one
        /// when several match. Returns false when there is none.
        /// </summary>
        public bool Press(string name, int index = 1, bool settle = true)
        {
            var matches = ActiveButtons().Where(b => Matches(b, name)).ToList();
            // The index is 1-based. Zero, a negative index or one beyond the matches returns false
            // without stepping any frame.
            if (matches.Count < index || index < 1) return false;
            matches[index - 1].Click();
            if (settle) Settle(); else EngineHost.Step();
            return true;
        }

        /// <summary>Selects (hovers) a button, as moving the focus or the mouse onto it would.</summary>
        public bool Select(string name, int index = 1)
        {
            var matches = ActiveButtons().Where(b => Matches(b, name)).ToList();
            if (matches.Count < index || index < 1) return false;
            matches[index - 1].Select();
            Settle();
            return true;
        }

        /// <summary>
        /// A button matches by its object name with "(Clone)" removed, by the text of any TextView
        /// beneath it, or, for a recipe view, by its data's displayName. All three comparisons
        /// ignore case.
        /// </summary>
        public static bool Matches(ToggleButton b, string name) =>
            string.Equals(Clean(b.gameObject.name), name, StringComparison.OrdinalIgnoreCase) ||
            b.GetComponentsInChildren<TextView>().Any(t => string.Equals(t.text, name, StringComparison.OrdinalIgnoreCase)) ||
            b.GetComponent<TrackingRecipeView>()?.data is Object recipe && string.Equals(recipe.Get("displayName") as string, name, StringComparison.OrdinalIgnoreCase);

        public static string Clean(string objectName) => objectName.Replace("(Clone)", "");

        /// <summary>Clicks an immediate-mode GUI button (only the TestSetup component draws one).</summary>
        public bool PressGui(string label)
        {
            // Only the exact label "Test Setup", and only when the TestSetup component was built.
            // Any other label returns false.
            if (label != "Test Setup" || testSetup == null) return false;
            GUI.Click(label);
            Settle();
            return true;
        }

        /// <summary>Types a value into the open value popup of the debug panel; returns a message when there is none.</summary>
        public string Type(string text)
        {
            // The first debug panel with an open value popup receives the text.
            var panel = Object.FindObjectsOfType<DebugToolViewController>().FirstOrDefault(x => x.isValuePopupOpen);
            if (panel == null) return "no value popup is open";
            panel.SubmitValue(text);
            Settle();
            return null;
        }

        public void Action(string path, bool settle = true)
        {
            GalnefenInput.I.Press(path);
            if (settle) Settle(); else EngineHost.Step();
        }

        public void Debug()
        {
            debugKey.Trigger();
            Settle();
        }

        public void Confirm() { GalnefenInput.I.PressConfirm(); Settle(); }
        public void Cancel() { GalnefenInput.I.PressCancel(); Settle(); }

        // ========================================
        // Frames
        // ========================================

        /// <summary>
        /// Steps frames until the work started has ended: nothing moves, no click is resolving and the
        /// map, stamps and buttons have stayed the same for quietFrames frames (or maxFrames passed).
        /// </summary>
        public bool Settle(int quietFrames = 40, int maxFrames = 6000)
        {
            // With the defaults, a fingerprint that changes at frame 10 and then holds still makes
            // Settle return true at frame 50, after 40 equal frames. It returns false only when
            // 6000 frames pass without that.
            string last = null;
            int quiet = 0, frames = 0;
            while (quiet < quietFrames && frames < maxFrames)
            {
                EngineHost.Step();
                frames++;
                var now = Fingerprint();
                // The first frame never counts as quiet, because last starts as null.
                quiet = now == last ? quiet + 1 : 0;
                last = now;
            }
            return quiet >= quietFrames;
        }

        string Fingerprint()
        {
            // Time scale, the stamp history count and the visible button count are taken before
            // the controller check, so "gone" ignores them.
            var parts = new List<object> { Time.timeScale, VoStampManager.I.history.Count, ActiveButtons().Count };
            if (rvc == null) return "gone";
            parts.Add(isResolving); parts.Add(hasStarted); parts.Add(rvc.endCondition);
            // Movement of the party and of each character keeps the scene unsettled until they
            // stop.
            parts.Add(rvc.party.transform.position);
            // Fading panels (the first tutorial fades the beast's panel in) and the dialogue lines shown.
            foreach (var group in Object.FindObjectsOfType<CanvasGroup>()) parts.Add(group.alpha);
            foreach (var overlay in Object.FindObjectsOfType<BeastBreaker.Dialogue.DialogueOverlayController>()) parts.Add(overlay.currentLine);
            foreach (var character in rvc.party.GetComponentsInChildren<TrackingCharacter>()) parts.Add(character.transform.position);
            if (rvc.region != null)
            {
                foreach (var cell in rvc.region.allCells)
                    parts.Add(cell.isVisible ? 1 : cell.wasVisible ? 2 : 3);
                // The object type per cell is recorded, with an empty entry for an empty cell, so
                // spawning or removing any object counts as a change.
                parts.Add(string.Join(",", rvc.region.allCells.Select(x => x.regionObject == null ? "" : x.regionObject.type.ToString())));
            }
            return string.Join("|", parts);
        }
    }

    /// <summary>Content keys for the scene's TestSetup component.</summary>
    public class TestSetupKeys
    {
        /// <summary>
        /// location may stay null, which TestSetup receives as an empty seed override.
        /// </summary>
        public string biome, beast, armor, location;
        public string[] companions = new string[0], weapons = new string[0];
        public bool conditions;
    }
}
