// Stand-in for the game that loads the plug-in: only the members that the plug-in, the example and
// the tests use, written from how the plug-in calls them. CanEat, EatFood and Hud.UpdateFood keep
// the game's own rules, which the plug-in hands back to when its master switch is off.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() { instance = this; }

    // On entering a world, the world's database takes over the main menu's items.
    public void CopyOtherDB(ObjectDB other) { m_items = new List<GameObject>(other.m_items); }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public bool m_cheated;

        public class SharedData
        {
            public string m_name = "";
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
        }
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private readonly List<Food> m_foods = new List<Food>();

    public List<Food> GetFoods() { return m_foods; }

    // The game's own rule: three slots, and a food already eaten may be eaten again only below
    // half its time, which refreshes it.
    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (Food food in m_foods)
        {
            if (food.m_item.m_shared.m_name != item.m_shared.m_name) continue;
            if (food.CanEatAgain()) return true;
            if (showMessages)
                Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_nomore", item.m_shared.m_name), 0, null);
            return false;
        }
        if (m_foods.Count < 3) return true;
        if (showMessages) Message(MessageHud.MessageType.Center, "$msg_isfull", 0, null);
        return false;
    }

    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, false)) return false;
        Food food = m_foods.Find(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        if (food == null)
        {
            food = new Food();
            m_foods.Add(food);
        }
        food.m_name = item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name;
        food.m_item = item;
        food.m_time = item.m_shared.m_foodBurnTime;
        food.m_health = item.m_shared.m_food;
        food.m_stamina = item.m_shared.m_foodStamina;
        food.m_eitr = item.m_shared.m_foodEitr;

        string msg = "";
        if (item.m_shared.m_food > 0f)
            msg = msg + " +" + item.m_shared.m_food.ToString() + " $item_food_health ";
        if (item.m_shared.m_foodStamina > 0f)
            msg = msg + " +" + item.m_shared.m_foodStamina.ToString() + " $item_food_stamina ";
        if (item.m_shared.m_foodEitr > 0f)
            msg = msg + " +" + item.m_shared.m_foodEitr.ToString() + " $item_food_eitr ";
        Message(MessageHud.MessageType.Center, msg, 0, null);

        Game.instance.IncrementPlayerStat(PlayerStatType.FoodEaten, 1f, false);
        Game.instance.GetPlayerProfile().IncrementStatFoodEaten(item.m_shared.m_name, 1f, item.m_cheated);
        UpdateFood(0f, true);
        return true;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        Console.WriteLine("Message: " + msg.Trim());
    }

    // Counts every serving down by dt and drops those that ran out.
    private void UpdateFood(float dt, bool forceUpdate)
    {
        foreach (Food food in m_foods) food.m_time -= dt;
        m_foods.RemoveAll(f => f.m_time <= 0f);
    }

    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        // Less than half of the item's burn time is left.
        public bool CanEatAgain() { return m_time < m_item.m_shared.m_foodBurnTime / 2f; }
    }
}

public class Hud : MonoBehaviour
{
    public Image[] m_foodBars;
    public Image[] m_foodIcons;
    public TMP_Text[] m_foodTime;

    // Slot i shows the player's i-th serving with its time left; the other slots are hidden.
    public void UpdateFood(Player player)
    {
        List<Player.Food> foods = player.GetFoods();
        for (int i = 0; i < m_foodBars.Length; i++)
        {
            bool shown = i < foods.Count;
            m_foodBars[i].gameObject.SetActive(shown);
            m_foodIcons[i].gameObject.SetActive(shown);
            m_foodTime[i].gameObject.SetActive(shown);
            if (shown) m_foodTime[i].text = Math.Ceiling(foods[i].m_time) + "s";
        }
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        Center
    }
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    // No language is loaded here: the text keeps its $ tokens and the words follow it.
    public string Localize(string text, params string[] words)
    {
        return words.Length == 0 ? text : text + " (" + string.Join(", ", words) + ")";
    }
}

public enum PlayerStatType
{
    FoodEaten
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public readonly Dictionary<PlayerStatType, float> m_playerStats = new Dictionary<PlayerStatType, float>();
    private readonly PlayerProfile m_playerProfile = new PlayerProfile();

    private void Awake() { instance = this; }

    public PlayerProfile GetPlayerProfile() { return m_playerProfile; }

    public void IncrementPlayerStat(PlayerStatType stat, float amount, bool cheated)
    {
        float count;
        m_playerStats.TryGetValue(stat, out count);
        m_playerStats[stat] = count + amount;
    }
}

// Counts, for each food, how often it was eaten.
public class PlayerProfile
{
    public readonly Dictionary<string, float> m_foodsEaten = new Dictionary<string, float>();

    public void IncrementStatFoodEaten(string food, float amount, bool cheated)
    {
        float count;
        m_foodsEaten.TryGetValue(food, out count);
        m_foodsEaten[food] = count + amount;
    }
}
