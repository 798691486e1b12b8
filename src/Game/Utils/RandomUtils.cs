/*
 * Picks stone colors at random from a bit mask of allowed colors, drawing numbers from the static
 * MersenneTwister generator. GenerateColorMask counts the mask's set bits, draws a 1-based
 * position among them and scans the low bits for that bit. A static field remembers the last
 * result so an immediate repeat can be rejected.
 */
namespace Game.Utils{

    /// <summary>
    /// Generates random stuff like colors etc
    /// </summary>
    public class RandomUtils {
            public RandomUtils() {
            }

            #region PRIVATE METHODS

            /// <summary>
            /// Returns the number of 1's in binary representation of the given number
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            private static int NumBitsSet(int i){
                // This is a parallel bit count: it counts bits in pairs, then in nibbles, and the
                // multiply by 0x1010101 sums the byte counts into the top byte. For example,
                // 0b10110 gives 3.
                i = i - ((i >> 1) & 0x55555555);
                i = (i & 0x33333333) + ((i >> 2) & 0x33333333);
                return (((i + (i >> 4))&0xF0F0F0F)*0x1010101)>>24;
            }
            #endregion
            #region PUBLIC METHODS

            static long color_state = -1;
            static int NumberOfColors = StoneColorExt.Num - 1;

            public static StoneColor GenerateColor(){
                return RandomUtils.GenerateColorMask(StoneColor.Red | StoneColor.Yellow | StoneColor.Blue | StoneColor.Green | StoneColor.Purple | StoneColor.Orange);
            }

            public static StoneColor GenerateColorMask(StoneColor mask){
                int i = 100;    // max retry
                long lower = 1;
                long upper = RandomUtils.NumBitsSet((int) mask);
                int color_mask;
                do {
                    int match = (int)MersenneTwister.generate_uniform( lower, upper );
                    int n = 0;
                    int c = 0;
                    color_mask = 0;
                    // Only the lowest NumberOfColors bits are scanned. For example, mask 0b10110
                    // with match 2 passes bit 1, stops at bit 2 and gives 4.
                    for( ; n < NumberOfColors; n++ ) {
                        if( ((color_mask = (1 << n)) & (int)mask) != 0) {
                            if (++c == match) break;
                        }
                    }
                    if(color_mask == 0)
                        UnityEngine.Application.Quit();
                    // After 100 draws, Debug.Break pauses the editor and the loop ends with the
                    // last color found.
                    if (--i == 0) {
                        UnityEngine.Debug.Break();
                        break;
                    }
                } while( upper > 2 && color_mask == color_state );
                color_state = color_mask;
                return (StoneColor) ( color_mask );
            }

            #endregion
    } // class RandomUtils
} // namespace Game.Utils
