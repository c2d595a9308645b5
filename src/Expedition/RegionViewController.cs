/*
 * Runs the tracking phase of an expedition: it builds a generated hex region holding the beast,
 * corruption pools, an optional clue or rescue character and the party, then turns pointer or
 * gamepad clicks into moves across it. OnReceivedData starts the chain by autosaving, starting
 * audio and calling Generate. Generate sets hasStarted only once the region, the decks and the
 * party are ready, and Update does nothing before that. Each move runs through GotoCoords, which
 * fires the leave and enter callbacks, updates cell visibility, lets the beast react and grants
 * recon by drawing beast traits from revealDeck. Once SetEndCondition has recorded a result, the
 * end of the current GotoCoords calls CompleteRegion, which starts the battle scene, returns to
 * the settlement or shows the loss view.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Galnefen;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.Dialogue;
using BeastBreaker.Save;
using BeastBreaker.Resources;
using BeastBreaker.RegionObjects;
using BeastBreaker.Beasts;
using BeastBreaker.Shared.Tutorial;
using BeastBreaker.UI;
using DG.Tweening;
using Expedition;
using UnityAsync;
using UnityEngine.AddressableAssets;

using Task = System.Threading.Tasks.Task;

namespace BeastBreaker.Expedition {
    public class RegionViewController : VoSingleton<RegionViewController>, ISceneDataReceiver {
        // ========================================
        // Public
        // ========================================

        public AsyncCallback<Region, Vector3Int>                onClickCoords;
        /// <summary>
        /// When onClickCoords is set it replaces the default click handling in UpdateControls
        /// entirely. preMoveValidation runs before either path; a false result drops the click, and
        /// a null delegate counts as true.
        /// </summary>
        public Func<Region, Vector3Int, bool>                   preMoveValidation;
        /// <summary>
        /// Its allStats are copied into the TrackingData handed to the battle scene in
        /// CompleteRegion.
        /// </summary>
        public TrackingStatTracker                              statTracker;

        public Camera                                           regionCamera;
        public GamepadCursor                                    cursor;

        /// <summary>
        /// FMOD event paths played by PerformRecon, one for each kind of trait reveal.
        /// </summary>
        [Header("Sounds")]

        [FMODUnity.EventRef]
        public string discoverBeastWeakness;
        [FMODUnity.EventRef]
        public string discoverBeastStrength;
        [FMODUnity.EventRef]
        public string discoverBeastStat;

        /// <summary>
        /// Scene references used by Generate and UpdateControls. Generate fills the stats and beast
        /// views, and UpdateControls drives tileHighlight and tileInfoView.
        /// </summary>
        [Header("Views")]

        public RegionView                                   view;
        public RegionStatsView                              statsView;
        public TrackingBeastTraitsView                      beastStatsView;
        public TrackingCorruptionPoolsViewController        trackingCorruptionPoolsViewController;
        public GameObject                                   tileHighlight;
        public TrackingTileInfoView                         tileInfoView;
        public AssetReferenceGameObject                     clueFindView;

        /// <summary>
        /// Sub-controllers that Generate and the clue and rescue handlers call into.
        /// </summary>
        [Header("View Controllers")]
        public RegionChoiceController                       choice;
        public CompanionViewController                      companions;
        public TrackingLoseController                       gameOverView;
        public RitualLocationViewController                 ritualLocationViewController;
        public TrackingRecipesViewController                recipesViewController;
        public TrackingDialogueTriggers                     dialogueController;
        public TrackingParty                                party;

        /// <summary>
        /// Icons returned by GetBeastBuffSprite, one for each buff type it handles.
        /// </summary>
        [Header("Beast Buff Icons")]

        public Sprite                                       beastBuffSpeed;
        public Sprite                                       beastBuffLevel;
        public Sprite                                       beastBuffAggro;
        public Sprite                                       beastBuffStrength;
        public Sprite                                       beastBuffDefense;

        /// <summary>
        /// Loaded in Generate alongside the biome's own objects; each one ends up in objectPrefabs
        /// under its RegionObject type.
        /// </summary>
        [Header("Universal Objects")]

        public AssetReferenceGameObject beastPrefab;
        public AssetReferenceGameObject lurePrefab;
        public AssetReferenceGameObject cluePrefab;
        public AssetReferenceGameObject characterPrefab;

        /// <summary>
        /// Awaited hooks. GotoCoords awaits the cell hooks on every move, Generate fires onStarted,
        /// CompleteRegion fires onFailed on a loss, and PerformRecon fires onBeastTraitRevealed.
        /// </summary>
        public AsyncCallback                                onAvatarEnterCell = new AsyncCallback();
        public AsyncCallback                                onAvatarLeaveCell = new AsyncCallback();
        public AsyncCallback                                onStarted         = new AsyncCallback();
        public AsyncCallback                                onFailed          = new AsyncCallback();
        public AsyncCallback<RevealDetail>                  onBeastTraitRevealed = new AsyncCallback<RevealDetail>();

        /// <summary>
        /// Tints for floating Stamp text; only beastTraitRevealedColor is used in this class.
        /// </summary>
        [Header("Stamp Colors")]

        public Color beastTraitRevealedColor = Color.yellow;
        public Color companionAbilityColor   = Color.yellow;
        public Color crytalLearnedBonusColor = Color.yellow;
        public Color gainedMaterialsColor    = Color.yellow;

        // ========================================
        // Generation
        // ========================================

        private int               maxGenerationAttempts = 100;
        /// <summary>
        /// Index of the clue spawned this run, taken from the target expedition's cluesFound before
        /// it is incremented. It stays -1 when no clue was generated, and that value is copied into
        /// TrackingData.
        /// </summary>
        private int               clueIndex             = -1;

        /// <summary>
        /// Async void, so callers cannot await it or catch its exceptions. Completion is signalled
        /// by hasStarted and onStarted. A failed layout restarts the method with numAttempts + 1
        /// without awaiting it. At maxGenerationAttempts (100) it throws RegionGenerationException.
        /// </summary>
        private async void Generate(int numAttempts = 0) {
            if (numAttempts >= maxGenerationAttempts) {
                throw new RegionGenerationException($"Could not generate region after {numAttempts} attempts");
            }

            // Rebuilt on every attempt. OnPrefabLoaded adds entries with Dictionary.Add, so two
            // loaded prefabs of the same non-None type would throw. The first loaded asset that
            // has no RegionObject but does have a RegionCellView becomes the cell prefab.
            objectPrefabs = new Dictionary<RegionObjectType, RegionObject>();
            RegionCellView cellPrefab = null;

            void OnPrefabLoaded(GameObject asset) {
                if (asset.TryGetComponent(out RegionObject obj)) {
                    if (obj.type != RegionObjectType.None) {
                        objectPrefabs.Add(obj.type, obj);
                    }
                }
                else if (cellPrefab == null) {
                    asset.TryGetComponent<RegionCellView>(out cellPrefab);
                }
            }

            AssetManager.I.Load<GameObject>(lurePrefab, OnPrefabLoaded, AssetGroup.Tracking, "lure tracking prefab");
            AssetManager.I.Load<GameObject>(beastPrefab, OnPrefabLoaded, AssetGroup.Tracking, "beast tracking prefab");
            AssetManager.I.Load<GameObject>(cluePrefab, OnPrefabLoaded, AssetGroup.Tracking, "clue tracking prefab");
            AssetManager.I.Load<GameObject>(characterPrefab, OnPrefabLoaded, AssetGroup.Tracking, "character tracking prefab");

            // The loads above take a callback and are not awaited here; WaitUntilLoaded below is
            // what guarantees every OnPrefabLoaded has run before objectPrefabs and cellPrefab are
            // read.
            foreach (AssetReferenceGameObject reference in expeditionData.biome.trackingData.objects) {
                AssetManager.I.Load<GameObject>(reference, OnPrefabLoaded, AssetGroup.Tracking, $"tracking object set in \"{expeditionData.biome.name}\" biome data");
            }

            bool hasTutorial = expeditionData.hasQuest && expeditionData.quest.trackingTutorial.RuntimeKeyIsValid();
            // && binds tighter than ||, so the quest's unlockConditions only counts when the quest
            // has a tracking tutorial. The avatar's own unlockedConditions enables conditions on
            // its own.
            bool areAllBeastConditionsAvailable = GlobalGameData.I.avatarData.unlockedConditions || hasTutorial && expeditionData.quest.unlockConditions;

            // Only the first attempt instantiates the tutorial; a retry keeps that one.
            if (hasTutorial && numAttempts == 0) {
                await AssetManager.I.Instantiate<TutorialController>(expeditionData.quest.trackingTutorial, AssetGroup.Tracking);
            }

            // The generator is a component on a loaded prefab; it is never instantiated, only
            // asked to build a Region from a seed.
            GameObject generatorObject = await AssetManager.I.Load<GameObject>(expeditionData.biome.trackingData.generator, AssetGroup.Tracking);
            IRegionGenerator generator = generatorObject.GetComponent<IRegionGenerator>();

            int numAssetsLoaded = await AssetManager.I.WaitUntilLoaded(AssetGroup.Tracking);
            Debug.Log($"Loaded {numAssetsLoaded} tracking {(numAssetsLoaded == 1 ? "asset" : "assets")} during tracking region generation");

            // Must come after WaitUntilLoaded, since cellPrefab is only set inside the load
            // callbacks.
            view.cellPool.prefab = cellPrefab;
            regionCamera.backgroundColor = expeditionData.biome.trackingData.backgroundColor;
            // The same location name gives the same base seed, while Divinia reseeds from the
            // clock on each visit. Adding numAttempts makes each retry try a different layout; for
            // example, attempt 2 uses seed + 2.
            int seed = expeditionData.locationName.GetHashCode();
            if (expeditionData.biome.biome == Biome.Divinia) {
                seed = (int)DateTime.Now.Ticks;
            }
            region = await generator.Generate(seed + numAttempts);

            // Both are looked up nearest to the origin cell. The settlement becomes the starting
            // cell, and the beast is the one whose identity is set below.
            var settlement = region.GetClosestObject(Vector3Int.zero, RegionObjectType.Settlement);
            beast = region.GetClosestObject(Vector3Int.zero, RegionObjectType.Beast) as Beast;

            // The retry starts before any clue, companion or deck work, so a failed attempt leaves
            // only the objectPrefabs dictionary and the already-loaded assets behind.
            if (settlement == null || beast == null) {
                Debug.Log("Map generation failed. Retrying...");
                Generate(numAttempts + 1);
                return;
            }

            beast.SetData(expeditionData.beast.identity);

            // A rescue quest replaces clue generation. The character spawns on a random spawn
            // site, and OnCharacterCollected runs when it is picked up.
            if (expeditionData.hasQuest && expeditionData.quest.rescueCharacter != null) {
                Debug.Log("Skipping clue generation due to being on a rescue mission");

                RegionObject spawnSite = region.GetAllObjectsOfType(RegionObjectType.SpawnSite).PickRandom();
                
                Character character = region.SpawnObject(objectPrefabs[RegionObjectType.Character], spawnSite.coords).GetComponent<Character>();
                character.SetData(expeditionData.quest.rescueCharacter, expeditionData.quest.rescueDialogue);
                character.onCollected += OnCharacterCollected;

                isRescueMission = true;
            } else {
                // Candidates are expeditions with a quest that uses clues, still needs more clues
                // and takes its clues from this biome. If none qualify, no clue is spawned and
                // clueExpedition stays null.
                var possibleExpeditions = GlobalGameData.I.avatarData.availableExpeditions
                    .Where(x => x.quest != null &&
                        x.UsesClues() &&
                        !x.HasFoundEnoughClues() &&
                        expeditionData.biome == x.clueBiome)
                    .OrderBy(x => x.quest.renownRequired)
                    .ToArray();

                if (possibleExpeditions.Length > 0) {
                    clueExpedition = possibleExpeditions.PickRandom();
                    // The log below prints clueIndex + 1, so an expedition with 0 clues found
                    // reports "clue 1".
                    clueIndex = clueExpedition.cluesFound;
                    RegionObject spawnSite = region.GetAllObjectsOfType(RegionObjectType.SpawnSite).PickRandom();
                    Clue clue = region.SpawnObject(objectPrefabs[RegionObjectType.Clue], spawnSite.coords).GetComponent<Clue>();
                    clue.SetData(clueExpedition);
                    clue.onCollected += OnClueCollected;
                    Debug.Log($"Generated clue {clueIndex + 1} for expedition \"{clueExpedition.quest.address}\"");
                } else {
                    Debug.Log("Skipping clue generation since there are no quests in need of clues");
                }
            }

            beastIdentity = expeditionData.beast.identity;
            // Base stats come from the beast's identity and level. The strength and weakness
            // modifiers below are filled in afterwards.
            beastStats = new BeastStats(expeditionData.beast.identity, expeditionData.beast.level);

            // Strength and weakness each get a condition drawn from a shuffled deck. Without a
            // tutorial the deck holds Arena, Clues, Beasts and Rituals, and with a tutorial it
            // holds only Arena. When conditions are not available, both modifiers are set to
            // Type.None with the Disabled condition.
            if (areAllBeastConditionsAvailable) {
                VoDeck<BeastConditionType> conditionDeck = new VoDeck<BeastConditionType>();
                conditionDeck.Add(BeastConditionType.Arena, 1);

                if (!hasTutorial) {
                    conditionDeck.Add(BeastConditionType.Clues, 1);
                    conditionDeck.Add(BeastConditionType.Beasts, 1);
                    conditionDeck.Add(BeastConditionType.Rituals, 1);
                }

                conditionDeck.Shuffle();

                beastStats.strengthModifier = new BeastModifier() {
                    type          = BeastModifier.Type.Strength,
                    conditionType = conditionDeck.Draw(),
                };

                beastStats.weaknessModifier = new BeastModifier() {
                    type          = BeastModifier.Type.Weakness,
                    conditionType = conditionDeck.Draw(),
                };
            } else {
                beastStats.strengthModifier = new BeastModifier() { type = BeastModifier.Type.None, conditionType = BeastConditionType.Disabled };
                beastStats.weaknessModifier = new BeastModifier() { type = BeastModifier.Type.None, conditionType = BeastConditionType.Disabled };
            }

            // Builds the weighted pool for corruption-pool buffs: 2 Strength, 2 Defense, 1 Level,
            // plus 1 Speed if the biome allows it, plus 1 Aggro when aggro is above small or 2
            // when it is above medium. For example, a biome with speed and a beast of medium-low
            // aggro gives 7 cards.
            VoDeck<RegionStats.BeastBuffType> beastBuffDeck = new VoDeck<RegionStats.BeastBuffType>();
            beastBuffDeck.Add(RegionStats.BeastBuffType.Strength, 1);
            beastBuffDeck.Add(RegionStats.BeastBuffType.Strength, 1);
            beastBuffDeck.Add(RegionStats.BeastBuffType.Defense, 1);
            beastBuffDeck.Add(RegionStats.BeastBuffType.Defense, 1);
            beastBuffDeck.Add(RegionStats.BeastBuffType.Level, 1);

            if (expeditionData.biome.trackingData.hasSpeedBuff) {
                beastBuffDeck.Add(RegionStats.BeastBuffType.Speed, 1);
            }

            if (beastStats.aggro > Stat.Range.medium) {
                beastBuffDeck.Add(RegionStats.BeastBuffType.Aggro, 1);
                beastBuffDeck.Add(RegionStats.BeastBuffType.Aggro, 1);
            } else if (beastStats.aggro > Stat.Range.small) {
                beastBuffDeck.Add(RegionStats.BeastBuffType.Aggro, 1);
            }

            beastBuffDeck.Shuffle();

            var allCorruptionPools = region.GetAllObjectsOfType(RegionObjectType.CorruptionPool);
            int numObjects = allCorruptionPools.Count;
            // One buff slot for each corruption pool. A region with no pools gets an empty array,
            // and the crystals resource below gets a maximum of 0.
            region.stats.beastBuffs = new RegionStats.BeastBuff[numObjects];

            for (int i = 0; i < numObjects; i++) {
                var type = beastBuffDeck.Draw();

                // The forced Speed on the first pool still consumes a draw from the deck, so the
                // deck advances the same way either way.
                if (i == 0 && expeditionData.biome.trackingData.guaranteedSpeedBuff) {
                    type = RegionStats.BeastBuffType.Speed;
                }

                var rObj = allCorruptionPools[i] as CorruptionPool;

                region.stats.beastBuffs[i] = new RegionStats.BeastBuff() {
                    type = type,
                };

                // Passes the pool its index into stats.beastBuffs, which is how a pool is matched
                // to its buff and how TryGainRecon later walks the same array.
                rObj.Init(i);
            }


            revealDeck = new VoDeck<RevealDetail>();
            
            // Drawn details are removed, so each trait can be revealed at most once. TryGainRecon
            // stops calling PerformRecon when count reaches 0.
            revealDeck.removeDraws = true;
            revealDeck.Add(RevealDetail.Element, 1);

            if (areAllBeastConditionsAvailable) {
                revealDeck.Add(RevealDetail.Strength, 1);
                revealDeck.Add(RevealDetail.Weakness, 1);
            }

            revealDeck.Shuffle();

            firstReveal = true;

            // Recon's maximum equals the reveal deck size: 1 when only Element is in the deck, or
            // 3 when Strength and Weakness are added. This must be computed after the deck is
            // filled.
            region.stats.crystals = new Resource(0, region.GetObjectCount(RegionObjectType.CorruptionPool), false);
            region.stats.recon    = new Resource(0, revealDeck.count, false);

            chosenCompanions = new List<Companion>();

            {
                // Companion source: the avatar's selection when there is no quest or it forces
                // nobody. Otherwise the quest's forced list, filtered to upgraded companions when
                // forceOnlyUpgradedCompanions is set.
                var questData = expeditionData.quest;

                IEnumerable<CompanionData> forcedCompanions = null;
                if (questData == null || questData.forceCompanions.Length == 0) {
                    forcedCompanions = GlobalGameData.I.avatarData.selectedCompanions;
                } else if (questData.forceOnlyUpgradedCompanions) {
                    forcedCompanions = questData.forceCompanions.Where(c => GlobalGameData.I.avatarData.upgradedCompanions.Contains(c));

                } else {
                    forcedCompanions = questData.forceCompanions;
                }

                foreach (var companionData in forcedCompanions) {
                    // Companions whose tracking prefab key is not valid are skipped silently and
                    // do not join the party.
                    if (!companionData.trackingPrefab.RuntimeKeyIsValid()) continue;

                    var companion = await AssetManager.I.Instantiate<Companion>(companionData.trackingPrefab, AssetGroup.Tracking, $"tracking prefab for companion \"{companionData.name}\"");
                    chosenCompanions.Add(companion);
                }
            }

            view.ShowRegion(region);

            statsView.SetRegion(region);
            trackingCorruptionPoolsViewController.SetRegion(region);

            beastStatsView.SetBeastStats(beastIdentity.displayName, beastStats, beastIdentity.element);

            // Wait until the companions are spawned before asking the big region view to position its cell view. The cell views need to be loaded first to know how
            // big they are before it can center them.
            await Await.NextUpdate();

            // A second wait picks up anything the companion prefabs and the region view queued
            // after the first wait.
            numAssetsLoaded = await AssetManager.I.WaitUntilLoaded(AssetGroup.Tracking);
            Debug.Log($"Loaded {numAssetsLoaded} tracking {(numAssetsLoaded == 1 ? "asset" : "assets")} when loading tracking prefabs for the player's chosen companions");

            companions.SetCompanions(chosenCompanions);

            foreach (var companion in chosenCompanions) {
                party.AddCharacter(companion.character);
            }

            // Cleared before the first GotoCoords so the initial placement cannot trigger
            // CompleteRegion.
            endCondition = RegionEndCondition.None;

            // isInitialization places the party directly on the settlement without firing the
            // leave or enter hooks, OnAvatarEnter or the beast's move. Recon can still be gained
            // if the beast starts adjacent.
            await GotoCoords(settlement.coords, true);

            // Cube coordinates (x + y + z = 0). Left and right use the corner cells at the
            // region's radius; top and bottom use one ring further out. For example, with size 4,
            // top is taken from (0, -5, 5).
            int sizeOuter = region.size + 1;
            float right  = view.CoordsToWorld(new Vector3Int( region.size, -region.size, 0)).x;
            float left   = view.CoordsToWorld(new Vector3Int(-region.size,  region.size, 0)).x;
            float top    = view.CoordsToWorld(new Vector3Int(0, -sizeOuter, sizeOuter)).y;
            float bottom = view.CoordsToWorld(new Vector3Int(0,  sizeOuter, -sizeOuter)).y;
            cursor.EnableExtents(bottom, top, right, left);
            // Input is enabled only after the region exists; CompleteRegion stops this same
            // action.
            GalnefenInput.I.StartProcessingAction(GalnefenInput.I.GetAction("Tracking/Interact"));
            view.AlignCameraToRegion();
            Debug.Log($"Succeeded in generating region after {numAttempts} {(numAttempts == 1 ? "attempt" : "attempts")}");
            // Opens the gate in Update; before this line Update returns without reading input.
            hasStarted = true;
            onStarted?.Invoke();
            await BBToolbox.I.sceneTransitioner.MarkSceneAsSetUp();
        }

        // ========================================
        // Update
        // ========================================

        public Vector3Int avatarCoords { get; private set; }
        public Region region { get; private set; }
        public RegionStats stats => region.stats;
        public Beast beast { get; private set; }
        public BeastIdentity beastIdentity { get; private set; }
        public BeastStats beastStats { get; private set; }
        public List<Companion> chosenCompanions { get; private set; }
        public ExpeditionData expeditionData { get; private set; }
        public Dictionary<RegionObjectType, RegionObject> objectPrefabs { get; private set; }

        public VoDeck<RevealDetail> revealDeck  { get; private set; }
        /// <summary>
        /// Makes the first PerformRecon call reveal the stats panel before the first trait is
        /// shown.
        /// </summary>
        private bool firstReveal;

        /// <summary>
        /// When true, TryGainRecon refuses recon while the avatar stands on the beast's own cell.
        /// </summary>
        public bool onlyAllowAdjacentRecon { get; set; }

        // ========================================
        // Abilities
        // ========================================

        public bool isTrackingComplete => endCondition != RegionEndCondition.None;
        /// <summary>
        /// Set by Generate for rescue quests; didRescueCharacter and didFindClue are set by the
        /// collection handlers.
        /// </summary>
        public bool isRescueMission { get; private set; }
        public bool didRescueCharacter { get; private set; }
        public bool didFindClue { get; private set; }

        /// <summary>
        /// Reads region and avatarCoords, so it is only meaningful after Generate has placed the
        /// party.
        /// </summary>
        public bool isOnSettlement {
            get {
                RegionObject cur = region.GetCell(avatarCoords).regionObject;
                return cur != null && cur.type == RegionObjectType.Settlement;
            }
        }

        // ========================================
        // Update
        // ========================================

        private bool hasStarted;
        /// <summary>
        /// The cell under the cursor last frame; the tile info view is refreshed only when this
        /// changes.
        /// </summary>
        private RegionCell highlightedCell;

        /// <summary>
        /// isResolving is checked first so that the async UpdateControls started by an earlier
        /// frame finishes its click before another frame reads input.
        /// </summary>
        private void Update() {
            if (isResolving) return;
            if (!hasStarted) return;
            if (dialogueController.isPlayingDialogue) return;

            UpdateCursor();
            UpdateControls();
        }

        // ========================================
        // Cursor
        // ========================================

        private void UpdateCursor() {
            // The gamepad cursor is hidden whenever a UI button group has or is taking focus.
            cursor.gameObject.SetActive(!ToggleButtonGroup.IsAnythingFocusedOrPending("Default"));
        }

        // ========================================
        // Controls
        // ========================================

        private bool isResolving;
        /// <summary>
        /// Set through SetEndCondition and read at the end of each GotoCoords; None means tracking
        /// continues.
        /// </summary>
        public  RegionEndCondition endCondition { get; private set; }

        /// <summary>
        /// Async void, called every frame from Update. Hover highlighting runs synchronously; a
        /// click sets isResolving and awaits the move, so later frames skip input until that click
        /// completes.
        /// </summary>
        private async void UpdateControls() {
            // Update the highlighted cell.
            {
                // The gamepad cursor takes priority over a pointer. A pointer ray is projected
                // onto the plane through the world origin that faces this object. With neither
                // input active, pos stays at the origin.
                Vector3 pos = Vector3.zero;

                if (cursor.isEnabled) {
                    pos = cursor.transform.position;
                } else if (GalnefenInput.I.hasActivePointer) {
                    var ray = regionCamera.ScreenPointToRay(GalnefenInput.I.currentPointer.Value.screenPosition);

                    var plane = new Plane(-transform.forward, Vector3.zero);
                    plane.Raycast(ray, out float rayDist);
                    pos = ray.GetPoint(rayDist);
                }
                var cellAtPoint = view.GetCellAtPoint(pos);

                // Highlighting is disabled when the mouse is hovering over a UI element
                if (ToggleButtonGroup.IsAnythingFocusedOrPending("Default")) {
                    cellAtPoint = null;
                }
                
                if (cellAtPoint != highlightedCell) {
                    highlightedCell = cellAtPoint;

                    tileHighlight.gameObject.SetActive(highlightedCell != null);

                    if (highlightedCell != null) {
                        tileHighlight.transform.position = view.GetViewForCell(cellAtPoint).transform.position;

                        // The info panel shows the object last seen on the cell, "unknown" if the
                        // cell was never visible, or "empty" if it was seen with nothing on it.
                        if (highlightedCell.lastVisibleObj != null) {
                            tileInfoView.Show(highlightedCell.lastVisibleObj);
                        } else if (!highlightedCell.wasVisible) {
                            tileInfoView.ShowUnknown();
                        } else {
                            tileInfoView.ShowEmpty();
                        }
                    } else {
                        tileInfoView.Hide();
                    }
                }
            }

            if (GalnefenInput.I.IsActionDown("Tracking/Interact") &&
                !ToggleButtonGroup.IsAnythingFocusedOrPending("Default"))
            {
                Vector3 pos = Vector3.zero;

                if (cursor.isEnabled) {
                    pos = cursor.transform.position;
                } else if (GalnefenInput.I.hasActivePointer) {
                    var ray = regionCamera.ScreenPointToRay(GalnefenInput.I.currentPointer.Value.screenPosition);

                    var plane = new Plane(-transform.forward, Vector3.zero);
                    plane.Raycast(ray, out float rayDist);
                    pos = ray.GetPoint(rayDist);
                }
                var cellAtPoint = view.GetCellAtPoint(pos);

                isResolving = true;

                if (cellAtPoint != null) {
                    // Default handling: clicking the avatar's own cell re-clicks its object, a
                    // free or non-blocking cell starts a move, and a blocking object only plays
                    // its blocked sound.
                    if (preMoveValidation?.Invoke(region, cellAtPoint.coords) ?? true) {
                        if (onClickCoords == null) {
                            if (cellAtPoint.coords == avatarCoords) {
                                RegionObject cur = region.GetCell(avatarCoords).regionObject;

                                if (cur != null) {
                                    await cur.OnReClicked(region);
                                }
                            } else if (cellAtPoint.regionObject == null || !cellAtPoint.regionObject.blocksPath) {
                                await GotoCoords(cellAtPoint.coords);
                            } else if (cellAtPoint.regionObject != null && cellAtPoint.regionObject.blocksPath) {
                                SoundController.I.PlayOneShot((cellAtPoint.regionObject as Obstacle).blockMoveSound);
                            }
                        } else {
                            await onClickCoords.Invoke(region, cellAtPoint.coords);
                        }
                    }
                }

                // Cleared only after the awaited move or callback has finished, which keeps Update
                // from handling input in between.
                isResolving = false;
            }

            // Re-enables the cursor component when no UI group holds focus; CompleteRegion
            // disables it.
            if (ToggleButtonGroup.GetFocusedGroup("Default") == null && !cursor.enabled) {
                cursor.enabled = true;
            }
        }

        #region Region Movement

        // ========================================
        // Navigation
        // ========================================

        public async Task GotoCoords(Vector3Int coords, bool isInitialization = false) {
            // The act of moving forward causes the game to look a turn further into the future, so give yourself some awareness of what's coming. This will
            // increase the "obscuredness" of cells around you.
            region.stats.turns.Gain();

            // Order matters: leave hooks and hiding the old neighbourhood, then travel, then
            // updating avatarCoords, then revealing the new neighbourhood, enter hooks, recon, the
            // object's OnAvatarEnter and the beast's turn. Each step reads avatarCoords as it
            // stands at that point.
            if (!isInitialization) {
                await onAvatarLeaveCell?.Invoke();
                
                foreach (var cell in region.GetCellsInRange(avatarCoords, 1)) {
                    await cell.SetVisible(false);
                }

                var curObj = region.GetCell(avatarCoords).regionObject;
                if (curObj != null) {
                    await curObj.OnAvatarExit(region);
                }
            }

            var worldPos = view.CoordsToWorld(coords);

            if (isInitialization) {
                party.transform.localPosition = worldPos;
                party.GetIntoFormation(region.GetCell(coords));
            } else {
                // The path is computed from the old avatarCoords, which is why avatarCoords is
                // only updated after travel.
                var path = region.GetPath(region.GetCell(avatarCoords), region.GetCell(coords));
                await party.TravelToPosition(path, expeditionData.biome.trackingMoveSound);
            }

            avatarCoords = coords;

            foreach (var cell in region.GetCellsInRange(coords, 1)) {
                await cell.SetVisible(true);
            }

            await onAvatarEnterCell?.Invoke();

            // This flag is used to agnosticly let obj.OnAvatarEnter() use the
            // gained recon for revealTrait.
            bool gainedRecon = await TryGainRecon();

            var curObject = region.GetCell(avatarCoords).regionObject;

            // OnAvatarEnter() could lead to discovering a quest and thus calling FinishQuest, which would destroy the CompleteView and cause a big error here (because VoSingleton).
            // So we'll check for quest-complete after that's done.
            if (curObject != null && !isInitialization) {
                await curObject.OnAvatarEnter(region);
            }

            if (!isInitialization) {
                await beast.PostAvatarMove(region);
            }

            // The recon step is intentionally done after step events have happened, so that you can pathfind on your most recent observations. However, this
            // could go on the beginning of the step instead of at the end if we want to surprise beasts in a tile, or corrupt away your observations in it.
            if (!gainedRecon) { // If recon was gained in OnAvatarEnter() dont do it again.
                await TryGainRecon();
            }

            // Trigger the end of the expedition if an end condition was reached
            if (endCondition != RegionEndCondition.None) {
                // CompleteRegion is async void and not awaited, so GotoCoords returns while the
                // scene change or loss sequence is still running.
                CompleteRegion();
            }
        }

        /// <summary>
        /// Stops input, the cursor and this component's Update before acting on endCondition. None,
        /// or any unlisted value, only logs an error.
        /// </summary>
        public async void CompleteRegion() {
            GalnefenInput.I.StopProcessingAction(GalnefenInput.I.GetAction("Tracking/Interact"));

            cursor.enabled = false;
            enabled = false;
            
            SoundController.I.StopAmbience(expeditionData.biome.ambienceTrack);

            switch (endCondition) {
                case RegionEndCondition.SettlementDestroyed:
                    SoundController.I.StopMusic(expeditionData.biome.musicTrack);
                    SoundController.I.PlayMusic(expeditionData.biome.loseTrack);

                    gameOverView.Show();
                    onFailed?.Invoke();

                    await GlobalGameData.I.dialogueManager.Trigger(DialogueScriptTrigger.BeastSightedLoss);
                    break;

                case RegionEndCondition.FightInitiatedByBeast:
                case RegionEndCondition.FightInitiatedByPlayer:
                    // Array.Clone gives the battle a separate array of consumable references.
                    // clueQuest is null and clueIndex is -1 when no clue was generated.
                    TrackingData data = new TrackingData() {
                        beastIdentity    = beastIdentity,
                        beastStats       = beastStats,
                        essenceData      = stats.essence,
                        consumables      = (ConsumableData[])region.stats.consumables.Clone(),
                        didPlayerStartFight = endCondition == RegionEndCondition.FightInitiatedByPlayer,
                        stats            = statTracker.allStats.ToArray(),
                        didFindClue      = didFindClue,
                        clueQuest        = clueQuest,
                        clueIndex        = clueIndex,
                    };

                    BBToolbox.I.sceneTransitioner.TransitionToScene(SceneID.Battle, expeditionData, data);
                    break;

                case RegionEndCondition.Quit:
                    BBToolbox.I.sceneTransitioner.TransitionToScene(SceneID.SettlementMain, expeditionData);
                    break;

                default:
                    Debug.LogError($"Unhandled end condition {endCondition}");
                    break;
            }
        }

        public void Stamp(string text, Vector3Int coords, Color color) {
            // Shifted 10 units against Vector3.forward before being converted with this object's
            // TransformPoint.
            var pos = view.CoordsToWorld(coords) - (Vector3.forward * 10f);
            VoStampManager.I.Stamp(text, color, transform.TransformPoint(pos), view.stampInfo);
        }

        /// <summary>
        /// Draws the next detail from revealDeck. Callers must make sure the deck is not empty, as
        /// TryGainRecon does. The text and sound are stamped at the beast's coordinates.
        /// </summary>
        public async Task PerformRecon(Vector3Int coords) {
            if (firstReveal) {
                beastStatsView.RevealStats();
                firstReveal = false;
            }

            var detail = revealDeck.Draw();

            switch (detail) {
                case RevealDetail.Element:
                    Stamp("Learned Element!", beast.coords, beastTraitRevealedColor);
                    SoundController.I.PlayOneShot(discoverBeastStat);
                    beastStatsView.RevealElement();
                    break;
                case RevealDetail.Strength:
                    Stamp("Learned Strength!", beast.coords, beastTraitRevealedColor);
                    SoundController.I.PlayOneShot(discoverBeastStrength);
                    beastStatsView.RevealModifier(BeastModifier.Type.Strength);
                    break;
                case RevealDetail.Weakness:
                    Stamp("Learned Weakness!", beast.coords, beastTraitRevealedColor);
                    SoundController.I.PlayOneShot(discoverBeastWeakness);
                    beastStatsView.RevealModifier(BeastModifier.Type.Weakness);
                    break;
            }

            await onBeastTraitRevealed?.Invoke(detail);
        }

        /// <summary>
        /// Returns true only when the recon resource actually grew. GotoCoords uses that result to
        /// avoid calling this a second time after OnAvatarEnter.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TryGainRecon() {
            if (!region.IsObjectInRange(avatarCoords, 1, RegionObjectType.Beast)) {
                return false;
            }

            // You only gain recon if you're standing next to the beast.
            var obj = region.GetCell(avatarCoords).regionObject;
            if (obj != null && obj.type == RegionObjectType.Beast && onlyAllowAdjacentRecon) {
                return false;
            }

            // The trait reveal happens whenever the beast is in range, even if the recon gain
            // below reports false.
            if (revealDeck.count > 0) {
                await PerformRecon(avatarCoords);
            }

            // We need to actualize the deck of beast buff icons so it remains synchronized with the region's actual beast buffs
            for (int i = 0; i < region.stats.beastBuffs.Length; i++) {
                var beastBuff = region.stats.beastBuffs[i];
                if (beastBuff.wasActivated && !beastBuff.wasDiscovered) {
                    beastBuff.wasDiscovered = true;
                    region.stats.onUpdateBuff?.Invoke(beastBuff);
                }
            }

            var gainedRecon = await region.stats.recon.Gain();

            if (gainedRecon) {
                // A short pause after a successful gain.
                await Await.Seconds(0.2f);
            }

            return gainedRecon;
        }

        // ========================================
        // Recon
        // ========================================

        public enum RevealDetail {
            /// <summary>
            /// revealDeck is only ever filled with Element, Strength and Weakness. Any other detail
            /// passed through PerformRecon skips the switch and only reaches onBeastTraitRevealed.
            /// </summary>
            None,
            Element,
            Strength,
            Weakness,
            WanderTimer,
        }


        #endregion

        /// <summary>
        /// Candidates are empty cells or cells whose object is not the settlement, an obstacle or a
        /// corruption pool. Cells holding the beast or a clue can therefore be picked.
        /// </summary>
        public void SpawnRitualLocation() {
            var targets = region.allCells.Where(x => {
                if (x.regionObject == null) return true;
                if (x.regionObject.type == RegionObjectType.Settlement) return false;
                if (x.regionObject.type == RegionObjectType.Obstacle) return false;
                if (x.regionObject.type == RegionObjectType.Obstacle2) return false;
                if (x.regionObject.type == RegionObjectType.CorruptionPool) return false;
                return true;
            });

            RegionCell target = targets.ToArray().PickRandomFromArray();
            ritualLocationViewController.SpawnRitualLocation(target);
        }

        // ========================================
        // Clue Handling
        // ========================================

        private async Task OnClueCollected(ExpeditionData expedition) {
            // Shows the found-clue overlay for clueExpedition, waits for it to resolve and
            // destroys it. Only then is the clue count raised and the follow-up dialogue
            // triggered.
            tileInfoView.Hide();

            GameObject viewObject = Instantiate(await AssetManager.I.Load<GameObject>(clueFindView, AssetGroup.Tracking, "found clue overlay prefab"));
            await viewObject.GetComponent<FoundClueView>().Resolve(clueExpedition);
            Destroy(viewObject);

            // Mutates the shared expedition entry in avatarData, so the next Generate may stop
            // offering clues for it once HasFoundEnoughClues is true.
            clueExpedition.cluesFound += 1;
            didFindClue = true;

            await GlobalGameData.I.dialogueManager.Trigger(DialogueScriptTrigger.AfterClueFound);
        }

        /// <summary>
        /// The expedition the spawned clue belongs to; null when no clue was generated this run.
        /// </summary>
        private ExpeditionData clueExpedition;
        private QuestData clueQuest => clueExpedition?.quest;

        private void OnCharacterCollected(CompanionData companionData, AssetReferenceDialogueData dialogueData) {
            tileInfoView.Hide();

            // The dialogue plays only when a valid asset key was supplied; the rescue flag is set
            // either way.
            if (dialogueData != null && dialogueData.RuntimeKeyIsValid()) {
                dialogueController.PlayDialogue(true, dialogueData);
            }

            didRescueCharacter = true;
        }

        // ========================================
        // Data Stuff
        // ========================================

        public async void OnReceivedData(SceneData data) {
            // Runs when the scene receives its data. Its final step, Generate, must come after
            // expeditionData is set, because generation reads the biome, quest and beast from it.
            expeditionData = data.GetData<ExpeditionData>();
            GlobalGameData.I.selectedExpedition = expeditionData;

            var transitionData = data.GetData<SceneTransitioner.SceneTransitionMetadata>();
            var testSetupData = data.GetData<TestSetup.TestSetupData>();

            // Autosave is skipped when the scene was entered by loading a save or when a test
            // setup asks for it.
            bool shouldAutosave = true;
            if (transitionData != null && transitionData.justLoadedSave) {
                shouldAutosave = false;
            }

            if (testSetupData != null && testSetupData.shouldSkipAutosave) {
                shouldAutosave = false;
            }

            if (shouldAutosave) {
                await SaveSystem.I.AutosaveTracking();
            } else {
                Debug.Log("Skipping tracking autosave");
            }

            SoundController.I.PlayMusic(expeditionData.biome.musicTrack);

            // A missing ambience event is logged as a warning rather than stopping generation.
            try {
                SoundController.I.PlayAmbience(expeditionData.biome.ambienceTrack);
            } catch (FMODUnity.EventNotFoundException exception) {
                Debug.LogWarning("Error while trying to play ambience track: " + exception.Message);
            }
            
            Generate();
        }

        /// <summary>
        /// Throws NotImplementedException for any buff type without a mapped icon.
        /// </summary>
        public Sprite GetBeastBuffSprite(RegionStats.BeastBuffType buffType) {
            switch (buffType) {
                case RegionStats.BeastBuffType.Aggro:      return beastBuffAggro;
                case RegionStats.BeastBuffType.Speed:      return beastBuffSpeed;
                case RegionStats.BeastBuffType.Strength:   return beastBuffStrength;
                case RegionStats.BeastBuffType.Defense:    return beastBuffDefense;
                case RegionStats.BeastBuffType.Level:      return beastBuffLevel;
                default:
                    throw new NotImplementedException($"No icon setup for beast buff {buffType}");
            }
        }

        /// <summary>
        /// Lines the party up again on the avatar's current cell.
        /// </summary>
        public void ReformateParty() {
            party.GetIntoFormation(region.GetCell(RegionViewController.I.avatarCoords));
        }

        /// <summary>
        /// Subscriptions are paired with OnDisable. Pushing the cursor past a side extent moves
        /// focus into that side's panel, and navigating out of a panel returns it.
        /// </summary>
        private void OnEnable() {
            cursor.onPushLeftExtent  += FocusOnLeftSide;
            cursor.onPushRightExtent += FocusOnRightSide;
            statsView.onNavigateAway += ReturnCursorFromLeft;
            beastStatsView.onNavigateAway  += ReturnCursorFromRight;

            HideTileHighlight();
        }

        private void OnDisable() {
            cursor.onPushLeftExtent  -= FocusOnLeftSide;
            cursor.onPushRightExtent -= FocusOnRightSide;
            statsView.onNavigateAway -= ReturnCursorFromLeft;
            beastStatsView.onNavigateAway  -= ReturnCursorFromRight;
        }

        /// <summary>
        /// Does nothing if a UI group already has focus, so a push at the edge cannot steal focus
        /// from another panel.
        /// </summary>
        private void FocusOnLeftSide() {
            if (!ToggleButtonGroup.IsAnythingFocusedOrPending("Default")) {
                statsView.buttonGroup.Focus();
            }
        }

        private void FocusOnRightSide() {
            if (!ToggleButtonGroup.IsAnythingFocusedOrPending("Default")) {
                beastStatsView.buttonGroup.Focus();
            }
        }

        /// <summary>
        /// Drops the panel's focus first so the check below sees no focused group before the cursor
        /// is shown again.
        /// </summary>
        private void ReturnCursorFromLeft() {
            statsView.buttonGroup.LoseFocus(true);
            if (!ToggleButtonGroup.IsAnythingFocusedOrPending("Default")) {
                cursor.gameObject.SetActive(true);
            }
        }

        private void ReturnCursorFromRight() {
            beastStatsView.buttonGroup.LoseFocus(true);
            if (!ToggleButtonGroup.IsAnythingFocusedOrPending("Default")) {
                cursor.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The tile info panel starts hidden; it appears once UpdateControls highlights a cell.
        /// </summary>
        public override void Awake() {
            base.Awake();

            tileInfoView.Hide();
        }

        /// <summary>
        /// Only records the result. The region ends when the current or next GotoCoords reaches its
        /// final check.
        /// </summary>
        public void SetEndCondition(RegionEndCondition endCondition) {
            this.endCondition = endCondition;
        }

        /// <summary>
        /// Also called from OnEnable so a re-enabled controller does not show a stale highlight.
        /// </summary>
        public void HideTileHighlight() {
            tileHighlight.gameObject.SetActive(false);
        }
    }
}
