/*
 * Registers the plugin with BepInEx, binds its settings and applies every Harmony patch in the
 * assembly. ModConfig exposes the config entries as read-only properties that fold the on/off
 * switches into the values the rest of the code reads, so a disabled feature reports its vanilla
 * value. Changing the master switch or the duration multiplier re-runs the food duration scaling.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace FoodStackPlus
{
    [BepInPlugin(Guid, "FoodStackPlus", "1.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the BepInEx plugin id and as the Harmony instance id.
        /// </summary>
        public const string Guid = "bridefen.FoodStackPlus";
        public static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            // Config is bound before patching, so no patch can read a ModConfig property while its
            // entries are still null.
            ModConfig.Bind(Config);
            new Harmony(Guid).PatchAll();
        }
    }

    public static class ModConfig
    {
        /// <summary>
        /// The game's own number of food slots, used by MaxSlots when the slot option is off.
        /// </summary>
        private const int VanillaSlots = 3;
        /// <summary>
        /// Set only by Bind; every property below reads them, so Bind must run first.
        /// </summary>
        private static ConfigEntry<bool> modEnabled;
        private static ConfigEntry<bool> slotsEnabled;
        private static ConfigEntry<int> maxFoodSlots;
        private static ConfigEntry<bool> sameFoodEnabled;
        private static ConfigEntry<int> maxSameFood;
        private static ConfigEntry<bool> refreshWhenFull;
        private static ConfigEntry<float> durationMultiplier;

        public static void Bind(ConfigFile cfg)
        {
            modEnabled = cfg.Bind("General", "Enabled", true,
                "Master switch. When off, the game's normal food rules apply (3 slots, no repeats).");

            slotsEnabled = cfg.Bind("FoodSlots", "Enabled", true,
                "Use a custom number of active food slots instead of the vanilla 3.");
            maxFoodSlots = cfg.Bind("FoodSlots", "MaxFoodSlots", 6,
                new ConfigDescription(
                    "How many foods can be active at once (vanilla: 3). Extra slots appear in the HUD.",
                    new AcceptableValueRange<int>(1, 16)));

            sameFoodEnabled = cfg.Bind("SameFood", "Enabled", true,
                "Allow eating the same food several times at once. Each serving takes its own slot and has its own timer.");
            maxSameFood = cfg.Bind("SameFood", "MaxServingsOfSameFood", 3,
                new ConfigDescription(
                    "How many servings of one food can be active at once (vanilla: 1). Also limited by MaxFoodSlots.",
                    new AcceptableValueRange<int>(1, 16)));

            refreshWhenFull = cfg.Bind("Eating", "AllowRefreshWhenFull", true,
                "When no free slot or serving is left, allow eating again to refresh the most depleted serving (vanilla rule: only when its timer is below half). When off, you cannot eat until a food runs out.");

            durationMultiplier = cfg.Bind("Duration", "DurationMultiplier", 1f,
                new ConfigDescription(
                    "Multiplies how long every food lasts. 1 = vanilla, 1.5 = a 20 minute food lasts 30, 3 = 60 minutes. Applies to all foods (health, stamina and Eitr bonuses stay the same). Tooltips show the new duration.",
                    new AcceptableValueRange<float>(0.1f, 20f)));

            // The master switch is watched too, because DurationMultiplier returns 1 when the mod
            // is off. For example, turning the mod off at 1.5 makes OnConfigChanged scale running
            // timers by 1/1.5.
            modEnabled.SettingChanged += (s, e) => FoodDurationScale.OnConfigChanged();
            durationMultiplier.SettingChanged += (s, e) => FoodDurationScale.OnConfigChanged();
        }

        public static bool Enabled { get { return modEnabled.Value; } }

        /// <summary>
        /// Checks the slot option but not the master switch, since callers check Enabled
        /// themselves. With the slot option off, this is 3 whatever MaxFoodSlots says.
        /// </summary>
        public static int MaxSlots
        {
            get { return slotsEnabled.Value ? maxFoodSlots.Value : VanillaSlots; }
        }

        public static int MaxSameFood
        {
            // Returns 1 when the same-food option is off, so Decide never allows a second active
            // serving of one food, though refreshing the existing serving can still happen.
            get { return sameFoodEnabled.Value ? maxSameFood.Value : 1; }
        }

        public static bool RefreshWhenFull { get { return refreshWhenFull.Value; } }

        public static float DurationMultiplier
        {
            // Returns 1 while the mod is disabled, so FoodDurationScale sets every burn time back
            // to its stored original value.
            get { return modEnabled.Value ? durationMultiplier.Value : 1f; }
        }
    }
}
