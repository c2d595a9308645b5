/*
 * Runs the hunted beast on the region map: after each avatar move it takes up to `speed` steps
 * toward the nearest corruption pool or lure, consuming pools for crystals and buffs, and once
 * none remain it marches on the nearest settlement. PostAvatarMove resets the step budget and
 * calls Move, which recurses while steps remain. Each step goes through MoveToCell, which clears
 * the destination, leaves tracks and prompts a fight if the beast lands on the avatar. PromptFight
 * is also reached when the avatar steps onto the beast.
 */
using BeastBreaker.AssetManagement;
using BeastBreaker.Beasts;
using BeastBreaker.Data;
using BeastBreaker.Expedition;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;

namespace BeastBreaker.RegionObjects
{
	public class Beast : RegionObject
	{
		/// <summary>
		/// When set, PromptFight awaits this instead of resolving any ambush or sneak choice.
		/// </summary>
		public Func<Task> fightBeastOverride;
		/// <summary>
		/// A non-null result makes Move step straight to those coordinates without pathing; null
		/// falls back to the normal pool, lure or settlement behaviour.
		/// </summary>
		public Func<Vector3Int?> moveOverride;
		[Header("Beast")]
		public int strengthPerCrystal = 5;
		/// <summary>
		/// Steps per turn that seed speedLeftThisTurn; the IncreaseSpeed buff raises it.
		/// </summary>
		public int speed { get; set; } = 1;
		private bool isTrackingComplete => RegionViewController.I.isTrackingComplete;
		/// <summary>
		/// Makes PromptFight treat every encounter as avatar-initiated, so the ambush roll never
		/// happens.
		/// </summary>
		public bool alwaysAllowIgnore { get; set; }
		/// <summary>
		/// A frozen beast neither moves nor reacts when the avatar enters its cell.
		/// </summary>
		public bool isFrozen { get; set; }
		public ShakeDefinition crystalShake;
		public ShakeDefinition stepShake;
		public AsyncCallback onBecameVisible = new AsyncCallback();
		/// <summary>
		/// Picked by how many pools remain after one is consumed: zero plays consumePool3, one
		/// plays consumePool2, more plays consumePool1.
		/// </summary>
		[FMODUnity.EventRef] public string consumePool1;
		[FMODUnity.EventRef] public string consumePool2;
		[FMODUnity.EventRef] public string consumePool3;

		/// <summary>
		/// Reset to speed in PostAvatarMove, decremented per step in Move, and zeroed when the
		/// beast consumes a pool or reaches a settlement.
		/// </summary>
		private int speedLeftThisTurn;

		public void SetData(BeastIdentity identity)
		{
			// Both the visible and fog sprites share the one loaded asset.
			if (identity.trackingSprite.RuntimeKeyIsValid())
			{
				AssetManager.I.Load(identity.trackingSprite, (Sprite asset) =>
				{
					visibleSprite.sprite = asset;
					fogSprite.sprite = asset;
				}, AssetGroup.Expedition, "expedition beast sprite");
			}
			else
			{
				Debug.LogWarning($"BeastIdentity {identity.name} is missing a tracking sprite!");
			}
		}

