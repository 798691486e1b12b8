/*
 * Crit roll whose chance grows by the base probability after every miss and drops back to the base
 * after a hit; with base 0.1 the chance runs 0.1, 0.2, 0.3 until a crit lands.
 */
namespace Game.Utils
{
	public class CritPRNG
    {
        private float baseProb;
        private float currentProb;

        public CritPRNG(float probability)
        {
            baseProb = probability;
            currentProb = probability;
        }

        public bool IsCriticalStrike()
        {
            double rand = MersenneTwister.generate_real();
            bool hit = rand < currentProb;

            if (hit)
                currentProb = baseProb;
            else
                currentProb += baseProb;

            return hit;
        }
	}
}
