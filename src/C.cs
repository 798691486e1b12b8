/*
 * Shared constants for sides, sorting layers and save names, plus a character shift over printable
 * ASCII. roll shifts characters up and unroll shifts them down, and make_byte and make_string
 * apply unroll to every character of a string.
 */
using System.Text;

public static class C
{
    public const int TOP = 0;
    public const int RIGHT = 1;
    public const int BOTTOM = 2;
    public const int LEFT = 3;

    public const int WORLD_LAYER = 50;
    public const int BASE_LAYER = 110;
    public const int HERO_LAYER = 120;

    public const string SAVE_NAME = "player.sav";
    public const string SAVE_NAME_BAK0 = "player-000.sav";
    /// <summary>
    /// Backup names are zero-padded to three digits; index 4 gives player-004.sav.
    /// </summary>
    public const string SAVE_NAME_BAK_FMT = "player-{0:D3}.sav";
    public const int SAVE_NAME_BAK_MIN = 1;
    public const int SAVE_NAME_BAK_NB = 10;
    public const string SYNC_NAME = "player";

    private static readonly int LOW = 32;
    private static readonly int HIGH = 126;

    public static StringBuilder sb = new StringBuilder(64);

    /// <summary>
    /// Adds N and wraps anything past 126 back to 32; 125 with N 3 gives 128, which wraps to 33.
    /// Only one wrap is applied, so the result stays in range only for inputs in 32..126 and N up
    /// to 95.
    /// </summary>
    public static int roll(int c, int N)
    {
        c += N;
        if(c > HIGH) return LOW + (c - HIGH) - 1;
        return c;
    }

    /// <summary>
    /// The inverse of roll: 33 with N 3 gives 30, which wraps to 125.
    /// </summary>
    public static int unroll(int c, int N)
    {
        c -= N;
        if(c < LOW) return HIGH - (LOW - c) + 1;
        return c;
    }

    public static byte[] make_byte(string s, int N)
    {
        byte[] bytes = new byte[s.Length];
        for(int i = 0, cnt = s.Length; i < cnt; i++)
        {
            bytes[i] = (byte)unroll(s[i], N);
        }
        return bytes;
    }

    public static string make_string(string s, int N)
    {
        // The shared builder is cleared first, so each call returns only its own characters.
        sb.Length = 0;
        for(int i = 0, cnt = s.Length; i < cnt; i++)
        {
            sb.Append((char)unroll(s[i], N));
        }
        return sb.ToString();
    }
}
