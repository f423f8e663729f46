/*
 * While the mod is enabled, this replaces the game's CanEat and EatFood with the mod's slot and
 * serving rules; when it is off, the original methods run. Both prefixes ask FoodRules.Decide what
 * eating would do. EatFood then adds a serving or overwrites the chosen one, records stats and
 * runs the player's non-public UpdateFood through a cached reflection handle.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace FoodStackPlus
{
    internal static class PlayerPatches
    {
        /// <summary>
        /// Looked up once; UpdateFood is not public, so EatFood can only reach it through this
        /// MethodInfo.
        /// </summary>
        private static readonly MethodInfo UpdateFood =
            AccessTools.Method(typeof(Player), "UpdateFood");

        [HarmonyPatch(typeof(Player), "CanEat")]
        private static class CanEatPatch
        {
            /// <summary>
            /// Returning false skips the original CanEat, so __result is the only answer the game
            /// gets.
            /// </summary>
            private static bool Prefix(Player __instance, ItemDrop.ItemData item, bool showMessages, ref bool __result)
            {
                if (!ModConfig.Enabled) return true;

                Player.Food target;
                bool sameFoodActive;
                EatAction action = FoodRules.Decide(__instance, item, out target, out sameFoodActive);

                __result = action != EatAction.Deny;
                if (!__result && showMessages)
                {
                    // When a serving of this food is already active, the localized $msg_nomore
                    // message with the item name appears; otherwise $msg_isfull does.
                    if (sameFoodActive)
                        __instance.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_nomore", new string[]
                        {
                            item.m_shared.m_name
                        }), 0, null);
                    else
                        __instance.Message(MessageHud.MessageType.Center, "$msg_isfull", 0, null);
                }
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "EatFood")]
        private static class EatFoodPatch
        {
            /// <summary>
            /// Decide runs again here instead of reusing CanEat's answer, so the target comes from
            /// the food list as it is at the moment of eating.
            /// </summary>
            private static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (!ModConfig.Enabled) return true;

                Player.Food target;
                bool sameFoodActive;
                EatAction action = FoodRules.Decide(__instance, item, out target, out sameFoodActive);
                if (action == EatAction.Deny)
                {
                    __result = false;
                    return false;
                }

                // Same wording as the base method.
                string msg = "";
                if (item.m_shared.m_food > 0f)
                    msg = msg + " +" + item.m_shared.m_food.ToString() + " $item_food_health ";
                if (item.m_shared.m_foodStamina > 0f)
                    msg = msg + " +" + item.m_shared.m_foodStamina.ToString() + " $item_food_stamina ";
                if (item.m_shared.m_foodEitr > 0f)
                    msg = msg + " +" + item.m_shared.m_foodEitr.ToString() + " $item_food_eitr ";
                __instance.Message(MessageHud.MessageType.Center, msg, 0, null);

                if (action == EatAction.AddNew)
                {
                    Player.Food food = new Player.Food();
                    FoodRules.Fill(food, item);
                    __instance.GetFoods().Add(food);
                }
                else
                {
                    // Refresh overwrites the chosen serving in place, resetting its timer and
                    // bonuses to this item's values even when that serving was a different food.
                    FoodRules.Fill(target, item);
                }

                Game.instance.IncrementPlayerStat(PlayerStatType.FoodEaten, 1f, false);
                Game.instance.GetPlayerProfile().IncrementStatFoodEaten(item.m_shared.m_name, 1f, item.m_cheated);
                UpdateFood.Invoke(__instance, new object[]
                {
                    0f,
                    true
                });

                __result = true;
                // Returning false skips the original EatFood, so only the changes made here take
                // effect.
                return false;
            }
        }
    }
}
