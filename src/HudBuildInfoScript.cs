/*
 * Fills the build info panel for one construction type: name, description, hover info, build
 * costs, weight, upkeep, effect icons, free builds and a built/maximum count. Open does all of
 * this at once and keeps the construction. Update then refreshes only the free-build and maximum
 * parts each frame while the panel is active. The costs list is backed by a CostsContainer
 * component added to this GameObject, which Open replaces and Close destroys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class HudBuildInfoScript : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI objName;
        [SerializeField] protected TextMeshProUGUI objDesc;
        [SerializeField] protected HoverFromDelegate infoHover;

        [SerializeField] protected IconTextAutoListScript upkeepList;
        [SerializeField] protected GameObject upkeepArea;

        [SerializeField] protected IconTextAutoListScript benefitsList;
        [SerializeField] protected IconTextAutoListScript costsList;
        [SerializeField] protected GameObject costsListObj;
        [SerializeField] protected TextMeshProUGUI freeText;
        [SerializeField] protected TextMeshProUGUI weightText;
        [SerializeField] protected GameObject freeTextObj;
        [SerializeField] protected GameObject maxAmountObj;
        [SerializeField] protected TextMeshProUGUI maxAmountText;
        
        /// <summary>
        /// Feeds costsList. Open destroys the previous one before adding a new one, so each Open
        /// starts from fresh costs.
        /// </summary>
        protected CostsContainer costsAdapter;
        protected ConstructionType construction;

        private void Update()
        {
            // Free builds and built counts can change while the panel stays open, so they are
            // re-read every frame rather than only in Open.
            if (gameObject.activeInHierarchy && construction != null)
            {
                UpdateFreeBuildings();
            }
        }

        public void Close()
        {
            if (costsAdapter != null)
            {
                Destroy(costsAdapter);
            }

            gameObject.SetActive(false);
        }

        public void Open(ConstructionType construction)
        {
            this.construction = construction;
            gameObject.SetActive(true);

            objName.text = construction.Name;
            // Constructions that do not refund get an extra paragraph from the no-refund text key.
            objDesc.text = construction.ConstructedObject.Description +
                           (construction.DoesRefund
                               ? ""
                               : $"\n\n{TextUtils.GetText("general.no-refund-demolish")}");

            // The lambda reads HoverBuildInfo when the hover asks for it, not when Open runs.
            infoHover.Initialize(()=> construction.HoverBuildInfo);

            if (costsAdapter != null)
            {
                Destroy(costsAdapter);
            }

            costsAdapter = gameObject.AddComponent<CostsContainer>();
            // The list shows the modified costs, paired with the shared inventory.
            costsAdapter.Initialize(construction.GetModifiedCosts(), GameUtils.SharedInventory);
            costsList.Initialize(costsAdapter);
            costsList.ResetDisplay();

            var weight = construction.ConstructedObject.Weight;
            // Up to two decimals without trailing zeros: 3 shows "3", 2.5 shows "2.5", 1.234 shows
            // "1.23".
            weightText.text = weight.ToString("0.##");

            // Upkeep is optional on the prefab, and when either field is unassigned this part is
            // skipped.
            if (upkeepArea != null && upkeepList != null)
            {
                var upkeepDisplay = new MyContainer<IIconTextSlabData>();
                var accurateUpkeepContainer = new AccurateInventory();
                var upkeepComps = construction.ConstructedObject.GetComponentConfigsOfType<MapObjectComponentUpkeep>()
                    ?.Values.OfType<MapObjectComponentUpkeep.ComponentConfigData>();

                if (upkeepComps != null)
                {
                    foreach (var upkeepComp in upkeepComps)
                    {
                        // Both the upkeep costs and the assigned costs of every upkeep component
                        // go into one AccurateInventory. One entry is shown per key of its values.
                        accurateUpkeepContainer.Add(upkeepComp.upkeepCosts);
                        accurateUpkeepContainer.Add(AccurateInventory.FromInventory(upkeepComp.assignedCosts));
                    }

                    foreach (var item in accurateUpkeepContainer.values)
                    {
                        // The format puts a literal minus in front, so 1.5 shows "-1.5" and 2
                        // shows "-2".
                        upkeepDisplay.Add(GameUtils.CreateIconTextSlabDataFromItem(item.Key, item.Value.ToString("-0.#")));
                    }
                }

                upkeepList.Initialize(upkeepDisplay);
                upkeepList.ResetDisplay();
                // The area hides when nothing was collected, including when the object has no
                // upkeep component.
                upkeepArea.SetActive(accurateUpkeepContainer.values.Count > 0);
            }

            var container = new MyContainer<IIconTextSlabData>();
            var summedNumberEffects = new Dictionary<string, IconNumberSlabData>();
            // Effect icons are gathered from every component config that implements
            // IHasEffectIcons, and configs without icons are skipped.
            foreach (var dict in construction.ConstructedObject.componentsConfigs.Values)
            {
                foreach (var effectSource in dict.Values.OfType<IHasEffectIcons>())
                {
                    if (effectSource.EffectIcons == null)
                    {
                        continue;
                    }

                    foreach (var effect in effectSource.EffectIcons)
                    {
                        // Summable number effects with the same key are merged into one entry: a
                        // copy of the first instance found, so the later counts are not added into
                        // the construction's config.
                        if (effect is IconNumberSlabData numberSlab && numberSlab.ShouldSum)
                        {
                            if (!summedNumberEffects.ContainsKey(numberSlab.Key))
                            {
                                summedNumberEffects[numberSlab.Key] = new IconNumberSlabData(numberSlab.Icon, numberSlab.Key, numberSlab.Count, numberSlab.Hover) { HideZero = numberSlab.HideZero };
                                continue;
                            }

                            summedNumberEffects[numberSlab.Key].AddCount(numberSlab.Count);
                            continue;
                        }

                        container.Add(effect);
                    }
                }
            }

            // Merged numbers go after all other effects, one entry per key. For example, two
            // configs with the same key and counts 2 and 3 end as one entry of 5.
            foreach (var numberSlab in summedNumberEffects.Values)
            {
                container.Add(numberSlab);
            }

            benefitsList.Initialize(container);
            benefitsList.ResetDisplay();

            UpdateFreeBuildings();
        }

        private void UpdateFreeBuildings()
        {
            // Update can run before the systems exist, and then nothing is changed.
            if (SystemsManager.Instance == null)
            {
                return;
            }
            
            var freeBuildings = SystemsManager.Instance?.GlobalStorageSystem?.GetFreeBuildingsAmount(construction) ?? 0;
            // A free build replaces the cost list with the free-build text, e.g. 2 free builds
            // hides the costs and shows that count.
            costsListObj.SetActive(freeBuildings <= 0);
            freeTextObj.SetActive(freeBuildings > 0);
            freeText.text = TextUtils.GetText("hud.construction.free-builds", freeBuildings);
            // A negative MaxAmount means no limit, so the count line hides.
            if (construction.MaxAmount >= 0)
            {
                maxAmountObj.SetActive(true);
                SystemsManager.Instance.BuildManager.GetHaveMaxBuilding(construction, out var have,
                    out var max);
                maxAmountText.text = TextUtils.GetText("hud.construction.max-amount", GameUtils.GetHaveMaxTextWithColor(have, max));
            }
            else
            {
                maxAmountObj.SetActive(false);
            }
        }
    }
}
