/*
 * Computes a 32-bit hash of a string. hashlittle encodes the text as UTF-8 and adds it 12 bytes at
 * a time into three uint accumulators, scrambling them with mix after each full block. It then
 * adds the last 1 to 12 bytes and runs final, whose c is the result. mix, final and rot only touch
 * the values passed to them, so the class holds no state. The two private converters separately
 * pack a byte array into little-endian 32-bit words or big-endian 16-bit words.
 */
using System.Text;
using Generic = System.Collections.Generic;
using TELLAVEL;


namespace TELLAVEL
{
    public class Hash
    {

        public Hash()
        {

        }

        /// <summary>
        /// Scrambles the state between full blocks with six rounds. Each round subtracts one word
        /// from another, xors in a rotated copy of a third word and adds to that third word, so
        /// input bits spread across all three words. hashlittle never applies it to the last block.
        /// </summary>
        private void mix(ref uint a, ref uint b, ref uint c)
        {
            a = a - c; a = a ^ rot(c, 4); c = c + b;
            b = b - a; b = b ^ rot(a, 6); a = a + c;
            c = c - b; c = c ^ rot(b, 8); b = b + a;
            a = a - c; a = a ^ rot(c, 16); c = c + b;
            b = b - a; b = b ^ rot(a, 19); a = a + c;
            c = c - b; c = c ^ rot(b, 4); b = b + a;
        }

        /// <summary>
        /// Runs once after the last block has been added. The seven steps must stay in this order,
        /// because each one reads the word the step before it just changed.
        /// </summary>
        private void final(ref uint a, ref uint b, ref uint c)
        {
            c = c ^ b; c = c - rot(b, 14);
            a = a ^ c; a = a - rot(c, 11);
            b = b ^ a; b = b - rot(a, 25);
            c = c ^ b; c = c - rot(b, 16);
            a = a ^ c; a = a - rot(c, 4);
            b = b ^ a; b = b - rot(a, 14);
            c = c ^ b; c = c - rot(b, 24);
        }

        /// <summary>
        /// Rotates x left by k bits, wrapping the high bits round to the bottom; e.g.
        /// rot(0x80000001, 4) gives 0x00000018. Callers pass k from 4 to 25.
        /// </summary>
        private uint rot(uint x, int k)
        {
            return ((x << k) | (x >> (32 - k)));
        }


        /// <summary>
        /// The same string and initval always give the same value. URL must not be null, because
        /// Encoding.GetBytes throws on null.
        /// </summary>
        public uint hashlittle(string URL, int initval)
        {
            uint a, b, c, u;
            byte[] key = System.Text.Encoding.UTF8.GetBytes(URL);

            int length = key.Length;

            // The byte length is folded into the seed, so inputs that differ only by trailing zero
            // bytes still hash differently, since those bytes add nothing to the words. The sum is
            // formed as a long and cast to uint, which keeps its low 32 bits under the default
            // unchecked context.
            uint seed = (uint)(0xdeadbeef + length + initval);

            c = seed;
            b = seed;
            a = seed;
            u = 0;

            // The test is > 12 so that a last block of exactly 12 bytes goes to the switch and
            // final instead of mix. E.g. with 25 bytes, two passes consume 24 and the switch adds
            // the remaining 1.
            while (length > 12)
            {
                // Bytes are added in little-endian order: key[u] is the low byte of a and key[u +
                // 3] its high byte, then the same for b and c.
                a += (uint)key[u];
                a += ((uint)key[u + 1]) << 8;
                a += ((uint)key[u + 2]) << 16;
                a += ((uint)key[u + 3]) << 24;
                b += (uint)key[u + 4];
                b += ((uint)key[u + 5]) << 8;
                b += ((uint)key[u + 6]) << 16;
                b += ((uint)key[u + 7]) << 24;
                c += (uint)key[u + 8];
                c += ((uint)key[u + 9]) << 8;
                c += ((uint)key[u + 10]) << 16;
                c += ((uint)key[u + 11]) << 24;

                mix(ref a, ref b, ref c);
                length = length - 12;
                u = u + 12;
            }
            // length is now 0 to 12. Each case adds the remaining bytes at the positions a full
            // block would give them, so missing bytes count as zero. E.g. "abc" has length 3, so a
            // gains 0x61 + (0x62 << 8) + (0x63 << 16) = 0x636261.
            switch (length)
            {
                case 12:
                    c += ((uint)key[u + 11]) << 24;
                    c += ((uint)key[u + 10]) << 16;
                    c += ((uint)key[u + 9]) << 8;
                    c += (uint)key[u + 8];
                    b += ((uint)key[u + 7]) << 24;
                    b += ((uint)key[u + 6]) << 16;
                    b += ((uint)key[u + 5]) << 8;
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 11:
                    c += ((uint)key[u + 10]) << 16;
                    c += ((uint)key[u + 9]) << 8;
                    c += (uint)key[u + 8];
                    b += ((uint)key[u + 7]) << 24;
                    b += ((uint)key[u + 6]) << 16;
                    b += ((uint)key[u + 5]) << 8;
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 10:
                    c += ((uint)key[u + 9]) << 8;
                    c += (uint)key[u + 8];
                    b += ((uint)key[u + 7]) << 24;
                    b += ((uint)key[u + 6]) << 16;
                    b += ((uint)key[u + 5]) << 8;
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 9:
                    c += ((uint)key[u + 8]);
                    b += ((uint)key[u + 7]) << 24;
                    b += ((uint)key[u + 6]) << 16;
                    b += ((uint)key[u + 5]) << 8;
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 8:
                    b += ((uint)key[u + 7]) << 24;
                    b += ((uint)key[u + 6]) << 16;
                    b += ((uint)key[u + 5]) << 8;
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 7:
                    b += ((uint)key[u + 6]) << 16;
                    b += ((uint)key[u + 5]) << 8;
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 6:
                    b += ((uint)key[u + 5]) << 8;
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 5:
                    b += (uint)key[u + 4];
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 4:
                    a += ((uint)key[u + 3]) << 24;
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 3:
                    a += ((uint)key[u + 2]) << 16;
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 2:
                    a += ((uint)key[u + 1]) << 8;
                    a += (uint)key[u + 0];
                    break;
                case 1:
                    a += (uint)key[u + 0];
                    break;
                // The loop always leaves 1 to 12 bytes for a non-empty key, so this case is
                // reached only for an empty string. final is skipped and the hash is just the
                // seed, 0xdeadbeef + initval.
                case 0:
                    return c;
                default:
                    break;
            }

            final(ref a, ref b, ref c);
            return c;
        }


