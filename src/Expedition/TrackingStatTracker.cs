/*
 * Counts per-expedition statistics in a StatTracker by listening to region events. Start registers
 * four stats and waits for RegionViewController's onStarted. At that point it subscribes to
 * material gains, crystal gains, beast trait reveals and each chosen companion's onUsed. OnDestroy
 * removes the same handlers; the removal is skipped if the region controller is gone, and the
 * resource handlers are also skipped if its stats are gone. allStats exposes the tracker's stats.
 */
using BeastBreaker.Data;
using BeastBreaker.Shared.StatTracking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class TrackingStatTracker : MonoBehaviour
    {
        public IEnumerable<StatData> allStats => tracker.allStats;

        private readonly StatTracker tracker = new StatTracker();

        private void Start()
        {
            // Subscriptions to stats wait for onStarted, when RegionViewController's stats and
            // companions are read.
            RegionViewController.I.onStarted += OnStarted;

            tracker.RegisterStat(StatId.ExperiencesDeclined);
            tracker.RegisterStat(StatId.BeastsSlain);
            tracker.RegisterStat(StatId.MaterialsTaken);
            tracker.RegisterStat(StatId.CrystalsUsed);
        }

        private void OnDestroy()
        {
            if (RegionViewController.I == null) return;

            if (RegionViewController.I.stats != null)
            {
                RegionViewController.I.stats.materials.onGain -= OnMaterialsGained;
                RegionViewController.I.stats.crystals.onGain -= OnCrystalAbsorbed;
            }
            RegionViewController.I.onBeastTraitRevealed -= OnBeastTraitRevealed;

            foreach (var companion in RegionViewController.I.chosenCompanions)
            {
                companion.onUsed -= OnCompanionUsed;
            }
        }

        private void OnStarted()
        {
            // Unsubscribes itself so the setup runs once.
            RegionViewController.I.onStarted -= OnStarted;

            RegionViewController.I.stats.materials.onGain += OnMaterialsGained;
            RegionViewController.I.stats.crystals.onGain += OnCrystalAbsorbed;
            RegionViewController.I.onBeastTraitRevealed += OnBeastTraitRevealed;

            foreach (var companion in RegionViewController.I.chosenCompanions)
            {
                companion.onUsed += OnCompanionUsed;
            }

            // CrystalsUsed starts at the crystal maximum, and OnCrystalAbsorbed passes the negated
            // changeAmount for every crystal gain.
            tracker.ModifyStat(StatId.CrystalsUsed, RegionViewController.I.stats.crystals.max);
        }

        private void OnBeastTraitRevealed(RegionViewController.RevealDetail revealDetail)
        {
            // WanderTimer reveals are excluded; every other reveal adds one to BeastsSlain.
            if (revealDetail == RegionViewController.RevealDetail.WanderTimer) return;
            tracker.ModifyStat(StatId.BeastsSlain, 1);
        }

        private void OnMaterialsGained(Resources.ResourceChangeRecord record)
        {
            // Each material gain adds its changeAmount to MaterialsTaken.
            tracker.ModifyStat(StatId.MaterialsTaken, record.changeAmount);
        }

        private void OnCrystalAbsorbed(Resources.ResourceChangeRecord record)
        {
            tracker.ModifyStat(StatId.CrystalsUsed, -record.changeAmount);
        }

        private void OnCompanionUsed()
        {
            // Each companion use adds one to ExperiencesDeclined.
            tracker.ModifyStat(StatId.ExperiencesDeclined, 1);
        }
    }
}
