using System;
using System.Threading.Tasks;

namespace BeastBreaker.Resources
{
    /// <summary>
    /// What one change of a resource did.
    /// </summary>
    public class ResourceChangeRecord
    {
        public int changeAmount;
    }

    /// <summary>
    /// A counter from 0 up to max (max -1: no upper bound). Gains raise onGain with what changed;
    /// any change raises onChanged for views. Reads as its amount where an int is expected.
    /// </summary>
    public class Resource
    {
        public int amount { get; private set; }
        public int max { get; private set; }
        public bool showMax;

        public AsyncCallback<ResourceChangeRecord> onGain = new AsyncCallback<ResourceChangeRecord>();
        public event Action onChanged;

        public bool hasMax => max >= 0;
        public float percent => max > 0 ? (float)amount / max : 0f;

        /// <param name="showMax">Whether views show the amount as "amount/max".</param>
        public Resource(int amount, int max = -1, bool showMax = true)
        {
            this.max = max;
            this.showMax = showMax;
            this.amount = Clamp(amount);
        }

        /// <summary>
        /// Adds amount (capped at max unless clampToMax is false) and returns whether the amount
        /// increased; onGain runs, awaited, only then.
        /// </summary>
        public async Task<bool> Gain(int amount = 1, bool clampToMax = true)
        {
            int previous = this.amount;
            int next = previous + Math.Max(0, amount);
            this.amount = clampToMax ? Clamp(next) : next;

            int change = this.amount - previous;
            if (change <= 0) return false;

            onChanged?.Invoke();
            await onGain.Invoke(new ResourceChangeRecord() { changeAmount = change });
            return true;
        }

        public void Lose(int amount)
        {
            SetAmount(this.amount - amount);
        }

        public void SetAmount(int amount)
        {
            int next = Clamp(amount);
            if (next == this.amount) return;
            this.amount = next;
            onChanged?.Invoke();
        }

        public static implicit operator int(Resource resource) => resource.amount;

        public override string ToString() => showMax && hasMax ? $"{amount}/{max}" : amount.ToString();

        private int Clamp(int value)
        {
            if (value < 0) return 0;
            return hasMax && value > max ? max : value;
        }
    }
}
