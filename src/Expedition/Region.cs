/*
 * Models a hexagonal expedition map in cube coordinates, where a cell exists only if x + y + z ==
 * 0 and every axis lies within [-size, size]. The constructor creates one RegionCell per valid
 * coordinate and then links neighbors, and the queries scan these cells for objects by type, range
 * or distance. Objects go through two phases: SetObjectPrefab stores prefab references during
 * setup, SpawnAllObjects swaps each for an inactive instance and sets objectsSpawned, and
 * SpawnObject, MoveObject and DestroyObject then change objects through RegionCell.SetObject.
 * GetPath runs A* over the same neighbor offsets.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

#endregion

namespace BeastBreaker.Expedition {
    public class Region {
        /// <summary>
        /// Each offset sums to zero, so adding one to a coordinate keeps it on the hex plane,
        /// though the result may lie outside the map.
        /// </summary>
        public static Vector3Int[] neighborDirs = new[] {
                new Vector3Int(0, -1, 1),
                new Vector3Int(1, -1, 0),
                new Vector3Int(1, 0, -1),
                new Vector3Int(0, 1, -1),
                new Vector3Int(-1, 1, 0),
                new Vector3Int(-1, 0, 1), };

        /// <summary>
        /// Holds only the cells inside the radius, and a missing key is how GetCell reports an
        /// off-map coordinate as null.
        /// </summary>
        private readonly Dictionary<Vector3Int, RegionCell> map;
        /// <summary>
        /// Radius in steps from the origin, so there are 3n(n+1)+1 cells: a size of 2 gives 3*2*3+1
        /// = 19.
        /// </summary>
        public int size { get; }
        public RegionStats stats { get; }
        /// <summary>
        /// Read only to log misuse of the setup and runtime spawning methods, and it never blocks
        /// either one.
        /// </summary>
        private bool objectsSpawned;

        /// <summary>
        /// Copies the cells into a new list on every access.
        /// </summary>
        public List<RegionCell> allCells => map.Values.ToList();

        public Region(int size) {
            this.size = size;
            stats = new RegionStats();

            map = new Dictionary<Vector3Int, RegionCell>();

            List<Vector3Int> coordsInRange = GetCoordsInRange(Vector3Int.zero, size);
            foreach (Vector3Int coords in coordsInRange) {
                RegionCell cell = new RegionCell(this, coords);
                map[coords] = cell;
            }

            // Every cell is created before any link is made, because GetCell must already find
            // each neighbor in the map; edge cells end up with fewer than six neighbors.
            foreach (RegionCell cell in allCells) {
                foreach (Vector3Int dir in neighborDirs) {
                    RegionCell neighbor = GetCell(cell.coords + dir);
                    if (neighbor != null) {
                        cell.neighbors.Add(neighbor);
                    }
                }
            }
        }

        public RegionCell GetCell(Vector3Int coords) {
            if (!map.ContainsKey(coords)) {
                return null;
            }

            return map[coords];
        }

        public int GetObjectCount(RegionObjectType type) {
            return GetAllObjectsOfType(type).Count;
        }

        public List<RegionObject> GetAllObjectsOfType(RegionObjectType type) {
            List<RegionCell> cells = allCells
                    .Where(c => c.regionObject != null && c.regionObject.type == type).ToList();
            List<RegionObject> objs = new List<RegionObject>();
            foreach (RegionCell cell in cells) {
                objs.Add(cell.regionObject);
            }

            return objs;
        }

        public List<RegionCell> GetAllCellsWithObject(RegionObjectType type) {
            return allCells.Where(c => c.regionObject != null && c.regionObject.type == type).ToList();
        }

        public bool IsObjectInRange(
            Vector3Int center, int distance, RegionObjectType objectType) {
            return GetCellsInRange(center, distance)
                    .Any(c => c.regionObject != null && c.regionObject.type == objectType);
        }

        /// <summary>
        /// Returns null when no cell holds a listed type, and also when types is empty. On a tie
        /// the first candidate is kept, because only a strictly smaller distance replaces it.
        /// </summary>
        public RegionObject GetClosestObject(Vector3Int center, params RegionObjectType[] types) {
            List<RegionCell> candidates = allCells
                    .Where(c => c.regionObject != null && types.Contains(c.regionObject.type))
                    .ToList();
            int currentMinDist = int.MaxValue;
            RegionObject closest = null;
            foreach (RegionCell cell in candidates) {
                int dist = GetDistance(cell.coords, center);
                if (dist < currentMinDist) {
                    currentMinDist = dist;
                    closest = cell.regionObject;
                }
            }

            return closest;
        }
        
        /// <summary>
        /// GetCoordsInRange only yields validated coordinates, so no null reaches the list, and
        /// near an edge the result is smaller than a full hexagon.
        /// </summary>
        public List<RegionCell> GetCellsInRange(Vector3Int center, int distance) {
            List<RegionCell> res = new List<RegionCell>();
            foreach (Vector3Int coords in GetCoordsInRange(center, distance)) {
                res.Add(GetCell(coords));
            }

            return res;
        }
        
        /// <summary>
        /// Tries the whole cube of offsets and keeps those on the x + y + z == 0 plane that land on
        /// the map. For distance 1 around an interior center, this leaves the center and its six
        /// neighbors, 7 of the 27 tried.
        /// </summary>
        public List<Vector3Int> GetCoordsInRange(Vector3Int center, int distance) {
            List<Vector3Int> res = new List<Vector3Int>();
            for (int x = -distance; x <= distance; x++) {
                for (int y = -distance; y <= distance; y++) {
                    for (int z = -distance; z <= distance; z++) {
                        if (x + y + z == 0) {
                            Vector3Int coordsToAdd = center + new Vector3Int(x, y, z);
                            if (IsValidCoords(coordsToAdd)) {
                                res.Add(coordsToAdd);
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Hex distance is the largest absolute axis difference: (0,0,0) to (2,-1,-1) gives
        /// max(2,1,1) = 2 steps.
        /// </summary>
        public int GetDistance(Vector3Int coords1, Vector3Int coords2) {
            return Mathf.Max(
                Mathf.Abs(coords1.x - coords2.x), Mathf.Abs(coords1.y - coords2.y),
                Mathf.Abs(coords1.z - coords2.z));
        }

        /// <summary>
        /// For size 1, (1,-1,0) passes, while (1,1,-2) is on the plane but fails because z is below
        /// -1.
        /// </summary>
        public bool IsValidCoords(Vector3Int coords) {
            if (coords.x + coords.y + coords.z != 0) {
                return false;
            }

            if (coords.x < -size || coords.x > size) {
                return false;
            }

            if (coords.y < -size || coords.y > size) {
                return false;
            }

            if (coords.z < -size || coords.z > size) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runtime path: the inactive instance is handed to the cell, which writes its coords and
        /// fires the cell's callbacks. The error log does not stop a call made during setup.
        /// </summary>
        public RegionObject SpawnObject(RegionObject prefab, Vector3Int coords) {
            if (!objectsSpawned) {
                Debug.LogError("Trying to spawn object during setup! Use SetObjectPrefab instead.");
            }

            RegionObject obj = UnityEngine.Object.Instantiate(prefab);
            obj.gameObject.SetActive(false);

            RegionCell cell = GetCell(coords);
            cell.SetObject(obj);

            return obj;
        }

        /// <summary>
        /// The prefab itself is stored with isPrefab set, so its coords are not written and no
        /// callbacks fire until SpawnAllObjects replaces it.
        /// </summary>
        public async Task SetObjectPrefab(RegionObject prefab, Vector3Int coords) {
            if (objectsSpawned) {
                Debug.LogError(
                    "Trying to set object prefab after they have all been spawned. Use SpawnObject instead.");
            }

            RegionCell cell = GetCell(coords);
            await cell.SetObject(prefab, true);
        }

        /// <summary>
        /// Every stored prefab is cloned inactive and placed back on the same cell. The SetObject
        /// calls run together, and the flag is set only after all of them finish.
        /// </summary>
        public async Task SpawnAllObjects() {
            if (objectsSpawned) {
                Debug.LogError("Objects already spawned!");
            }

            List<Task> tasks = new List<Task>();
            foreach (RegionCell cell in allCells) {
                if (cell.regionObject != null) {
            
                    RegionObject newObj = UnityEngine.Object.Instantiate(cell.regionObject);
                    newObj.gameObject.SetActive(false);
                    tasks.Add(cell.SetObject(newObj));
                }
            }

            await Task.WhenAll(tasks);

            objectsSpawned = true;
        }

        /// <summary>
        /// The old cell is found through obj.coords before the new cell's SetObject rewrites them,
        /// so these two awaits must stay in this order.
        /// </summary>
        public async Task MoveObject(RegionObject obj, Vector3Int coords) {
            await GetCell(obj.coords).SetObject(null);

            RegionCell cell = GetCell(coords);
            await cell.SetObject(obj);
        }

        /// <summary>
        /// Clearing the cell first means OnDestroyed runs with the object already gone from the
        /// map.
        /// </summary>
        public async Task DestroyObject(RegionObject obj) {
            await GetCell(obj.coords).SetObject(null);
            await obj.OnDestroyed(this);
        }

        /// <summary>
        /// When supplied, the validator decides alone whether an occupied neighbor may be entered,
        /// and the blocksPath check is skipped.
        /// </summary>
        public delegate bool PathCellValidator(RegionObject obj);

        /// <summary>
        /// A* with a cost of 1 per step and pixel distance as the heuristic. An occupied neighbor
        /// is skipped when the validator (or, without one, blocksPath) rejects it, or when its
        /// exact runtime type is in avoidTypes. Empty cells are never skipped, and the end cell is
        /// tested like any other, so an occupied end that fails yields null.
        /// </summary>
        public List<RegionCell> GetPath(
            RegionCell start, RegionCell end, PathCellValidator validator = null,
            params Type[] avoidTypes) {
            HashSet<RegionCell> closedSet = new HashSet<RegionCell>();
            HashSet<RegionCell> openSet = new HashSet<RegionCell>();
            Dictionary<RegionCell, RegionCell> cameFrom = new Dictionary<RegionCell, RegionCell>();
            Dictionary<RegionCell, float> gScore = new Dictionary<RegionCell, float>();
            Dictionary<RegionCell, float> fScore = new Dictionary<RegionCell, float>();

            openSet.Add(start);
            gScore[start] = 0;
            fScore[start] = GetHeuristicEstimate(start, end);

            int count;
            // Each pass expands one cell. The loop does not stop on reaching end; it runs until
            // the open set empties or 100 cells are expanded, and then uses whatever routes
            // cameFrom holds.
            for (count = 0; openSet.Count > 0 && count < 100; count++) {
                float minF = float.MaxValue;
                RegionCell current = null;
                // The lowest-f open cell is found by a linear scan, and on equal f the first one
                // enumerated wins.
                foreach (RegionCell c in openSet) {
                    if (fScore[c] < minF) {
                        minF = fScore[c];
                        current = c;
                    }
                }

                openSet.Remove(current);
                closedSet.Add(current);

                foreach (Vector3Int dir in neighborDirs) {
                    RegionCell neighbor = GetCell(current.coords + dir);

                    if (neighbor == null) {
                        continue;
                    }

                    if (neighbor.regionObject != null) {
                        if (validator != null) {
                            if (!validator(neighbor.regionObject)) {
                                continue;
                            }
                        } else if (neighbor.regionObject.blocksPath) {
                            continue;
                        }

                        if (avoidTypes.Contains(neighbor.regionObject.GetType())) {
                            continue;
                        }
                    }

                    if (closedSet.Contains(neighbor)) {
                        continue;
                    }

                    float tentativeGScore = gScore[current] + 1;

                    // A newly seen neighbor is always recorded, while an open one is updated only
                    // when this route is strictly shorter.
                    if (!openSet.Contains(neighbor)) {
                        openSet.Add(neighbor);
                    } else if (tentativeGScore >= gScore[neighbor]) {
                        continue;
                    }

                    cameFrom[neighbor] = current;
                    gScore[neighbor] = tentativeGScore;
                    fScore[neighbor] = gScore[neighbor] + GetHeuristicEstimate(neighbor, end);
                }
            }

            if (count >= 100) {
                Debug.LogError("Got stuck in infinite loop in GetPath()");
            }

            // Start never gets a cameFrom entry, so when start equals end the result is null.
            if (!cameFrom.ContainsKey(end)) {
                return null;
            }

            // Follows cameFrom back from end to start, which has no entry, then reverses, so the
            // path runs start to end with both included.
            List<RegionCell> path = new List<RegionCell>();
            RegionCell cell = end;
            while (cell != null) {
                path.Add(cell);
                if (cameFrom.ContainsKey(cell)) {
                    cell = cameFrom[cell];
                }
                else {
                    cell = null;
                }
            }

            path.Reverse();
            return path;
        }

        /// <summary>
        /// Pixel distance between the two cells.
        /// </summary>
        private float GetHeuristicEstimate(RegionCell a, RegionCell b) {
            return (a.GetPixelPosition() - b.GetPixelPosition()).magnitude;
        }
    }
}