		public override async Task OnAvatarEnter(Region region)
		{
			if (!isFrozen)
			{
				await base.OnAvatarEnter(region);

				await Await.Seconds(.75f);

				await PromptFight(region, true);
			}
		}
		public async Task PostAvatarMove(Region region)
		{
			speedLeftThisTurn = speed;
			await Move(region);
		}
		public override async Task OnBecomeVisible(Region region)
		{
			await base.OnBecomeVisible(region);
			await onBecameVisible?.Invoke();
		}
		private async Task Move(Region region)
		{
			if (!RegionViewController.I.isTrackingComplete && !isFrozen)
			{
				//wait a little bit before moving
				await Await.Seconds(.2f);

				Vector3Int? newCoords = moveOverride?.Invoke();

				RegionObject closestRegionObject = region.GetClosestObject(coords, RegionObjectType.CorruptionPool, RegionObjectType.Lure);

				if (newCoords != null)
				{
					await MoveToCell(region, region.GetCell(newCoords.Value));

					speedLeftThisTurn--;
					if (speedLeftThisTurn > 0)
					{
						await Move(region);
					}
				}
				else if (closestRegionObject != null)
				{
					// Settlements are avoided here so the beast does not trample one on its way to
					// a pool.
					List<RegionCell> path = region.GetPath(region.GetCell(coords), region.GetCell(closestRegionObject.coords), null, new Type[]
					{
						typeof(SpawnSite),
						typeof(Settlement),
						typeof(Character),
						typeof(Clue),
					});

					// Index 1 is taken as the next step, so a path needs at least two cells before
					// the beast moves.
					if (path != null && path.Count > 1)
					{
						var next = path[1];
						int crystalIndex = -1;
						// Captured before destruction so its type and crystal index can still be
						// read afterwards.
						var nextObject = next.regionObject;

						if (next.regionObject != null)
						{
							await region.DestroyObject(next.regionObject);
							if(nextObject.type == RegionObjectType.CorruptionPool)
							{
								crystalIndex = (nextObject as CorruptionPool).crystalIndex;
								speedLeftThisTurn = 0;
							}
						}

						await MoveToCell(region, next);

						if (!isTrackingComplete && crystalIndex != -1)
						{
							// The count is taken after the pool is destroyed, so consuming the
							// last pool gives case 0 and plays consumePool3.
							switch (region.GetObjectCount(RegionObjectType.CorruptionPool))
							{
								case 0:
									SoundController.I.PlayOneShot(consumePool3);
									break;
								case 1:
									SoundController.I.PlayOneShot(consumePool2);
									break;
								default:
									SoundController.I.PlayOneShot(consumePool1);
									break;
							}

							WorldCamera.I.shaker.Shake(crystalShake, 1f);
							await region.stats.crystals.Gain(1, false);
							// The consumed pool's crystal index selects which buff in
							// region.stats.beastBuffs is applied.
							GetBuffed(region, crystalIndex);
						}
					}
					else
					{
						Debug.LogError("Beast failed to find path to next crystal!");
					}
				}
				else
				{
					// Reached when no pool or lure remains; settlements are left out of the avoid
					// list so the path can end on one.
					var nearestSettlement = region.GetClosestObject(coords, RegionObjectType.Settlement);
					var next = region.GetPath(region.GetCell(coords), region.GetCell(nearestSettlement.coords), null, new Type[]
					{
						typeof(SpawnSite),
						typeof(Character),
						typeof(Clue),
					})[1];
					// MoveToCell destroys whatever occupies the next cell, so stepping onto a
					// settlement destroys it and ends the expedition.
					bool attackSettlement = false;

					if (next.regionObject != null)
					{
						var checkSettlement = next.regionObject;
						if(checkSettlement.type == RegionObjectType.Settlement)
						{
							attackSettlement = true;
							speedLeftThisTurn = 0;
						}
					}

					await MoveToCell(region, next);

					if (!isTrackingComplete && attackSettlement)
					{
						WorldCamera.I.shaker.Shake(crystalShake, 1f);
						RegionViewController.I.SetEndCondition(RegionEndCondition.SettlementDestroyed);
					}
				}

				if (!isTrackingComplete)
				{
					speedLeftThisTurn--;
					if (speedLeftThisTurn > 0)
					{
						await Move(region);
					}
				}
			}
		}
		/// <summary>
		/// Destroys any occupant of the target cell, updates facing, moves the beast, leaves tracks
		/// on the vacated cell and regroups the party.
		/// </summary>
		private async Task MoveToCell(Region region, RegionCell toCell)
		{
			var from = region.GetCell(coords);

			var currentObject = toCell.regionObject;
			if (currentObject != null)
			{
				await region.DestroyObject(currentObject);
			}

			// Facing and the step shake are only applied when the target cell is visible.
			if (toCell.isVisible)
			{
				if (toCell.GetWorldPosition().x > from.GetWorldPosition().x)
				{
					FaceRight();
				}
				else
				{
					FaceLeft();
				}
			}

			region.MoveObject(this, toCell.coords);

			region.SpawnObject(RegionViewController.I.objectPrefabs[RegionObjectType.Tracks], from.coords);
			RegionViewController.I.ReformateParty();
			if (toCell.isVisible)
			{
				WorldCamera.I.shaker.Shake(stepShake, 1f);
			}

			// Landing on the avatar counts as a beast-initiated encounter (wasAvatarMove false),
			// so an ambush can be rolled.
			if (toCell.coords == RegionViewController.I.avatarCoords)
			{
				await Await.Seconds(.75f);
				await PromptFight(region, false);
			}
		}
		private async Task PromptFight(Region region, bool wasAvatarMove)
		{
			if (fightBeastOverride != null)
			{
				await fightBeastOverride?.Invoke();
				return;
			}

			// The crystal fill fraction is the ambush probability; at 0.6 a beast stepping onto
			// the avatar ambushes 60% of the time.
			float ambushChance = region.stats.crystals.percent;

			if (alwaysAllowIgnore)
			{
				wasAvatarMove = true;
			}

			// On a rescue mission, no fight starts until the character has been rescued.
			if (RegionViewController.I.isRescueMission && !RegionViewController.I.didRescueCharacter)
			{
				await RegionViewController.I.choice.ResolveNotYet();
				return;
			}
			else if (UnityEngine.Random.value < ambushChance && !wasAvatarMove)
			{
				region.stats.attackType = RegionStats.AttackType.AmbushedByBeast;
				await RegionViewController.I.choice.ResolveAmbushChoice(wasAvatarMove);
				RegionViewController.I.SetEndCondition(RegionEndCondition.FightInitiatedByBeast);
			}
			else
			{
				region.stats.attackType = wasAvatarMove ? RegionStats.AttackType.AttackBeast : RegionStats.AttackType.AttackRough;
				var sneakChoice = await RegionViewController.I.choice.ResolveSneakChoice(wasAvatarMove);
				if(sneakChoice == RegionChoice.SneakAttack)
				{
					RegionViewController.I.SetEndCondition(RegionEndCondition.FightInitiatedByPlayer);
				}
			}
		}
		/// <summary>
		/// Applies the buff tied to a consumed crystal to the shared beast stats, marks it
		/// activated and notifies listeners.
		/// </summary>
		private void GetBuffed(Region region, int crystalIndex)
		{
			BeastStats beast = RegionViewController.I.beastStats;

			RegionStats.BeastBuff buff = region.stats.beastBuffs[crystalIndex];
			RegionStats.BeastBuffType buffType = buff.type;
			switch (buffType)
			{
				case RegionStats.BeastBuffType.IncreaseStrength:
					beast.strength.Gain(3, false);
					break;
				case RegionStats.BeastBuffType.IncreaseDefense:
					beast.defense.Gain(3, false);
					break;
				case RegionStats.BeastBuffType.IncreaseLevel:
					beast.level.Gain(3, false);
					break;
				case RegionStats.BeastBuffType.DecreaseRampage:
					// Rampage cannot drop below zero; at zero the buff is still marked activated.
					if (beast.aggro > 0)
					{
						beast.aggro.Lose(1);
					}
					else
					{
						Debug.LogWarning("Can't debuff rampage... it's too low.");
					}
					break;
				case RegionStats.BeastBuffType.IncreaseSpeed:
					speed++;
					break;
			}

			buff.wasActivated = true;

			region.stats.onUpdateBuff?.Invoke(buff);
		}
	}
}
