/*
 * Drives the player's unit view by managing two weapon slots and the direction attacks face. Each
 * slot holds either a default weapon script already in the scene or one instantiated from a prefab
 * under that slot's locator. A parallel array of prefab names makes a repeated equip of the same
 * weapon do nothing. FaceTarget turns a stored facing vector toward a target, and Simulate writes
 * that vector back onto the facing transform every step, so the stored vector decides where
 * attacks point.
 */
using Infrastructure;

using System;

using UnityEngine;

namespace RalsaNo
{
    public class PlayerCharacterScript : UnitScript
    {
        /// <summary>
        /// Initialize sets this to the most recently initialized player script.
        /// </summary>
        public static PlayerCharacterScript Instance;
        [SerializeField] private MechWeaponScript[] defaultWeaponScripts = new MechWeaponScript[2];
        [SerializeField] private Transform[] weaponLocators= new Transform[2];
        [SerializeField] private AttackCallbackScript attackCallbackScript;
        public InteractionDetectorScript interactionDetector;
        public Transform attackFacingTransform;

        Vector3 lastAttackFacing = Vector3.forward;
        /// <summary>
        /// Initialize fills slot 0 from the equipped melee weapon and slot 1 from the ranged
        /// weapon. Every index used with these arrays must be 0 or 1.
        /// </summary>
        MechWeaponScript[] currentWeaponScripts = new MechWeaponScript[2] ;
        /// <summary>
        /// Holds "~Default~" while a slot uses its default script and the loaded prefab name
        /// otherwise. RemoveWeaponScript nulls it between swaps.
        /// </summary>
        string[] currentWeaponPrefabs = new string[2];

        // -------------------- UnitScript
        public override void Initialize(IUnitDisplayInstance unitDisplay, Unit unit, UnitDisplayManager unitDisplayManager)
        {
            base.Initialize(unitDisplay, unit, unitDisplayManager);
            lastAttackFacing = attackFacingTransform.forward;
            Instance = this;
            // Both defaults are initialized once here and later only toggled active, so
            // AddWeaponScript never initializes them again.
            currentWeaponPrefabs[0] = "~Default~";
            currentWeaponScripts[0] = defaultWeaponScripts[0];
            defaultWeaponScripts[0].Initialize(unitAnimator, attackCallbackScript, attackFacingTransform);

            currentWeaponPrefabs[1] = "~Default~";
            currentWeaponScripts[1] = defaultWeaponScripts[1];
            defaultWeaponScripts[1].Initialize(unitAnimator, attackCallbackScript, attackFacingTransform);

            if (PlayerCharacter.Instance != null)
            {
                SetWeapon(0, PlayerCharacter.Instance.PlayerEquipment.ActiveWeapons[PlayerEquipment.MeleeWeaponBehaviourIndex]);
                SetWeapon(1, PlayerCharacter.Instance.PlayerEquipment.ActiveWeapons[PlayerEquipment.RangedWeaponBehaviourIndex]);
            }
        }

        // -------------------- public API
        public void FaceTarget(WorldPosition wantedFacing, float deltaTime = float.MaxValue)
        {
            Vector3 from = lastAttackFacing;
            Vector3 to = wantedFacing.ToVector3(from.y);
            // The turn per call is capped at 25 radians per second times deltaTime, so 0.02 s
            // allows 0.5 rad. The default float.MaxValue removes the cap and snaps straight to the
            // target. A magnitude delta of 0 keeps the length of the current facing.
            Vector3 newFacing = Vector3.RotateTowards(from, to, 25f * deltaTime, 0f);
            attackFacingTransform.forward = newFacing;

            lastAttackFacing = newFacing;
        }

        public void PerformAttack(MechWeaponScript script, Action createProjectileCallback)
        {
            SetAttackingMode(true);
            script.PerformAttack(createProjectileCallback);
        }

        public void SetAttackingMode(bool val)
        {
            unitAnimator.SetBool("Attacking", val);
        }

        // -------------------- UnitScript
        public override void Simulate(float deltaTime, float unscaledTime)
        {
            base.Simulate(deltaTime, unscaledTime);
            attackFacingTransform.forward = lastAttackFacing;
        }

        public void SetWeapon(int index, ItemComponentWeapon weapon)
        {
            // Initialize marks both slots as default, so equipping a weapon whose prefab name is
            // "~Default~" on top of them does nothing.
            if (weapon.WeaponPrefabName == currentWeaponPrefabs[index])
            {
                return;
            }

            RemoveWeaponScript(index);
            AddWeaponScript(index, weapon);            
        }

        public MechWeaponScript GetWeaponScript(int index) => currentWeaponScripts[index];

        // -------------------- Misc
        private void RemoveWeaponScript(int index)
        {
            // Default scripts are reused, so they are only deactivated, while instantiated ones
            // are destroyed.
            if (currentWeaponScripts[index] == defaultWeaponScripts[index])
            {
                currentWeaponScripts[index].gameObject.SetActive(false);
            }
            else
            {
                Destroy(currentWeaponScripts[index].gameObject);
            }
            currentWeaponScripts[index] = null;
            currentWeaponPrefabs[index] = null;
        }

        private void AddWeaponScript(int index, ItemComponentWeapon weapon)
        {
            string weaponPrefab = weapon.WeaponPrefabName;
            MechWeaponScript script = null;
            if (weaponPrefab == "~Default~")
            {
                script = defaultWeaponScripts[index];
            }
            else
            {
                MechWeaponScript weaponScriptPrefab = ResourceLoader<MechWeaponScript>.GetResource("Prefabs/Mech", weaponPrefab);
                // A missing prefab falls back to the slot's default and records "~Default~". A
                // later SetWeapon with the same missing name then does not match, so it tries the
                // load again.
                if (weaponScriptPrefab == null)
                {
                    Utils.LogException($"Can't find weapon prefab: {weaponPrefab}");
                    script = defaultWeaponScripts[index];
                    weaponPrefab = "~Default~";
                }
                else
                {
                    var parent = weaponLocators[index];
                    script = Utils.InstantiateChild(weaponScriptPrefab, parent);
                    script.Initialize(unitAnimator, attackCallbackScript, attackFacingTransform);
                }
            }
            currentWeaponPrefabs[index] = weaponPrefab;
            currentWeaponScripts[index] = script;
            // Reactivates a default script that RemoveWeaponScript deactivated.
            script.gameObject.SetActive(true);
        }
    }
}
