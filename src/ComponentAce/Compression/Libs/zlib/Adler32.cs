/*
 * Computes an Adler-32 checksum over len bytes of buf, starting at index, and continues from a
 * previous checksum value. The running sums are reduced modulo BASE only once per block of at most
 * NMAX bytes, which keeps the inner loop free of divisions.
 */
namespace ComponentAce.Compression.Libs.zlib {
	sealed class Adler32
	{
		// largest prime smaller than 65536
		private static readonly int BASE = 65521;
		// NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
		private static readonly int NMAX = 5552;

        internal long adler32(long adler, byte[] buf, int index, int len)
        {
            if (buf == null)
            {
                // A null buffer returns 1, the Adler-32 starting value, so callers can call with
                // null to get the seed.
                return 1L;
            }

            // Splitting the incoming value lets a checksum continue across calls: the low half is
            // the byte sum s1 and the high half is the running sum of sums s2.
            long s1 = adler & 0xffff;
            long s2 = (adler >> 16) & 0xffff;

            while (len > 0)
            {
                // Blocks are capped at NMAX so s2 cannot overflow before the modulo step. For
                // example, len 6000 runs as a block of 5552 and then a block of 448.
                int k = len < NMAX ? len : NMAX;
                len -= k;
                while (k >= 16)
                {
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    k -= 16;
                }
                if (k > 0)
                {
                    do
                    {
                        s1 += buf[index++] & 0xff; s2 += s1;
                    }
                    while (--k != 0);
                }
                s1 %= BASE;
                s2 %= BASE;
            }
            // Recombines the two sums with s2 in the high 16 bits; both are already below BASE.
            return ((s2 << 16) | s1);
        }
	}
}
