// Stand-in for the Heyzap ads SDK: there is no mediation test suite to show.
namespace Heyzap
{
    public static class HeyzapAds
    {
        public static void ShowMediationTestSuite()
        {
        }
    }
}
