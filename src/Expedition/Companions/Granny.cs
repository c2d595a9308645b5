/*
 * Declares a companion type that adds nothing to Companion itself.
 */
namespace BeastBreaker.Expedition.Companions {
  public class Granny : Companion {
  }
}
