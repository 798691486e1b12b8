namespace Game.Utils{

    public class MersenneTwister{
        // Period parameters
		private static readonly int N = 624;
        private static readonly int M = 397;
		private static readonly long b32_mask = 0xFFFFFFFFL;
        private static readonly long lower_mask = 0x7FFFFFFFL;
        private static readonly long upper_mask = 0x80000000L;

        /// @brief Seed the generator with the default generator
        public static void seed( long seed ){
            // Only the low 32 bits are kept; longs stand in for unsigned 32-bit words throughout.
            mt[0] = seed & b32_mask;
            for(mti = 1; mti < N; mti++){
                // Each state word derives from the previous one; masking keeps the product within
                // 32 bits.
                mt[mti] = (((1812433253L * (mt[mti - 1] ^ (mt[mti - 1] >> 30))) + mti) & b32_mask); // See Knuth TAOCP Vol2. 3rd Ed. P.106 for multiplier.
            }
        }

        /// @brief Return a non-uniform distribution based on the mersenne twister PRNG
        public static long generate() {
            long y;
            int kk;

            // Refills the whole 624-word state once every word has been consumed; mti starts at
            // N+1 so the first call lands here and seeds with the fixed default.
            if (mti >= N) { /* generate N words at one time */
                if (mti == N+1)   /* if seed() has not been called, */
                    seed(1337); /* a default initial seed is used */

                // First N-M words mix with words M ahead, which are still from the previous
                // generation.
                for (kk=0;kk<N-M;kk++) {
                    y = ((mt[kk]&upper_mask)|(mt[kk+1L]&lower_mask));
                    mt[kk] = mt[kk+M] ^ (y >> 1) ^ mag[(int)(y & 0x1L)];
                }

                // Remaining words wrap around: kk+(M-N) indexes words already regenerated above.
                for (;kk<N-1;kk++) {
                    y = ((mt[kk]&upper_mask)|(mt[kk+1L]&lower_mask));
                    mt[kk] = mt[kk+(M-N)] ^ (y >> 1) ^ mag[(int)(y & 0x1L)];
                }

                y = ((mt[N-1]&upper_mask)|(mt[0]&lower_mask));
                // Last word pairs with mt[0] to close the circle.
                mt[N-1] = mt[M-1] ^ (y >> 1) ^ mag[(int)(y & 0x1L)];

                mti = 0;
            }

            // Tempering shifts; the masks keep results within 32 bits because the shifted values
            // are first restricted by those constants.
            y = mt[mti++];
            y ^= y >> 11;
            y ^= (y << 7) & 0x9D2C5680;
            y ^= (y << 15) & 0xEFC60000;
            y ^= y >> 18;
            return y;
        }

        /// @brief Return a real number in the range [0,1]
        public static double generate_real() {
            // generate() returns 0..2^32-1, so dividing by 2^32-1 can yield exactly 1.0.
            return (double)generate() * (1.0/4294967295.0);
            /* divided by 2^32-1 */
        }

        /// @brief Return a real number in the range [0,1)
        public static double generate_realr() {
            return (double)generate() * (1.0/4294967296.0);
            /* divided by 2^32 */
        }

        /// @brief Return a real number in the range (0,1)
        public static double generate_reallr() {
            return ((double)generate() + 0.5) * (1.0/4294967296.0);
            /* divided by 2^32 */
        }

        /// @brief return a unsigned integer in the range [lower upper]
        public static long generate_uniform(long lower, long upper) {
            // A reversed or empty range returns lower without consuming a random number.
            if(lower >= upper) return lower;
            long range = upper - lower + 1;
            if (range > b32_mask) return lower + generate();
            // Rejects draws at or above the largest multiple of range, so every bucket gets
            // equally many values; e.g. range 6 gives max 4294967292.
            long max = b32_mask - b32_mask % range; //avoid modulo bias implementation

            long r;
            do {
                r = generate();
            } while (r >= max); // repeat the step until the number is acceptable

            // return the number
            return lower + r / (max / range);
        }

        /// @brief return a unsigned integer in the range [lower upper]
        public static int generate_uniformi(int lower, int upper) {
            if(lower >= upper) return lower;
            // Widened to long so upper-lower+1 cannot overflow int when the bounds span the full
            // int range.
            long range = (long) upper - (long) lower + 1;
            if (range > b32_mask) return (int) (((long) lower) + generate());
            long max = b32_mask - b32_mask % range;
            long r;
            do {
                r = generate();
            } while (r >= max);
            return (int) (((long) lower) + r / (max / range));
        }

        private static long[] mt = new long[N];
        private static int mti = N + 1;
        private static long[] mag = new long[] {0, 0x9908b0dfL};
    } // class MersenneTwister
} // namespace Game.Utils
