using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeastBreaker;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using Galnefen;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeastBreaker.Tests
{
    /// <summary>
    /// Builds the tracking scene as the example does and records the scene hand-offs and what is
    /// printed; each test starts from a fresh engine world.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneSetup scene;
        protected readonly List<(SceneID scene, SceneData data)> transitions = new List<(SceneID, SceneData)>();
        protected readonly StringWriter printed = new StringWriter();
        readonly TextWriter output = Console.Out;

        protected SceneTest()
        {
            EngineHost.Reset();
            GalnefenInput.Reset();
            SceneTransitioner.onTransition += OnTransition;
            Console.SetOut(printed);
        }

        /// <summary>The sounds printed so far, without the "[sound] " prefix.</summary>
        protected List<string> Sounds() => printed.ToString().Split('\n').Where(l => l.StartsWith("[sound] ")).Select(l => l[8..].TrimEnd('\r')).ToList();

        /// <summary>The empty cell nearest the party that it can walk to (and that passes the filter, if given).</summary>
        protected RegionCell NearestFree(Func<RegionCell, bool> filter = null)
        {
            var region = scene.rvc.region;
            var here = region.GetCell(scene.rvc.avatarCoords);
            return region.allCells.Where(c => c.regionObject == null && c != here && (filter?.Invoke(c) ?? true)).OrderBy(c => region.GetDistance(c.coords, here.coords))
                .First(c => region.GetPath(here, c) != null);
        }

        void OnTransition(SceneID id, SceneData data) => transitions.Add((id, data));

        /// <summary>Builds the scene and hands RegionViewController its expedition.</summary>
        protected SceneSetup StartRegion(string biome = "forest", string location = null, string quest = null,
            string[] companions = null, bool unlockedConditions = false, string clueQuest = null, TestSetupKeys testSetup = null)
        {
            scene = SceneSetup.Build(testSetup);
            if (testSetup != null) return scene;
            scene.SetUpAvatar(companions, unlockedConditions: unlockedConditions, clueQuestKey: clueQuest, biomeKey: biome);
            scene.StartRegion(biome, location, quest);
            return scene;
        }

        public void Dispose()
        {
            SceneTransitioner.onTransition -= OnTransition;
            Console.SetOut(output);
            EngineHost.Reset();
        }
    }
}
