/*
 * Wraps one shared Random, seeded from the millisecond part of the current time (0 to 999), with
 * helpers for ints, floats, doubles and shuffling.
 */
using System;
using System.Collections.Generic;

namespace thaums {
    static class RNG {
        private static Random random;

        static RNG() {
            random = new Random(DateTime.UtcNow.Millisecond);
        }

        public static int NextInt() {
            return random.Next();
        }

        public static int NextInt(int maxValue) {
            return random.Next(maxValue);
        }

        public static float NextFloat() {
            return (float)random.NextDouble();
        }

        public static double NextDouble() {
            return random.NextDouble();
        }

        /// <summary>
        /// Fisher–Yates in place: each slot from the end swaps with a random slot at or below it.
        /// With 3 items, slot 2 swaps with 0–2, then slot 1 with 0–1.
        /// </summary>
        public static void Shuffle<T>(List<T> source) {
            var n = source.Count;
            while (n > 1) {
                n--;
                var k = NextInt(n + 1);
                T value = source[k];
                source[k] = source[n];
                source[n] = value;
            }
        }

        /// <summary>
        /// Copies into a new list first, so the source keeps its order.
        /// </summary>
        public static IList<T> Shuffle<T>(IEnumerable<T> source) {
            var list = new List<T>();
            foreach (var item in source)
                list.Add(item);

            Shuffle(list);
            return list;
        }
    }
}
