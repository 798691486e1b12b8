using UnityEngine;

namespace Magic
{
    public static class Wand
    {
        /// <summary>
        /// Shows the privacy policy at the given address.
        /// </summary>
        public static void OpenPrivacy(string url)
        {
            Application.OpenURL(url);
        }
    }
}
