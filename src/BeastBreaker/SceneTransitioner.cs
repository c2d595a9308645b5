using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// Moves the game to another scene with the given data plus the transition metadata. Only the
    /// tracking scene exists here, so a transition is raised through onTransition for the host.
    /// </summary>
    public class SceneTransitioner : MonoBehaviour
    {
        public class SceneTransitionMetadata
        {
            public bool justLoadedSave;
            public SceneID from;
        }

        public static event Action<SceneID, SceneData> onTransition;

        public SceneID currentScene = SceneID.Tracking;

        public void TransitionToScene(SceneID scene, params object[] data)
        {
            var items = new List<object>(data ?? new object[0]);
            items.Add(new SceneTransitionMetadata() { from = currentScene });
            var sceneData = new SceneData(items.ToArray());

            currentScene = scene;
            onTransition?.Invoke(scene, sceneData);
        }

        /// <summary>
        /// Called by the new scene once it has built itself; ends the transition.
        /// </summary>
        public Task MarkSceneAsSetUp()
        {
            Debug.Log($"Scene {currentScene} is set up");
            return Task.CompletedTask;
        }
    }
}
