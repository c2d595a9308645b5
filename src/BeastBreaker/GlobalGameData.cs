using BeastBreaker.Data;
using BeastBreaker.Dialogue;

namespace BeastBreaker
{
    /// <summary>
    /// The persistent game state: the player's avatar data, the dialogue progress and the
    /// expedition under way. A fresh game is started on Awake when no data was given.
    /// </summary>
    public class GlobalGameData : VoSingleton<GlobalGameData>
    {
        public static bool isValid => I != null && I.avatarData != null;

        public AvatarData avatarData;
        public DialogueManager dialogueManager;
        public ExpeditionData selectedExpedition { get; set; }

        public override void Awake()
        {
            base.Awake();
            if (avatarData == null) NewGame();
            if (dialogueManager == null) dialogueManager = new DialogueManager();
        }

        /// <summary>
        /// Starts over: fresh avatar data and dialogue progress, no expedition selected.
        /// </summary>
        public void NewGame()
        {
            avatarData = new AvatarData();
            dialogueManager = new DialogueManager();
            selectedExpedition = null;
        }
    }
}
