using System.Threading.Tasks;
using Galnefen;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// Game-wide services: the scene transitioner and the pause menu. Missing pieces are built on
    /// first use; the pause menu is a closed child "PauseMenu" with the buttons "Resume" and
    /// "Abandon".
    /// </summary>
    public class BBToolbox : VoSingleton<BBToolbox>
    {
        public SceneTransitioner sceneTransitioner;
        public PauseMenu pauseMenu;

        public override void Awake()
        {
            base.Awake();
            if (sceneTransitioner == null) sceneTransitioner = gameObject.AddComponent<SceneTransitioner>();
        }

        public Task<PauseMenu> GetPauseMenu()
        {
            if (pauseMenu == null) pauseMenu = BuildPauseMenu();
            return Task.FromResult(pauseMenu);
        }

        private PauseMenu BuildPauseMenu()
        {
            var root = new GameObject("PauseMenu");
            root.SetActive(false);
            root.transform.SetParent(transform, false);

            var menu = root.AddComponent<PauseMenu>();
            menu.resumeButton = AddButton(root, "Resume");
            var controller = root.AddComponent<BBPauseMenuController>();
            controller.abandonButton = AddButton(root, "Abandon");
            controller.ToggleAbandonButton(false);
            return menu;
        }

        private static ToggleButton AddButton(GameObject parent, string name)
        {
            var buttonObject = new GameObject(name);
            buttonObject.transform.SetParent(parent.transform, false);
            return buttonObject.AddComponent<ToggleButton>();
        }
    }
}
