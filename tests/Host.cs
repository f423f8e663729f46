using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using FoodStackPlus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Harmony patches are process-wide and the plug-in's state is static: one load, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FoodStackPlus.Tests
{
    // Plays the host's part: loads the plug-in once as the loader does, and makes the game's objects.
    internal static class Host
    {
        public static readonly Plugin Plugin;
        // The settings file as the plug-in's Awake left it.
        public static readonly string LoadedConfig;

        static Host()
        {
            string path = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "[FoodSlots]\nMaxFoodSlots = 40\n");
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            LoadedConfig = File.ReadAllText(path);
            new GameObject("Game").AddComponent<Game>();
        }

        public static void Set<T>(string section, string key, T value)
        {
            ((ConfigEntry<T>)Plugin.Config[section, key]).Value = value;
        }

        // The defaults, then the test's own settings on top.
        public static void Defaults()
        {
            Set("General", "Enabled", true);
            Set("FoodSlots", "Enabled", true);
            Set("FoodSlots", "MaxFoodSlots", 6);
            Set("SameFood", "Enabled", true);
            Set("SameFood", "MaxServingsOfSameFood", 3);
            Set("Eating", "AllowRefreshWhenFull", true);
            Set("Duration", "DurationMultiplier", 1f);
        }

        // An item object as the game's database holds it; each name stands for one set of values.
        public static ItemDrop.ItemData Item(string name, float burn, float health = 10, float stamina = 0, float eitr = 0)
        {
            GameObject go = new GameObject(name);
            ItemDrop.ItemData data = go.AddComponent<ItemDrop>().m_itemData;
            data.m_dropPrefab = go;
            data.m_shared.m_name = name;
            data.m_shared.m_food = health;
            data.m_shared.m_foodStamina = stamina;
            data.m_shared.m_foodEitr = eitr;
            data.m_shared.m_foodBurnTime = burn;
            return data;
        }

        // A database holding the items, not yet awake: SetActive(true) wakes it.
        public static ObjectDB Db(params ItemDrop.ItemData[] items)
        {
            GameObject go = new GameObject("ObjectDB");
            go.SetActive(false);
            ObjectDB db = go.AddComponent<ObjectDB>();
            foreach (ItemDrop.ItemData item in items) db.m_items.Add(item.m_dropPrefab);
            return db;
        }

        // The local player, after a world's database with the items woke.
        public static Player World(params ItemDrop.ItemData[] items)
        {
            Db(items).gameObject.SetActive(true);
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            return Player.m_localPlayer;
        }

        // Passes time as the game does each frame.
        public static void Wait(Player player, float seconds)
        {
            typeof(Player).GetMethod("UpdateFood", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(player, new object[] { seconds, false });
        }

        // A HUD with the given number of food slots, 50 units apart, each one object holding its
        // bar, icon and time.
        public static Hud NewHud(int slots)
        {
            Hud hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
            hud.m_foodBars = new Image[slots];
            hud.m_foodIcons = new Image[slots];
            hud.m_foodTime = new TMP_Text[slots];
            for (int i = 0; i < slots; i++)
            {
                GameObject slot = new GameObject("food" + i, typeof(RectTransform));
                slot.transform.SetParent(hud.transform);
                ((RectTransform)slot.transform).anchoredPosition = new Vector2(50f * i, 0f);
                hud.m_foodBars[i] = Child(slot).AddComponent<Image>();
                hud.m_foodIcons[i] = Child(slot).AddComponent<Image>();
                hud.m_foodTime[i] = Child(slot).AddComponent<TMP_Text>();
            }
            return hud;
        }

        private static GameObject Child(GameObject parent)
        {
            GameObject child = new GameObject("element");
            child.transform.SetParent(parent.transform);
            return child;
        }

        // What the action writes on the console: the player's messages and the plug-in's log.
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
