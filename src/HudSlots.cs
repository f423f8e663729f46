/*
 * Grows the HUD's food display to the configured slot count by cloning the last existing slot, and
 * hides cloned slots that are not needed. The UpdateFood prefix calls Ensure on each update.
 * Ensure compares the last two slots and, for each of the bar, icon and time elements, finds the
 * object just below the ancestor both slots share. It clones that object repeatedly, shifting each
 * copy by the spacing between the two slots. The clones' elements go into the Hud's three arrays,
 * so the game fills them like its own slots. State is kept per Hud instance, and a failure stops
 * further attempts for that Hud.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FoodStackPlus
{
    internal static class HudSlots
    {
        /// <summary>
        /// Cloned container objects, meaning clones that hold elements rather than being one. The
        /// entry at the same index in wrapperSlot is the slot that container belongs to, and the
        /// Postfix uses both lists to show or hide slots.
        /// </summary>
        private static readonly List<GameObject> wrappers = new List<GameObject>();
        private static readonly List<int> wrapperSlot = new List<int>();

        /// <summary>
        /// The Hud that the lists and flags describe; when Ensure sees a different instance, it
        /// resets them and forgets clones made for the earlier Hud.
        /// </summary>
        private static Hud builtFor;
        private static int baseCount;
        /// <summary>
        /// Once set, Ensure and the Postfix do nothing more for this Hud until builtFor changes.
        /// </summary>
        private static bool failed;

        private static void Fail(string message)
        {
            failed = true;
            Plugin.Log.LogWarning(message);
        }

        /// <summary>
        /// This runs on every food update but returns at the count check once the arrays reach
        /// MaxSlots. The arrays only grow, so after MaxSlots is lowered the extra slots are handled
        /// only by the Postfix hiding their containers.
        /// </summary>
        private static void Ensure(Hud hud)
        {
            if (builtFor != hud)
            {
                builtFor = hud;
                baseCount = hud.m_foodBars.Length;
                wrappers.Clear();
                wrapperSlot.Clear();
                failed = false;
            }

            int target = ModConfig.MaxSlots;
            int count = hud.m_foodBars.Length;
            if (failed || count >= target) return;
            // At least two slots are needed, because the spacing and the objects to clone both
            // come from comparing the last two.
            if (count < 2)
            {
                Fail("Food HUD has fewer than 2 slots, cannot clone.");
                return;
            }

            // The three arrays are index-parallel. For each element of the last slot, the object
            // just below the common ancestor it shares with the previous slot is cloned, and the
            // element is found again in the clone by its child index path.
            Transform[] a = Elements(hud, count - 1);
            Transform[] b = Elements(hud, count - 2);

            // Objects to clone per slot (elements under the same object share one clone) and
            // the index path from that object down to each element.
            List<Transform> clonedRoot = new List<Transform>();
            List<Transform> sourceRoot = new List<Transform>();
            int[] chainRoot = new int[3];
            List<int>[] chainPath = new List<int>[3];

            for (int i = 0; i < 3; i++)
            {
                Transform common = Lca(a[i], b[i]);
                // If either element is itself the shared ancestor, or the two have none, there is
                // no separate per-slot object to copy.
                if (common == null || common == a[i] || common == b[i])
                {
                    Fail("Food HUD slots share elements, cannot clone.");
                    return;
                }
                // ca can be a[i] itself when the element sits directly under the shared ancestor;
                // its path is then empty and Follow returns the clone itself.
                Transform ca = ChildOf(common, a[i]);
                Transform cb = ChildOf(common, b[i]);
                // Elements under one slot object share a root: if the bar and icon both sit under
                // it, it is cloned once and both chainRoot entries point to the same index.
                int idx = clonedRoot.IndexOf(ca);
                if (idx < 0)
                {
                    clonedRoot.Add(ca);
                    sourceRoot.Add(cb);
                    idx = clonedRoot.Count - 1;
                }
                chainRoot[i] = idx;
                chainPath[i] = PathFrom(ca, a[i]);
            }

            // The slot offset is the difference between the last two slots, with a fallback
            // when they sit at the same position.
            bool[] isWrapper = new bool[clonedRoot.Count];
            Vector2[] offset = new Vector2[clonedRoot.Count];
            for (int i = 0; i < clonedRoot.Count; i++)
            {
                // A root that is not itself one of the last slot's three elements is a container;
                // only these are recorded for the Postfix to hide.
                isWrapper[i] = Array.IndexOf(a, clonedRoot[i]) < 0;
                RectTransform ta = clonedRoot[i] as RectTransform;
                RectTransform tb = sourceRoot[i] as RectTransform;
                offset[i] = ta != null && tb != null
                    ? ta.anchoredPosition - tb.anchoredPosition
                    : Vector2.zero;
                // For example, anchored positions (0,-92) and (0,-46) give an offset of (0,-46).
                // Identical positions would stack the clones, so (0,46) is used instead.
                if (offset[i] == Vector2.zero) offset[i] = new Vector2(0f, 46f);
            }

            Array.Resize(ref hud.m_foodBars, target);
            Array.Resize(ref hud.m_foodIcons, target);
            Array.Resize(ref hud.m_foodTime, target);

            // Each new slot is cloned from the previous one and shifted by the offset.
            List<Transform> src = clonedRoot;
            // Each slot is cloned from the previous new one (src = cur), so the shifts add up.
            // With the last slot at (0,-92) and an offset of (0,-46), slots 3 and 4 land at
            // (0,-138) and (0,-184).
            for (int k = count; k < target; k++)
            {
                List<Transform> cur = new List<Transform>();
                for (int i = 0; i < src.Count; i++)
                {
                    // The clone gets the same parent with worldPositionStays false, so the
                    // anchoredPosition shift below is measured in that parent's layout.
                    GameObject clone = UnityEngine.Object.Instantiate(src[i].gameObject, src[i].parent, false);
                    clone.name = "FSP_food" + k + "_" + i;

                    RectTransform ct = clone.transform as RectTransform;
                    RectTransform st = src[i] as RectTransform;
                    if (ct != null && st != null)
                        ct.anchoredPosition = st.anchoredPosition + offset[i];

                    if (isWrapper[i])
                    {
                        clone.SetActive(k < ModConfig.MaxSlots);
                        wrappers.Add(clone);
                        wrapperSlot.Add(k);
                    }

                    cur.Add(clone.transform);
                }

                // Instantiate copies the whole hierarchy, so the sibling-index path recorded on
                // the source leads to the matching element inside the clone.
                hud.m_foodBars[k] = Follow(cur[chainRoot[0]], chainPath[0]).GetComponent<Image>();
                hud.m_foodIcons[k] = Follow(cur[chainRoot[1]], chainPath[1]).GetComponent<Image>();
                hud.m_foodTime[k] = Follow(cur[chainRoot[2]], chainPath[2]).GetComponent<TMP_Text>();
                src = cur;
            }

            Plugin.Log.LogInfo("Food HUD: " + count + " -> " + target + " slots (" + clonedRoot.Count + " cloned object(s) per slot, " + wrappers.Count + " wrapper(s) total).");
        }

        private static Transform[] Elements(Hud hud, int k)
        {
            return new[]
            {
                hud.m_foodBars[k].transform,
                hud.m_foodIcons[k].transform,
                hud.m_foodTime[k].transform
            };
        }

        /// <summary>
        /// Walks up from x and returns the first ancestor that also contains y. IsChildOf counts a
        /// transform as its own child, so x itself is returned when y lies under x.
        /// </summary>
        private static Transform Lca(Transform x, Transform y)
        {
            for (Transform t = x; t != null; t = t.parent)
            {
                if (y.IsChildOf(t)) return t;
            }
            return null;
        }

        /// <summary>
        /// Climbs from t to the ancestor whose parent is the given one. t must lie below parent,
        /// which Ensure confirms through Lca before calling this.
        /// </summary>
        private static Transform ChildOf(Transform parent, Transform t)
        {
            while (t.parent != parent) t = t.parent;
            return t;
        }

        /// <summary>
        /// Returns the sibling indexes from just below root down to child. For example, [1, 0]
        /// means root's second child, then that child's first child; the list is empty when child
        /// is root.
        /// </summary>
        private static List<int> PathFrom(Transform root, Transform child)
        {
            List<int> path = new List<int>();
            for (Transform t = child; t != null && t != root; t = t.parent)
                path.Add(t.GetSiblingIndex());
            path.Reverse();
            return path;
        }

        private static Transform Follow(Transform root, List<int> path)
        {
            Transform t = root;
            foreach (int i in path) t = t.GetChild(i);
            return t;
        }

        // The slots are added before UpdateFood fills them; afterwards the cloned slots beyond
        // the shown count are hidden.
        [HarmonyPatch(typeof(Hud), "UpdateFood")]
        private static class UpdateFoodPatch
        {
            private static void Prefix(Hud __instance)
            {
                if (!ModConfig.Enabled) return;
                try
                {
                    // Exceptions are caught, so a HUD layout this code cannot handle is logged and
                    // marked failed instead of breaking UpdateFood.
                    Ensure(__instance);
                }
                catch (Exception e)
                {
                    Fail("Could not add HUD food slots: " + e);
                }
            }

            private static void Postfix(Hud __instance, Player player)
            {
                if (!ModConfig.Enabled || failed || builtFor != __instance) return;

                // Taking the larger value keeps slots that hold active foods visible after
                // MaxSlots is lowered. For example, with MaxSlots at 4 and 6 foods, containers for
                // slots 4 and 5 stay shown.
                int shown = Math.Max(ModConfig.MaxSlots, player.GetFoods().Count);
                for (int i = 0; i < wrappers.Count; i++)
                {
                    // The Unity bool check skips containers that have been destroyed.
                    if (wrappers[i]) wrappers[i].SetActive(wrapperSlot[i] < shown);
                }
            }
        }
    }
}
