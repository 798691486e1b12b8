using Game.Utils;
using Xunit;

public class CritPRNGTests
{
    // With a base chance of one half, a miss raises the chance to one (the next roll always hits),
    // and a hit drops it back to one half, so misses keep coming but never two in a row.
    [Fact]
    public void ChanceGrowsAfterAMissAndFallsBackAfterAHit()
    {
        MersenneTwister.seed(20240601);
        var crit = new CritPRNG(0.5f);
        int misses = 0;
        bool lastMissed = false;
        for (int i = 0; i < 1000; i++)
        {
            bool hit = crit.IsCriticalStrike();
            Assert.False(!hit && lastMissed, "two misses in a row at roll " + i);
            lastMissed = !hit;
            if (!hit)
                misses++;
        }
        Assert.InRange(misses, 200, 400);
    }
}
