/*
 * Declares a popup type that adds no behaviour beyond BaseUI.
 */
using Velrezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Girl
{
    public class AdsLoadingUI : BaseUI
    {
    }
}
