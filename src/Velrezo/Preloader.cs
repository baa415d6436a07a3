using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Velrezo
{
    /// <summary>
    /// The loading screen of the boot view: shows the percent in its "Percent" text.
    /// </summary>
    public class Preloader : MonoBehaviour
    {
        public void LoadingPercent(int percent)
        {
            Utility.Find<Text>(this, "Percent").text = $"{percent}%";
        }

        public IEnumerator Completed()
        {
            LoadingPercent(100);
            yield return null;
        }
    }
}
