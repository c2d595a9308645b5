using System;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using UnityEngine;

namespace BeastBreaker.Shared.Tutorial
{
    /// <summary>
    /// Base of a tutorial prefab: Init (on Awake) sets up its phases, which run in order; each
    /// NextPhase ends the current phase and begins the next. Before the first NextPhase no phase
    /// runs (currentPhaseIndex -1).
    /// </summary>
    public abstract class TutorialController : MonoBehaviour
    {
        public virtual bool shouldShowScoringScreen => false;

        protected int currentPhaseIndex { get; private set; } = -1;

        private TutorialPhase[] phases;

        protected virtual void Awake()
        {
            Init();
        }

        protected abstract void Init();

        public abstract Task ShowConvo(AssetReferenceDialogueData dialogueData);

        protected void SetupPhases(params TutorialPhase[] phases)
        {
            this.phases = phases;
            foreach (var phase in phases) phase.controller = this;
        }

        protected internal void NextPhase()
        {
            if (currentPhaseIndex >= 0) phases[currentPhaseIndex].OnEnd();
            currentPhaseIndex++;
            Debug.Log($"{name}: tutorial phase {currentPhaseIndex + 1} of {phases.Length}");
            phases[currentPhaseIndex].OnBegin();
        }
    }

    /// <summary>
    /// One step of a tutorial, serialized inside its controller.
    /// </summary>
    [Serializable]
    public abstract class TutorialPhase
    {
        [NonSerialized] internal TutorialController controller;

        public abstract void OnBegin();

        public abstract void OnEnd();

        protected Task ShowConvo(AssetReferenceDialogueData dialogueData) => controller.ShowConvo(dialogueData);

        protected void NextPhase() => controller.NextPhase();
    }
}
