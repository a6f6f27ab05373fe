/*
 * Text-button list that loads its prefab from ResourceLoader under "Prefabs/UI/Slabs" as
 * "TextButtonSlabPrefab" on every GetPrefabForItem call, ignoring getPrefabForItem.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TextButtonAutoListScript : DelegateAutoListScript<ITextSlabContent, TextButtonSlabScript>
    {
        protected override TextButtonSlabScript GetPrefabForItem(ITextSlabContent item)
        {
            return ResourceLoader<TextButtonSlabScript>.GetResource("Prefabs/UI/Slabs", "TextButtonSlabPrefab", false);
        }

    }
}
