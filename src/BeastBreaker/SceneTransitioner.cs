using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// Moves the game to another scene with the given data plus the transition metadata. Only the
    /// tracking scene exists here, so a transition is reported: printed as "[scene] -> {scene}"
    /// with the data handed over, and raised through onTransition for the host.
    /// </summary>
    public class SceneTransitioner : MonoBehaviour
    {
        public class SceneTransitionMetadata
        {
            public bool justLoadedSave;
            public SceneID from;

            public override string ToString() => $"SceneTransitionMetadata(from {from}, justLoadedSave {justLoadedSave})";
        }

        public static event Action<SceneID, SceneData> onTransition;

        public SceneID currentScene = SceneID.Tracking;
        public bool isSceneSetUp { get; private set; }

        public void TransitionToScene(SceneID scene, params object[] data)
        {
            var items = new List<object>(data ?? new object[0]);
            items.Add(new SceneTransitionMetadata() { from = currentScene });
            var sceneData = new SceneData(items.ToArray());

            Console.WriteLine($"[scene] -> {scene}");
            foreach (object item in sceneData.data)
            {
                Console.WriteLine($"[scene]    {item}");
            }

            currentScene = scene;
            isSceneSetUp = false;
            onTransition?.Invoke(scene, sceneData);
        }

        /// <summary>
        /// Called by the new scene once it has built itself; ends the transition.
        /// </summary>
        public Task MarkSceneAsSetUp()
        {
            isSceneSetUp = true;
            Debug.Log($"Scene {currentScene} is set up");
            return Task.CompletedTask;
        }
    }
}
