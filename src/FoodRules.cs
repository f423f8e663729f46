using System.Collections.Generic;

namespace FoodStackPlus
{
    public enum EatAction
    {
        Deny,
        AddNew,
        Refresh
    }

    public static class FoodRules
    {
        // What eating the given food would do, with its parameters:
        //   target  the serving to refresh (Refresh only)
        //
        // Rule order:
        //   1. a free slot and fewer than the max servings -> add a new serving
        //   2. a serving of this food can be eaten again    -> refresh the one with the least time left
        //   3. below the max servings                       -> refresh the most depleted serving of any food
        //   4. otherwise                                    -> deny
        // With RefreshWhenFull off, only step 1 applies: eating again is denied until a food runs
        // out.
        public static EatAction Decide(Player player, ItemDrop.ItemData item, out Player.Food target, out bool sameFoodActive)
        {
            target = null;
            List<Player.Food> foods = player.GetFoods();
            string name = item.m_shared.m_name;

            int sameCount = 0;
            foreach (Player.Food f in foods)
            {
                // Servings are matched by the shared display name, not by prefab.
                if (f.m_item.m_shared.m_name == name)
                    sameCount++;
            }
            // Tells CanEat which denial message to show.
            sameFoodActive = sameCount > 0;

            int maxSame = ModConfig.MaxSameFood;

            // 1. free slot
            if (foods.Count < ModConfig.MaxSlots && sameCount < maxSame)
                return EatAction.AddNew;

            if (!ModConfig.RefreshWhenFull)
                return EatAction.Deny;

            // 2. refresh the serving of this food closest to running out
            target = MostDepleted(foods, f => f.m_item.m_shared.m_name == name);
            // Step 3 only runs when no serving of this food can be refreshed and the food is still
            // below its serving limit.
            if (target == null && sameCount < maxSame)
            {
                // 3. otherwise refresh the most depleted serving of any food
                target = MostDepleted(foods, f => true);
            }

            return target == null ? EatAction.Deny : EatAction.Refresh;
        }

        // The serving that has been eaten for the longest, i.e. the one with the least time
        // left, among the servings allowed by the filter and not blocked by the CanEatAgain
        // vanilla rule.
        private static Player.Food MostDepleted(List<Player.Food> foods, System.Func<Player.Food, bool> filter)
        {
            Player.Food best = null;
            foreach (Player.Food f in foods)
            {
                if (!filter(f) || !f.CanEatAgain()) continue;
                // Strictly less keeps the first found on ties.
                if (best == null || f.m_time < best.m_time)
                    best = f;
            }
            return best;
        }

        public static void Fill(Player.Food food, ItemDrop.ItemData item)
        {
            // Falls back to the shared name when the item has no drop prefab.
            food.m_name = item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name;
            food.m_item = item;
            // Reads the shared burn time, so a new or refreshed serving gets the scaled duration.
            food.m_time = item.m_shared.m_foodBurnTime;
            food.m_health = item.m_shared.m_food;
            food.m_stamina = item.m_shared.m_foodStamina;
            food.m_eitr = item.m_shared.m_foodEitr;
        }
    }
}
