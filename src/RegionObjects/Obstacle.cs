/*
 * A region object that only adds a blockMoveSound event field.
 */
using FMODUnity;

namespace BeastBreaker.RegionObjects
{
    public class Obstacle : Expedition.RegionObject
    {
        [EventRef]
        public string blockMoveSound;
    }
}
