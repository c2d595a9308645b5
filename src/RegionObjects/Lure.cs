/*
 * A region object type with no behaviour beyond its RegionObject base.
 */
using BeastBreaker.Data;
using UnityEngine;

namespace BeastBreaker.RegionObjects
{
   public class Lure : Expedition.RegionObject
   {
      
   }

}
