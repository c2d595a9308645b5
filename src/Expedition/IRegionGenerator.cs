/*
 * Builds a random region from a seed. DefaultRegionGenerator seeds Unity's global random generator
 * once, then makes attempts. Each attempt creates a grid and gives every configured object type a
 * random count in its range. It places each object on a random valid cell and waits for all
 * placements. It then checks that the settlement can reach every open cell and that the beast can
 * reach every corruption pool. Any failed placement or check starts a new attempt with the count
 * increased, continuing the seeded sequence rather than reseeding. Once maxGenerationAttempts is
 * reached a RegionGenerationException is thrown, and only a passing region has its objects
 * spawned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker.RegionObjects;
using Galnefen;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public interface IRegionGenerator
    {
        Task<Region> Generate(int seed);
    }

    /// <summary>
    /// Thrown by DefaultRegionGenerator when no attempt produces a valid region.
    /// </summary>
    internal class RegionGenerationException : Exception
    {
        public RegionGenerationException() { }
        public RegionGenerationException(string message) : base(message) { }
        public RegionGenerationException(string message, Exception inner) : base(message, inner) { }
    }
    
    public class DefaultRegionGenerator : MonoBehaviour, IRegionGenerator
    {
        [Serializable]
        public class GenerateObject
        {
            public RegionObjectType type;
            /// <summary>
            /// Both bounds are inclusive counts for how many of this type to place.
            /// </summary>
            public int minCount = 1;
            public int maxCount = 1;
        }

        /// <summary>
        /// Passed straight to the Region constructor for every attempt.
        /// </summary>
        public int gridSize = 5;
        public List<GenerateObject> objects;
        
        /// <summary>
        /// With 50, attempts 0 to 49 run and the 50th call throws, reporting 50 attempts.
        /// </summary>
        private int maxGenerationAttempts = 50;

        public async Task<Region> Generate(int randomSeed)
        {
            UnityEngine.Random.InitState(randomSeed);
            return await TryGenerating();
        }

        private async Task<Region> TryGenerating(int numAttempts = 0)
        {
            // numAttempts counts the attempts already made, and each retry recurses with it
            // increased by one.
            if (numAttempts >= maxGenerationAttempts)
            {
                throw new RegionGenerationException($"Could not generate region after {numAttempts} attempts");
            }
            
            var region = new Region(gridSize);
            
            // Build up a list of all objects to spawn. If there's not enough space to reach min count for an object, start over.
            var tasks = new List<Task>();
            foreach (var obj in objects)
            {
                // Integer Range excludes its maximum, so one is added: minCount 1 and maxCount 3
                // gives 1, 2 or 3.
                var target = UnityEngine.Random.Range(obj.minCount, obj.maxCount + 1);
                for (int i = 0; i < target; i++)
                {
                    // Object prefabs are looked up by type on the region view controller.
                    var objectPrefab = RegionViewController.I.objectPrefabs[obj.type];
                    // PickRandom yields null when no cell passes the prefab's validity check,
                    // which fails this attempt.
                    var candidate = region.allCells.PickRandom(c => objectPrefab.IsValidCell(c, region));
                    if (candidate == null)
                    {
                        Debug.LogWarning($"{numAttempts}: Couldn't spawn {objectPrefab.name}! Regenerating!");
                        return await TryGenerating(numAttempts+1);
                    }
                    
                    tasks.Add(region.SetObjectPrefab(objectPrefab, candidate.coords));
                }
            }

            // The reachability checks read each cell's object, so every placement must finish
            // first.
            await Task.WhenAll(tasks);
            
            if (!CanSettlementReachAllCells(region))
            {
                Debug.LogWarning($"{numAttempts}: Settlement can't reach all cells! Regenerating!");
                return await TryGenerating(numAttempts+1);
            }

            if (!CanBeastReachAllCrystals(region))
            {
                Debug.LogWarning($"{numAttempts}: Beast can't reach all crystals! Regenerating!");
                return await TryGenerating(numAttempts+1);
            }

            // Objects are spawned only once the region has passed every check.
            await region.SpawnAllObjects();
            
            return region;
        }

        private bool CanSettlementReachAllCells(Region region)
        {
            var settlementCells = region.GetAllCellsWithObject(RegionObjectType.Settlement);
            // A region without a settlement is passed, with only a warning.
            if (settlementCells.Count == 0)
            {
                Debug.LogWarning("No settlement!");
                return true;
            }

            // Only the first settlement is used as the path origin.
            var settlementCell = settlementCells[0];
            foreach (var cell in region.allCells)
            {
                if (cell != settlementCell)
                {
                    // If there's no object or the object doesn't block pathing, we should check pathing
                    if (!cell.regionObject || (!cell.regionObject.blocksPath && !cell.regionObject.blocksPathOfBeast))
                    {
                        // If we can't reach a cell, then return false
                        if (region.GetPath(settlementCell, cell) == null)
                            return false;
                    }
                }
            }

            return true;
        }

        private bool CanBeastReachAllCrystals(Region region)
        {
            // A region without a beast passes, and a region with no corruption pools passes too.
            var beastCells = region.GetAllCellsWithObject(RegionObjectType.Beast);
            if (beastCells.Count == 0)
            {
                Debug.LogWarning("No beast!");
                return true;
            }

            var beastCell = beastCells[0];
            var corruptionCells = region.GetAllCellsWithObject(RegionObjectType.CorruptionPool);
            
            foreach (var corruptionCell in corruptionCells)
            {
                // Each pool needs a path from the first beast, with this list of object types also
                // given to the path search; one unreachable pool fails the attempt.
                var path = region.GetPath(beastCell, corruptionCell, null, new[] { typeof(Settlement), typeof(SpawnSite), typeof(Character), typeof(Clue)});
                
                if (path == null)
                    return false;
            }
            
            return true;
        }
    }
}
