// Plays the host's part, on the stand-ins in stubs/: loads the plug-in as the BepInEx loader does,
// fills and wakes the game's item database, makes the player and a three-slot food HUD, then runs
// commands from standard input: eat NAME, wait SECONDS, set SECTION KEY VALUE, quit.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using FoodStackPlus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("usage: dotnet run --project example -- ITEMS_FILE");
            return 1;
        }

        // The loader adds the plug-in to an object; its Awake binds the settings and patches the game.
        Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        // The main menu's database gets its items before it wakes; entering a world, the world's
        // database wakes and takes them over.
        GameObject menu = new GameObject("ObjectDB");
        menu.SetActive(false);
        ObjectDB menuDb = menu.AddComponent<ObjectDB>();
        foreach (string raw in File.ReadAllLines(args[0]))
        {
            string[] f = raw.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0 || f[0].StartsWith("#")) continue;
            GameObject go = new GameObject(f[0]);
            ItemDrop.ItemData data = go.AddComponent<ItemDrop>().m_itemData;
            data.m_dropPrefab = go;
            data.m_shared.m_name = f[0];
            data.m_shared.m_food = float.Parse(f[1], CultureInfo.InvariantCulture);
            data.m_shared.m_foodStamina = float.Parse(f[2], CultureInfo.InvariantCulture);
            data.m_shared.m_foodEitr = float.Parse(f[3], CultureInfo.InvariantCulture);
            data.m_shared.m_foodBurnTime = float.Parse(f[4], CultureInfo.InvariantCulture);
            menuDb.m_items.Add(go);
        }
        menu.SetActive(true);
        new GameObject("ObjectDB").AddComponent<ObjectDB>().CopyOtherDB(menuDb);

        Player player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = player;
        new GameObject("Game").AddComponent<Game>();
        // Three food slots side by side, 50 units apart, each one object with its bar, icon and time.
        Hud hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
        hud.m_foodBars = new Image[3];
        hud.m_foodIcons = new Image[3];
        hud.m_foodTime = new TMP_Text[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject slot = new GameObject("food" + i, typeof(RectTransform));
            slot.transform.SetParent(hud.transform);
            ((RectTransform)slot.transform).anchoredPosition = new Vector2(50f * i, 0f);
            hud.m_foodBars[i] = Child(slot, "bar").AddComponent<Image>();
            hud.m_foodIcons[i] = Child(slot, "icon").AddComponent<Image>();
            hud.m_foodTime[i] = Child(slot, "time").AddComponent<TMP_Text>();
        }

        MethodInfo updateFood = typeof(Player).GetMethod("UpdateFood", BindingFlags.Instance | BindingFlags.NonPublic);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            if (w[0] == "quit") break;
            try
            {
                if (w[0] == "eat" && w.Length == 2)
                {
                    GameObject go = ObjectDB.instance.m_items.Find(g => g.name == w[1]);
                    if (go == null)
                    {
                        Console.WriteLine("unknown item: " + w[1]);
                        continue;
                    }
                    // As the game's inventory does: eat only what CanEat allows.
                    ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData;
                    if (player.CanEat(item, true)) player.EatFood(item);
                }
                else if (w[0] == "wait" && w.Length == 2)
                    updateFood.Invoke(player, new object[] { float.Parse(w[1], CultureInfo.InvariantCulture), false });
                else if (w[0] == "set" && w.Length == 4)
                {
                    // As a settings menu does, through the entry's Value.
                    ConfigEntryBase entry = plugin.Config[w[1], w[2]];
                    if (entry == null)
                    {
                        Console.WriteLine("unknown setting: " + w[1] + " " + w[2]);
                        continue;
                    }
                    entry.SetSerializedValue(w[3]);
                }
                else
                {
                    Console.WriteLine("unknown command: " + line.Trim());
                    continue;
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Console.WriteLine("not a value: " + w[w.Length - 1]);
                continue;
            }

            // One frame of the HUD.
            hud.UpdateFood(player);
            for (int i = 0; i < hud.m_foodBars.Length; i++)
            {
                RectTransform slot = (RectTransform)hud.m_foodBars[i].transform.parent;
                Console.WriteLine("  slot " + i + ": " + (hud.m_foodBars[i].gameObject.activeInHierarchy ? "shown " : "hidden")
                    + " at " + slot.anchoredPosition + "  " + hud.m_foodTime[i].text);
            }
            foreach (Player.Food food in player.GetFoods())
                Console.WriteLine("  serving " + food.m_name + ": " + food.m_time + " s left");
        }
        return 0;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
