using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Shows a list of icons and contained planets of a mapobject and a list of warnings
    /// </summary>
    [ExecuteAlways]
    public class MapObjectWarningAreaScript : MonoBehaviour
    {
        public IconTextAutoListScript warningList;

        /// <summary>
        /// ResetDisplay follows Initialize so the list redraws with the new warnings.
        /// </summary>
        public void Initialzie(IContainer<IIconTextSlabData> warnings, MapObject obj)
        {
            warningList.Initialize(warnings);
            warningList.ResetDisplay();
        }
    }
}
