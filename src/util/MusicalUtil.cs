/*
 * Supplies note-number lists: two fixed ones, and one built from a key signature.
 * GetHarmoneyKeyNumbers turns a signed sharp count (negative for flats) into every note number
 * 0–127 of the affected pitch classes, counting 0 as C.
 */
using System.Collections.Generic;

namespace Scorerol.util
{
    public class MusicalUtil
    {
        public static List<int> GetGeneralLine()
        {
            return new List<int>() { 125, 122, 119, 115, 112, 108, 105, 101, 98, 95, 91, 88, 84, 81, 40, 36, 33, 29, 26, 23, 19, 16, 12, 9, 5, 2 };
        }
        public static List<int> GetImportantLine()
        {
            return new List<int>() { 77, 74, 71, 67, 64, 57, 53, 50, 47, 43 };
        }
        /// <summary>
        /// int.MaxValue and 0 both return an empty list. Sharps add pitch classes in the order 5,
        /// 0, 7, 2, 9, 4, 11 (F C G D A E B), and flats add them in the reverse order 11, 4, 9, 2,
        /// 7, 0, 5. Counts beyond ±7 behave like ±7. E.g. sharpCount 2 gives 5, 17, …, 125 and then
        /// 0, 12, …, 120.
        /// </summary>
        public static List<int> GetHarmoneyKeyNumbers(int sharpCount)
        {
            List<int> keyList = new List<int>();
            if(sharpCount == int.MaxValue)
            {
                return keyList;
            }
            if (sharpCount > 0)
            {
                if (sharpCount >= 1)
                {
                    markUpKey(keyList, 5);
                }
                if (sharpCount >= 2)
                {
                    markUpKey(keyList, 0);
                }
                if (sharpCount >= 3)
                {
                    markUpKey(keyList, 7);
                }
                if (sharpCount >= 4)
                {
                    markUpKey(keyList, 2);
                }
                if (sharpCount >= 5)
                {
                    markUpKey(keyList, 9);
                }
                if (sharpCount >= 6)
                {
                    markUpKey(keyList, 4);
                }
                if (sharpCount >= 7)
                {
                    markUpKey(keyList, 11);
                }
            }
            if (sharpCount < 0)
            {
                if (sharpCount <= -1)
                {
                    markUpKey(keyList, 11);
                }
                if (sharpCount <= -2)
                {
                    markUpKey(keyList, 4);
                }
                if (sharpCount <= -3)
                {
                    markUpKey(keyList, 9);
                }
                if (sharpCount <= -4)
                {
                    markUpKey(keyList, 2);
                }
                if (sharpCount <= -5)
                {
                    markUpKey(keyList, 7);
                }
                if (sharpCount <= -6)
                {
                    markUpKey(keyList, 0);
                }
                if (sharpCount <= -7)
                {
                    markUpKey(keyList, 5);
                }
            }
            return keyList;
        }

        /// <summary>
        /// Adds keyNumber and each octave above it while the value stays below 128; e.g. 11 adds
        /// 11, 23, …, 119. The result follows call order and is not sorted.
        /// </summary>
        private static void markUpKey(List<int> list, int keyNumber)
        {
            for (int i = keyNumber; i < 128; i += 12)
            {
                list.Add(i);
            }
        }
    }
}
