/*
 * Tests drive the food-stacking rules through test helpers that reset settings, change single
 * config entries, build items and databases, spawn a player with a HUD, advance time and capture
 * output. Each test starts from Defaults() and then changes only the settings it needs. Some
 * expectations are worked out from the starting burn times, such as a multiplier of 2 turning 600
 * into 1200.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static FoodStackPlus.Tests.Host;

namespace FoodStackPlus.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Loading_binds_the_settings_and_clamps_a_saved_value()
        {
            // Only section headers and live "key = value" lines are kept, so commented lines drop
            // out and the order of sections can be compared exactly.
            string[] lines = LoadedConfig.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[") || !l.StartsWith("#") && l.Contains(" = ")).ToArray();
            Assert.Equal(new[]
            {
                "[General]", "Enabled = True",
                "[FoodSlots]", "Enabled = True", "MaxFoodSlots = 16",
                "[SameFood]", "Enabled = True", "MaxServingsOfSameFood = 3",
                "[Eating]", "AllowRefreshWhenFull = True",
                "[Duration]", "DurationMultiplier = 1"
            }, lines);
        }

        [Fact]
        public void Database_load_scales_food_burn_times()
        {
            Defaults();
            Set("Duration", "DurationMultiplier", 2f);
            ItemDrop.ItemData bread = Item("LoadBread", 600);
            ItemDrop.ItemData stone = Item("LoadStone", 50, 0);
            ItemDrop.ItemData salt = Item("LoadSalt", 0);
            ObjectDB menu = Db(bread, stone, salt);
            ObjectDB world = Db();
            world.gameObject.SetActive(true);
            // Copying the menu database into an active one is what applies the multiplier here:
            // bread 600 doubles to 1200, and salt with burn time 0 stays 0.
            world.CopyOtherDB(menu);
            Assert.Equal(1200f, bread.m_shared.m_foodBurnTime);
            // Stone is built with a health of 0 and keeps its 50, while the apple below, which has
            // only eitr 8, is doubled from 300 to 600.
            Assert.Equal(50f, stone.m_shared.m_foodBurnTime);
            Assert.Equal(0f, salt.m_shared.m_foodBurnTime);

            ItemDrop.ItemData apple = Item("LoadApple", 300, 0, 0, 8);
            // Activating a new database on its own also scales its items.
            Db(apple).gameObject.SetActive(true);
            Assert.Equal(600f, apple.m_shared.m_foodBurnTime);
        }

        [Fact]
        public void Changing_the_multiplier_or_the_switch_rescales_from_the_first_values()
        {
            Defaults();
            ItemDrop.ItemData bread = Item("LiveBread", 600);
            Player player = World(bread);
            player.EatFood(bread);
            // After 100 of the 600 have passed, 500 remain on the eaten serving.
            Wait(player, 100);

            Set("Duration", "DurationMultiplier", 1.5f);
            // With 1.5 the item reads 900 and the serving 500 * 1.5 = 750. With 3 it reads 1800
            // and 1500, which is 3 times the first values 600 and 500.
            Assert.Equal(900f, bread.m_shared.m_foodBurnTime);
            Assert.Equal(750f, player.GetFoods()[0].m_time);
            Set("Duration", "DurationMultiplier", 3f);
            Assert.Equal(1800f, bread.m_shared.m_foodBurnTime);
            Assert.Equal(1500f, player.GetFoods()[0].m_time);
            // Turning the switch off restores the first values, 600 and 500. The remaining time is
            // compared to 3 decimal places because of float rounding.
            Set("General", "Enabled", false);
            Assert.Equal(600f, bread.m_shared.m_foodBurnTime);
            Assert.Equal(500f, player.GetFoods()[0].m_time, 3);
        }

        [Fact]
        public void CanEat_allows_a_free_slot_and_names_the_limit_it_hits()
        {
            Defaults();
            Set("FoodSlots", "MaxFoodSlots", 4);
            Set("SameFood", "MaxServingsOfSameFood", 2);
            ItemDrop.ItemData a = Item("CheckA", 600), b = Item("CheckB", 600);
            ItemDrop.ItemData c = Item("CheckC", 600), d = Item("CheckD", 600);
            Player player = World(a, b, c, d);
            player.EatFood(a);
            Assert.True(player.CanEat(a, true));
            player.EatFood(a);
            Assert.True(player.CanEat(b, true));

            // Two servings of CheckA reach MaxServingsOfSameFood = 2, so the refusal names the
            // food. Four different foods then fill MaxFoodSlots = 4.
            Assert.Contains("$msg_nomore (CheckA)", Output(() => Assert.False(player.CanEat(a, true))));
            player.EatFood(b);
            player.EatFood(c);
            Assert.Contains("$msg_isfull", Output(() => Assert.False(player.CanEat(d, true))));
        }

        [Fact]
        public void EatFood_adds_a_scaled_serving_then_refreshes_its_most_depleted_one()
        {
            Defaults();
            Set("Duration", "DurationMultiplier", 2f);
            Set("SameFood", "MaxServingsOfSameFood", 2);
            ItemDrop.ItemData berry = Item("EatBerry", 600, 10, 20, 30);
            Player player = World(berry);
            float eaten;
            Game.instance.m_playerStats.TryGetValue(PlayerStatType.FoodEaten, out eaten);

            string message = Output(() => Assert.True(player.EatFood(berry)));
            Assert.Contains("+10 $item_food_health  +20 $item_food_stamina  +30 $item_food_eitr", message);
            Player.Food food = player.GetFoods().Single();
            // With the multiplier at 2, one serving of 600 starts at 1200. Health, stamina and
            // eitr are copied unchanged.
            Assert.Equal(("EatBerry", 1200f, 10f, 20f, 30f), (food.m_name, food.m_time, food.m_health, food.m_stamina, food.m_eitr));
            Assert.Equal(eaten + 1, Game.instance.m_playerStats[PlayerStatType.FoodEaten]);
            Assert.Equal(1f, Game.instance.GetPlayerProfile().m_foodsEaten["EatBerry"]);

            Wait(player, 300);
            player.EatFood(berry);
            // After 300 have passed the servings hold 900 and 1200, so a third eat is refused.
            Assert.False(player.EatFood(berry));
            Wait(player, 400);
            // After 400 more they hold 500 and 800. The 500 one is refreshed to 1200 in place,
            // which gives [1200, 800].
            Assert.True(player.EatFood(berry));
            Assert.Equal(new[] { 1200f, 800f }, player.GetFoods().Select(f => f.m_time));
        }

        [Fact]
        public void The_hud_grows_to_the_slots_and_hides_only_empty_extra_ones()
        {
            Defaults();
            Set("FoodSlots", "MaxFoodSlots", 5);
            ItemDrop.ItemData[] foods = Enumerable.Range(0, 4).Select(i => Item("HudFood" + i, 600)).ToArray();
            Player player = World(foods);
            Hud hud = NewHud(3);
            hud.UpdateFood(player);

            // A HUD built with 3 bars grows to the 5 slots. Each new slot has its own bar, icon
            // and time text under a parent of its own, and the slots are spaced 50 apart along x.
            Assert.Equal(5, hud.m_foodBars.Length);
            Component[] elements = hud.m_foodBars.Concat<Component>(hud.m_foodIcons).Concat(hud.m_foodTime).ToArray();
            Assert.Equal(15, elements.Distinct().Count());
            Assert.Equal(5, elements.Select(e => e.transform.parent).Distinct().Count());
            Assert.Equal(new[] { 0f, 50f, 100f, 150f, 200f }, hud.m_foodBars.Select(e => ((RectTransform)e.transform.parent).anchoredPosition.x));

            foreach (ItemDrop.ItemData food in foods) player.EatFood(food);
            Set("FoodSlots", "MaxFoodSlots", 2);
            hud.UpdateFood(player);
            // With slots cut to 2, the fourth slot still holds a food and stays visible. The fifth
            // is empty and is hidden.
            Assert.True(hud.m_foodBars[3].transform.parent.gameObject.activeSelf);
            Assert.False(hud.m_foodBars[4].transform.parent.gameObject.activeSelf);
            Assert.Equal("600s", hud.m_foodTime[3].text);

            Hud small = NewHud(1);
            // A HUD with a single bar is left as it is, with a warning instead of growth.
            Assert.Contains("fewer than 2 slots", Output(() => small.UpdateFood(player)));
            Assert.Single(small.m_foodBars);
        }

        [Fact]
        public void With_the_switch_off_the_game_rules_apply()
        {
            Defaults();
            Set("General", "Enabled", false);
            ItemDrop.ItemData[] foods = Enumerable.Range(0, 4).Select(i => Item("OffFood" + i, 600)).ToArray();
            Player player = World(foods);
            for (int i = 0; i < 3; i++) player.EatFood(foods[i]);
            Assert.Contains("$msg_isfull", Output(() => Assert.False(player.CanEat(foods[3], true))));
            Assert.Contains("$msg_nomore", Output(() => Assert.False(player.CanEat(foods[0], true))));
            // Waiting 301 leaves each of the three servings at 299. Eating OffFood0 again resets
            // only that one to 600.
            Wait(player, 301);
            Assert.True(player.EatFood(foods[0]));
            Assert.Equal(new[] { 600f, 299f, 299f }, player.GetFoods().Select(f => f.m_time));
        }

        [Fact]
        public void Narrower_settings_keep_one_serving_or_three_slots()
        {
            Defaults();
            Set("SameFood", "Enabled", false);
            ItemDrop.ItemData[] foods = Enumerable.Range(0, 4).Select(i => Item("NarrowFood" + i, 600)).ToArray();
            Player player = World(foods);
            player.EatFood(foods[0]);
            // With SameFood off, a single serving of a food blocks a second one.
            Assert.Contains("$msg_nomore", Output(() => Assert.False(player.CanEat(foods[0], true))));

            Set("SameFood", "Enabled", true);
            Set("FoodSlots", "Enabled", false);
            player.EatFood(foods[1]);
            player.EatFood(foods[2]);
            // With FoodSlots off, three different foods fill the table.
            Assert.Contains("$msg_isfull", Output(() => Assert.False(player.CanEat(foods[3], true))));
        }

        [Fact]
        public void A_full_table_refreshes_another_food_unless_refresh_is_off()
        {
            Defaults();
            Set("FoodSlots", "MaxFoodSlots", 3);
            ItemDrop.ItemData a = Item("FullA", 600), b = Item("FullB", 400);
            ItemDrop.ItemData c = Item("FullC", 1000), d = Item("FullD", 800);
            Player player = World(a, b, c, d);
            player.EatFood(a);
            player.EatFood(b);
            player.EatFood(c);
            // After 350, the servings hold A 250, B 50 and C 650.
            Wait(player, 350);

            Set("Eating", "AllowRefreshWhenFull", false);
            Assert.False(player.CanEat(d, false));
            Set("Eating", "AllowRefreshWhenFull", true);
            Assert.True(player.EatFood(d));
            // With refresh allowed, D takes the slot of B, the most depleted serving, so the order
            // becomes A, D, C.
            Assert.Equal(new[] { "FullA", "FullD", "FullC" }, player.GetFoods().Select(f => f.m_name));

            Set("Eating", "AllowRefreshWhenFull", false);
            Wait(player, 250);
            // Another 250 brings A to 0. The test expects FullB to be edible even with refresh
            // off.
            Assert.True(player.CanEat(b, false));
        }
    }
}
