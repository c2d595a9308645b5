namespace BeastBreaker.DebugTools
{
    /// <summary>
    /// One entry of the debug panel: a named action that may ask for input through the panel's
    /// popups. isToggle marks a tool that switches a state on and off.
    /// </summary>
    public abstract class DebugTool
    {
        protected readonly DebugToolViewController viewController;

        protected DebugTool(DebugToolViewController viewController)
        {
            this.viewController = viewController;
        }

        public abstract string name { get; }
        public abstract bool isToggle { get; }

        public abstract void Execute();
    }
}
