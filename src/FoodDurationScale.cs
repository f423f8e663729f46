using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace FoodStackPlus
{
    // The food burn time (m_foodBurnTime) is shared ItemData data, so it is multiplied once,
    // remembering the vanilla value so the setting can be changed again afterwards without
    // compounding. Both Awake and CopyOtherDB are patched.
    public static class FoodDurationScale
    {
        /// <summary>
        /// Keyed by prefab name, so the first value seen stays the base even if Apply runs again on
        /// an already scaled database.
        /// </summary>
        private static readonly Dictionary<string, float> original = new Dictionary<string, float>();
        /// <summary>
        /// The multiplier last written to shared data, so OnConfigChanged can rescale running
        /// timers by the change alone.
        /// </summary>
        private static float applied = 1f;

        public static void Apply(ObjectDB db)
        {
            if (db == null || db.m_items == null) return;

            float m = ModConfig.DurationMultiplier;
            foreach (GameObject go in db.m_items)
            {
                if (go == null) continue;
                ItemDrop drop = go.GetComponent<ItemDrop>();
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;

                // Food items only.
                if (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f) continue;

                float baseBurn;
                // Only the first sighting is stored; later calls scale from it, so 1.5 then 3
                // gives base*3, not base*4.5.
                if (!original.TryGetValue(go.name, out baseBurn))
                {
                    baseBurn = shared.m_foodBurnTime;
                    original[go.name] = baseBurn;
                }
                // Foods with a burn time of zero or less are left as they are.
                if (baseBurn > 0f) shared.m_foodBurnTime = baseBurn * m;
            }

            applied = m;
        }

        // Re-apply when the setting changes and scale the running servings by the same ratio.
        public static void OnConfigChanged()
        {
            float before = applied;
            Apply(ObjectDB.instance);
            // Example: applied 1.5 to 3 gives a ratio of 2, so a serving with 600 s left gets 1200
            // s.
            float ratio = applied / before;
            // Apply always sets applied to a value of at least 0.1, so before is never zero here.
            if (ratio == 1f || Player.m_localPlayer == null) return;

            // Only the local player's servings are rescaled.
            foreach (Player.Food f in Player.m_localPlayer.GetFoods())
                f.m_time *= ratio;
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class AwakePatch
        {
            [HarmonyPostfix]
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(ObjectDB __instance) { Apply(__instance); }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class CopyPatch
        {
            [HarmonyPostfix]
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(ObjectDB __instance) { Apply(__instance); }
        }
    }
}