        /// <summary>
        /// Packs bytes into little-endian 32-bit words, with byteArray[i] as the lowest byte of
        /// word i / 4. The array has Length / 4 + 1 entries, so 8 bytes give three words, the last
        /// one 0. 5 bytes give two words, the second holding only byteArray[4].
        /// </summary>
        private uint[] GetIntArrayFromByteArray(byte[] byteArray)
        {
            uint[] wordArray = new uint[byteArray.Length / 4 + 1];

            for (int i = 0; i < byteArray.Length; i += 4)
            {

                // More than 3 bytes left fill a whole word. Otherwise exactly one of the checks
                // below matches, and the 1 to 3 trailing bytes fill the low end of the last word.
                if (byteArray.Length - i > 3)
                {
                    wordArray[(i / 4)] |= ((uint)byteArray[i + 3]) << 24;
                    wordArray[(i / 4)] |= ((uint)byteArray[i + 2]) << 16;
                    wordArray[(i / 4)] |= ((uint)byteArray[i + 1]) << 8;
                    wordArray[(i / 4)] |= byteArray[i];
                }

                else
                {
                    if ((byteArray.Length - i) == 3)
                    {
                        wordArray[(i / 4)] |= ((uint)byteArray[i + 2]) << 16;
                        wordArray[(i / 4)] |= ((uint)byteArray[i + 1]) << 8;
                        wordArray[(i / 4)] |= byteArray[i];
                    }
                    if ((byteArray.Length - i) == 2)
                    {
                        wordArray[(i / 4)] |= ((uint)byteArray[i + 1]) << 8;
                        wordArray[(i / 4)] |= byteArray[i];
                    }
                    if ((byteArray.Length - i) == 1)
                    {
                        wordArray[(i / 4)] |= byteArray[i];
                    }
                }
            }

            return wordArray;
        }

        /// <summary>
        /// Packs byte pairs into 16-bit words with the first byte high. The array has Length / 2 +
        /// 1 entries, so {0x12, 0x34, 0x56} gives {0x1234, 0x0056}.
        /// </summary>
        private ushort[] GetIntArrayFromByteArray16(byte[] byteArray)
        {
            ushort[] wordArray = new ushort[(byteArray.Length / 2 + 1)];

            for (int i = 0; i < byteArray.Length; i += 2)
            {
                if (byteArray.Length - i > 1)
                {
                    wordArray[i / 2] |= (ushort)(byteArray[i] << 8);
                    wordArray[i / 2] |= byteArray[i + 1];
                }
                else
                {
                    // A lone trailing byte lands in the low 8 bits, not the high 8 bits it would
                    // take as the first byte of a pair.
                    wordArray[i / 2] |= byteArray[i];
                }
            }

            return wordArray;
        }
    }

}
