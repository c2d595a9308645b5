// Stand-in for the game maker's framework (Galnefen): VoDeck<T>, a deck of cards.
using System;
using System.Collections.Generic;

namespace Galnefen
{
    public class VoDeck<T>
    {
        private readonly List<T> cards = new();

        /// <summary>When set, a drawn card leaves the deck; otherwise it goes back to the bottom.</summary>
        public bool removeDraws;

        public int count => cards.Count;

        public void Add(T item, int copies)
        {
            for (int i = 0; i < copies; i++) cards.Add(item);
        }

        /// <summary>Removes every copy of the item.</summary>
        public void Remove(T item) => cards.RemoveAll(card => EqualityComparer<T>.Default.Equals(card, item));

        public void Shuffle()
        {
            for (int i = cards.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (cards[i], cards[j]) = (cards[j], cards[i]);
            }
        }

        /// <summary>Takes the top card.</summary>
        public T Draw()
        {
            if (cards.Count == 0) throw new InvalidOperationException("Cannot draw from an empty deck");
            T card = cards[0];
            cards.RemoveAt(0);
            if (!removeDraws) cards.Add(card);
            return card;
        }
    }
}
