/*
 * Builds the fixed map for the second tutorial in a region created with size argument 3: five
 * Material1 cells, one each of Material2 and Material3, six obstacles, two towers, three
 * corruption pools, the settlement and the beast. Placement tasks are awaited together before
 * SpawnAllObjects runs, and cell visibility is not touched here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen;

namespace BeastBreaker.Expedition.Tutorials {
  public class Tutorial2Generator : MonoBehaviour, IRegionGenerator {
    public async Task<Region> Generate(int seed) {
      var tasks = new List<Task>();
      var region = new Region(3);

      // Same placement helper as Tutorial1Generator: fixed coords use that cell, null coords pick
      // a random cell the prefab accepts, and a missing cell is logged and skipped.
      void SetObjectPrefab(RegionObjectType type, Vector3Int? coords) {
        var objectPrefab = RegionViewController.I.objectPrefabs[type];
        var cell = coords != null
          ? region.GetCell(coords.Value)
          : region.allCells.PickRandom(c => objectPrefab.IsValidCell(c, region));
        if (cell == null) {
          Debug.LogWarning($"Couldn't spawn {objectPrefab.name}!");
          return;
        }
        tasks.Add(region.SetObjectPrefab(objectPrefab, cell.coords));
      }

      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(-2, -1, 3));
      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(-2, 0, 2));
      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(-1, 3, -2));
      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(2, -1, -1));
      SetObjectPrefab(RegionObjectType.Material1, new Vector3Int(3, -3, 0));
      SetObjectPrefab(RegionObjectType.Material2, new Vector3Int(0, 1, -1));
      SetObjectPrefab(RegionObjectType.Material3, new Vector3Int(1, -1, 0));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(-3, 3, 0));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(-2, 1, 1));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(1, -2, 1));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(1, 2, -3));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(2, 1, -3));
      SetObjectPrefab(RegionObjectType.Obstacle, new Vector3Int(3, -1, -2));
      SetObjectPrefab(RegionObjectType.Tower, new Vector3Int(0, -1, 1));
      SetObjectPrefab(RegionObjectType.Tower, new Vector3Int(0, 2, -2));
      SetObjectPrefab(RegionObjectType.CorruptionPool, new Vector3Int(-3, 2, 1));
      SetObjectPrefab(RegionObjectType.CorruptionPool, new Vector3Int(1, -3, 2));
      SetObjectPrefab(RegionObjectType.CorruptionPool, new Vector3Int(3, 0, -3));
      // Tutorial2Phase1 finds this as the settlement closest to the origin and blocks moves from
      // it to its neighbours.
      SetObjectPrefab(RegionObjectType.Settlement, new Vector3Int(0, -3, 3));
      SetObjectPrefab(RegionObjectType.Beast, new Vector3Int(1, 1, -2));

      // Placement tasks run together; spawning waits for all of them.
      await Task.WhenAll(tasks);
      await region.SpawnAllObjects();

      return region;
    }
  }
}
