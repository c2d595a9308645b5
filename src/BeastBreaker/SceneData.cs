namespace BeastBreaker
{
    public enum SceneID
    {
        SettlementMain,
        Tracking,
        Battle,
    }

    /// <summary>
    /// Implemented by the objects of a scene that take the data the previous scene handed over.
    /// </summary>
    public interface ISceneDataReceiver
    {
        void OnReceivedData(SceneData data);
    }

    /// <summary>
    /// What one scene hands to the next: any objects, looked up by type.
    /// </summary>
    public class SceneData
    {
        public readonly object[] data;

        public SceneData(params object[] data)
        {
            this.data = data ?? new object[0];
        }

        /// <summary>
        /// The first item of type T, or null when there is none.
        /// </summary>
        public T GetData<T>()
        {
            foreach (object item in data)
            {
                if (item is T match) return match;
            }
            return default;
        }
    }
}
