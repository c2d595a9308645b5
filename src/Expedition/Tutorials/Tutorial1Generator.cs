/*
 * Builds the fixed map for the first tutorial: a region created with size argument 2, four
 * materials, two obstacles, a settlement and the beast at set coordinates, with every cell shown.
 * Prefab and visibility tasks are collected, both sets are awaited, and only then are objects
 * spawned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen;

namespace BeastBreaker.Expedition.Tutorials {
  public class Tutorial1Generator : MonoBehaviour, IRegionGenerator {
    public async Task<Region> Generate(int seed) {
      var region = new Region(2);

      var setPrefabTasks = new List<Task>();
      // Looks up the prefab for the type and places it at coords, or on a random cell its
      // IsValidCell accepts when coords is null; with no cell found it logs and skips.
      void SetObjectPrefab(RegionObjectType type, Vector3Int? coords) {
        var objectPrefab = RegionViewController.I.objectPrefabs[type];
        var cell = coords != null
          ? region.GetCell(coords.Value)
          : region.allCells.PickRandom(c => objectPrefab.IsValidCell(c, region));
        if (cell == null) {
          Debug.LogWarning($"Couldn't spawn {objectPrefab.name}!");
          return;
        }
        setPrefabTasks.Add(region.SetObjectPrefab(objectPrefab, cell.coords));
      }

      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(0, 2, -2));
      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(0, -2, 2));
      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(1, -2, 1));
      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(2, 0, -2));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(1, 0, -1));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(1, -1, 0));
      SetObjectPrefab(RegionObjectType.Settlement, new Vector3Int(2, -1, -1));
      SetObjectPrefab(RegionObjectType.Beast, new Vector3Int(-2, 1, 1));

      var setVisibleTasks = new List<Task>();
      foreach (var cell in region.allCells) {
        // Every cell is marked alwaysVisible and shown, unlike Tutorial2Generator, which leaves
        // visibility alone.
        cell.alwaysVisible = true;
        setVisibleTasks.Add(cell.SetVisible(true));
      }

      await Task.WhenAll(setPrefabTasks);
      await Task.WhenAll(setVisibleTasks);
      await region.SpawnAllObjects();

      return region;
    }
  }
}
