/*
 * Harmony hooks on the game's MakeSystem crafting window let the player make several copies of an
 * ordinary item in one run. The UpdateMakeWindow postfix works out a cap from the main item and
 * the stock of the secondary material. The ShowMakeWindow postfix clones the game's resource-level
 * buttons and labels into count controls, whose click handlers move itemNum between 1 and maxNum.
 * When the game makes the item, the SetMakeItem postfix charges resources, money and material for
 * itemNum-1 more copies and rolls each copy through getMakeItemId, which queues results in
 * storeMakeItems under the building index. The GetItem prefix hands the queue out. All state is
 * held in static fields, so SetMakeItem depends on the per-copy costs that the UpdateUseResource
 * postfix cached most recently.
 */
using Harmony12;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace makeMore
{
    /// <summary>
    /// Static holder for the mod's shared state, its Harmony hook classes and its mod-manager
    /// callbacks.
    /// </summary>
    public static class Main
    {
        /// <summary>
        /// Each Harmony hook below tests this first and leaves the game's behaviour unchanged while
        /// it is false.
        /// </summary>
        public static bool enabled;

        public static UnityModManagerNet.UnityModManager.ModEntry.ModLogger Logger;

        public static Settings settings;

        /// <summary>
        /// Filled by Paste and PasteText with one entry per cloned control. After Unity destroys
        /// the clones, the entries compare equal to null, which ShowMakeWindow checks to decide on
        /// a rebuild.
        /// </summary>
        public static List<Button> addNumButton = new List<Button>();
        public static List<Button> removeNumButton = new List<Button>();
        public static List<Text> numTexts = new List<Text>();
        /// <summary>
        /// Total copies to make, counting the one the game makes itself, so the extra work is
        /// always itemNum-1.
        /// </summary>
        public static int itemNum = 1;
        public static int itemLastNum = 1;
        /// <summary>
        /// A value of -1 means no cap is known. It is set to 20 when the controls are first built
        /// and recomputed by UpdateMakeWindow.
        /// </summary>
        public static int maxNum = -1;
        //额外生成的装备
        public static Dictionary<int, Dictionary<int, int>> storeMakeItems = new Dictionary<int, Dictionary<int, int>>();

        /// <summary>
        /// Component added to each cloned add button. It replaces the game's click listener, which
        /// Paste turns off.
        /// </summary>
        public class AddClickAction : MonoBehaviour, IPointerClickHandler
        {
            private MakeSystem __instance;

            public void OnPointerClick(PointerEventData eventData)
            {
                Main.itemNum += 1;
                // The cap is applied before the floor. With maxNum -1, a click gives 2, then -1,
                // then 1, so the count stays at 1 when no cap is known.
                if (Main.itemNum > Main.maxNum)
                {
                    Main.itemNum = Main.maxNum;
                }
                if (Main.itemNum < 1)
                {
                    Main.itemNum = 1;
                }
                // Redraws the count labels and the cost totals for the new count.
                MakeSystem_ShowMakeWindow_Patch.setNumText();
                Main.itemLastNum = Main.itemNum;
            }

            public void setParam(MakeSystem m)
            {
                this.__instance = m;
            }
        }

        /// <summary>
        /// Component added to each cloned remove button. Decreasing can't pass the cap, so only the
        /// floor of 1 is enforced.
        /// </summary>
        public class RemoveClickAction : MonoBehaviour, IPointerClickHandler
        {
            private MakeSystem __instance;
            public void OnPointerClick(PointerEventData eventData)
            {
                Main.itemNum -= 1;
                if (Main.itemNum < 1)
                {
                    Main.itemNum = 1;
                }
                MakeSystem_ShowMakeWindow_Patch.setNumText();
                Main.itemLastNum = Main.itemNum;
            }

            public void setParam(MakeSystem m)
            {
                this.__instance = m;
            }
        }

        [HarmonyPatch(typeof(MakeSystem), "UpdateUseResource")]
        public static class MakeSystem_UpdateUseResource_Patch
        {
            /// <summary>
            /// Per-copy costs copied from MakeSystem's private fields on each UpdateUseResource.
            /// SetMakeItem and showTotalCost multiply them by itemNum.
            /// </summary>
            public static int useResourceTyp;
            public static int useResourceSize;
            public static int useMoney;
            public static int useTime;
            public static int fixPower;
            public static bool valid;
            public static int makeTyp;

            /// <summary>
            /// This caches the per-copy costs and make type from the game's private fields, so
            /// later patches can multiply them by itemNum. The count controls are shown only for
            /// make type 0, and other types go back to a count of 1.
            /// </summary>
            public static void Postfix(MakeSystem __instance, ref int ___makeTyp, ref int ___useResourceTyp, ref int ___useResourceSize, ref int ___usemoney, ref int ___useTime, ref bool ___itemWindowFix)
            {
                if (!Main.enabled) return;
                useResourceTyp = ___useResourceTyp;
                useResourceSize = ___useResourceSize;
                useMoney = ___usemoney;
                useTime = ___useTime;
                makeTyp = ___makeTyp;
                valid = true;
                if (___makeTyp != 0) itemNum = 1;
                // Totals are redrawn before the controls change visibility, so the labels already
                // reflect a count reset to 1 for other make types.
                showTotalCost(__instance);
                if (___makeTyp == 0)
                {
                    changeShow(true);
                }
                else
                {
                    changeShow(false);
                }
            }

            /// <summary>
            /// Shows or hides every cloned control together. Entries whose objects were destroyed
            /// are skipped.
            /// </summary>
            private static void changeShow(bool state)
            {
                foreach (var i in Main.addNumButton)
                {
                    if (i != null)
                    {
                        i.gameObject.SetActive(state);
                    }
                }

                foreach (var i in Main.removeNumButton)
                {
                    if (i != null)
                    {
                        i.gameObject.SetActive(state);
                    }
                }

                foreach (var i in Main.numTexts)
                {
                    if (i != null)
                    {
                        i.gameObject.SetActive(state);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(DateFile), "GetItemNumber")]
        public static class DateFile_GetItemNumber_Patch
        {
            /// <summary>
            /// Replaces the game's method entirely by returning false. It looks first in the
            /// actor's own items, then in the holder -999, and otherwise reports 1. Item field 6
            /// decides whether the stored count is returned or a flat 1, and int.Parse throws if
            /// that field is not numeric.
            /// </summary>
            public static bool Prefix(ref int actorId, ref int itemId, ref int __result)
            {
                if (!Main.enabled) return true;
                if (DateFile.instance.actorItemsDate.ContainsKey(actorId) && DateFile.instance.actorItemsDate[actorId].ContainsKey(itemId))
                {
                    __result = int.Parse(DateFile.instance.GetItemDate(itemId, 6, true)) != 0 ? DateFile.instance.actorItemsDate[actorId][itemId] : 1;
                }
                else if (DateFile.instance.actorItemsDate.ContainsKey(-999) && DateFile.instance.actorItemsDate[-999].ContainsKey(itemId))
                {
                    __result = int.Parse(DateFile.instance.GetItemDate(itemId, 6, true)) != 0 ? DateFile.instance.actorItemsDate[-999][itemId] : 1;
                }
                else
                {
                    __result = 1;
                }
                return false;
            }
        }

        [HarmonyPatch(typeof(MakeSystem), "SetMakeItem")]
        public static class MakeSystem_SetMakeItem_Patch
        {
            /// <summary>
            /// Runs after the game has made and charged for one copy, and charges only the extra
            /// copies. For example, with itemNum 3, a resource size of 10 and money of 4, it
            /// removes 20 of the cached resource type and 8 from slot 5, the slot that
            /// showTotalCost prices with useMoney.
            /// </summary>
            public static void Postfix(MakeSystem __instance)
            {
                if (!Main.enabled) return;
                var mainActorId = DateFile.instance.MianActorID();
                var itemCost = MakeSystem_UpdateUseResource_Patch.useResourceSize;
                var moneyCost = MakeSystem_UpdateUseResource_Patch.useMoney;
                if (itemNum > 1)
                {
                    var totalItemCost = itemCost * (itemNum - 1);
                    var totalMoneyCost = moneyCost * (itemNum - 1);
                    UIDate.instance.ChangeResource(mainActorId, MakeSystem_UpdateUseResource_Patch.useResourceTyp, -totalItemCost, false);
                    UIDate.instance.ChangeResource(mainActorId, 5, -totalMoneyCost, false);
                    var itemMapping = ActorMenu.instance.GetActorItems(mainActorId, 0);
                    // The main item loses itemNum-1 through ChangeItemHp. The change is taken from
                    // the main actor if they hold it and from -999 otherwise.
                    if (itemMapping.ContainsKey(__instance.mianItemId))
                    {
                        DateFile.instance.ChangeItemHp(mainActorId, __instance.mianItemId, -(itemNum - 1), 0, true);
                    }
                    else
                    {
                        DateFile.instance.ChangeItemHp(-999, __instance.mianItemId, -(itemNum - 1), 0, true);
                    }

                    // The main actor's own stock of the secondary material, or 0 when they hold
                    // none.
                    var materialCost = itemMapping.ContainsKey(__instance.secondItemId) ? itemMapping[__instance.secondItemId] : 0;
                    //有需要则消耗公共装备
                    if (itemNum - 1 <= materialCost)
                    {
                        DateFile.instance.LoseItem(mainActorId, __instance.secondItemId, itemNum - 1, true);
                    }
                    else
                    {
                        // With skip on, the main actor's whole stock is used first and the rest
                        // comes from -999. For example, needing 4 with 1 held takes 1 from the
                        // actor and 3 from -999. With skip off, UpdateMakeWindow caps the count by
                        // the actor's stock alone, and this branch takes nothing.
                        if (settings.skip)
                        {
                            var publicItemCount = ActorMenu.instance.GetActorItems(-999, 0)[__instance.secondItemId];
                            DateFile.instance.LoseItem(mainActorId, __instance.secondItemId, materialCost, true);
                            DateFile.instance.LoseItem(-999, __instance.secondItemId, itemNum - 1 - materialCost, true);
                        }
                    }
                    // Each extra copy is rolled on its own, so grades and side items can differ
                    // between copies.
                    for (int i = 0; i < itemNum - 1; i++)
                    {
                        getMakeItemId();
                    }
                }
            }
        }

        [HarmonyPatch(typeof(MakeSystem), "GetItem")]
        public static class MakeSystem_GetItem_Patch
        {
            /// <summary>
            /// This runs before the game's GetItem, so the queued extra copies are given out
            /// alongside the normal collection. With nothing queued for this building, it hands
            /// out nothing.
            /// </summary>
            public static void Prefix(MakeSystem __instance)
            {
                if (!Main.enabled) return;
                var mainActorId = DateFile.instance.MianActorID();
                var mapPartId = HomeSystem.instance.homeMapPartId;
                var mapPlaceId = HomeSystem.instance.homeMapPlaceId;
                int actorId;
                // Items go to the main actor when the home map part and place match the main
                // actor's current ones, and to -999 otherwise.
                if (mapPartId == DateFile.instance.mianPartId && mapPlaceId == DateFile.instance.mianPlaceId)
                    actorId = mainActorId;
                else
                    actorId = -999;
                var buildId = HomeSystem.instance.homeMapbuildingIndex;
                if (storeMakeItems.ContainsKey(buildId))
                {
                    // Turns the queued id-to-count map into the {id, count} pairs that
                    // DateFile.GetItem takes.
                    var arr = new List<int[]>();
                    foreach (var i in storeMakeItems[buildId])
                    {
                        arr.Add(new int[] { i.Key, i.Value });
                    }

                    DateFile.instance.GetItem(actorId, arr, false, 0, 0);
                    // The queue is cleared after it is handed out, so the same building never pays
                    // it twice.
                    storeMakeItems.Remove(buildId);
                }
            }
        }

        [HarmonyPatch(typeof(MakeSystem), "SetMakeWindow")]
        public static class MakeSystem_SetMakeWindow_Patch
        {
            /// <summary>
            /// Only when the current make type is 0 does this take over. It stores the new type,
            /// clears the main, secondary and three third item slots, and redraws through
            /// UpdateMakeWindow instead of running the game's method. Any other current type runs
            /// the original.
            /// </summary>
            private static bool Prefix(MakeSystem __instance, ref int typ, ref int ___makeTyp, ref int ___mianItemId, ref int ___secondItemId, ref int[] ___thirdItemId)
            {
                if (!Main.enabled) return true;
                if (___makeTyp != 0) return true;
                ___makeTyp = typ;
                ___mianItemId = 0;
                ___secondItemId = 0;
                ___thirdItemId[0] = 0;
                ___thirdItemId[1] = 0;
                ___thirdItemId[2] = 0;
                __instance.UpdateMakeWindow();
                return false;
            }
        }

        [HarmonyPatch(typeof(MakeSystem), "UpdateMakeWindow")]
        public static class MakeSystem_UpdateMakeWindow_Patch
        {
            public static int nowDuration;//主材料天花板
            public static int materialId;
            public static int materialNum;

            /// <summary>
            /// Recomputes the count cap whenever the window redraws, then sets itemNum to that cap
            /// so the window opens at the most copies allowed.
            /// </summary>
            public static void Postfix(MakeSystem __instance)
            {
                if (!Main.enabled) return;
                //这些额外的信息只用于普通装备
                if (MakeSystem_UpdateUseResource_Patch.makeTyp != 0) return;
                if (__instance.mianItemId > 0)
                {
                    // Item field 901 of the main item bounds the count, and it is 0 when no main
                    // item is chosen.
                    nowDuration = int.Parse(DateFile.instance.GetItemDate(__instance.mianItemId, 901, true));
                }
                else
                {
                    nowDuration = 0;
                }
                if (__instance.secondItemId > 0)
                {
                    materialId = __instance.secondItemId;
                    var mainActorId = DateFile.instance.MianActorID();
                    var mainActorItems = ActorMenu.instance.GetActorItems(mainActorId, 0);
                    // With skip on, the material count is the sum of the main actor's stock and
                    // the stock of -999, or whichever of the two holds it.
                    if (settings.skip)
                    {
                        var miscActorItems = ActorMenu.instance.GetActorItems(-999, 0);
                        if (miscActorItems.ContainsKey(materialId) && mainActorItems.ContainsKey(materialId))
                        {
                            materialNum = mainActorItems[materialId] + miscActorItems[materialId];
                        }
                        else if (mainActorItems.ContainsKey(materialId))
                        {
                            materialNum = mainActorItems[materialId];
                        }
                        else
                        {
                            materialNum = miscActorItems[materialId];
                        }
                    }
                    else
                    {
                        // With skip off, only the main actor's stock counts, and it is 0 when
                        // the actor lacks the material.
                        if (mainActorItems.ContainsKey(materialId))
                        {
                            materialNum = mainActorItems[materialId];
                        }
                        else
                        {
                            materialNum = 0;
                        }
                    }
                }
                else
                {
                    materialId = 0;
                    materialNum = 0;
                }
                // A maxNum of -1 means no cap is known. The label shows "- " in that case, and
                // itemNum drops to 1, where the add button then pins it.
                if (nowDuration == 0 || materialNum == 0)
                {
                    maxNum = -1;
                    itemNum = 1;
                }
                else
                {
                    // The secondary material's field 47 decides whether batching is allowed. At 1
                    // or less, the cap is the smaller of the two limits: 5 from field 901 and 3
                    // held gives maxNum 3 and itemNum 3. A higher value locks both at 1.
                    if (int.Parse(DateFile.instance.GetItemDate(MakeSystem.instance.secondItemId, 47, true)) <= 1)
                    {
                        maxNum = nowDuration > materialNum ? materialNum : nowDuration;
                        itemNum = maxNum;
                    }
                    else
                    {
                        maxNum = 1;
                        itemNum = 1;
                    }
                }
                MakeSystem_ShowMakeWindow_Patch.setNumText();
            }
        }

        [HarmonyPatch(typeof(MakeSystem), "ShowMakeWindow")]
        public static class MakeSystem_ShowMakeWindow_Patch
        {
            public static bool gen = false;

            /// <summary>
            /// Clears the game's resource-level children first, then builds the count controls on
            /// first use, or again when the earlier clones have been destroyed.
            /// </summary>
            private static void Postfix(MakeSystem __instance)
            {
                if (!enabled) return;
                RemoveAllUseResourceLevel(__instance);
                if (addNumButton.Count == 0)
                {
                    Paste(__instance, __instance.addResourceLevelButton, 0);
                    Paste(__instance, __instance.removeResourceLevelButton, 1);
                    gen = true;
                    // Set before PasteText, whose initial label text shows 20 as the maximum.
                    maxNum = 20;
                    PasteText(__instance);
                }
                else
                {
                    // Unity's overloaded == treats a destroyed object as null. This shows that the
                    // window was rebuilt and the stored clones are stale.
                    if (addNumButton[0] == null)
                    {
                        addNumButton.Clear();
                        removeNumButton.Clear();
                        numTexts.Clear();
                        Paste(__instance, __instance.addResourceLevelButton, 0);
                        Paste(__instance, __instance.removeResourceLevelButton, 1);
                        gen = true;
                        maxNum = 20;
                        PasteText(__instance);
                    }
                }
            }

            /// <summary>
            /// Formats the maximum as "- " when maxNum is -1 and as the number otherwise. It also
            /// refreshes the cost totals before writing the first two count labels.
            /// </summary>
            public static void setNumText()
            {
                string showMaxNum;
                if (maxNum == -1)
                {
                    showMaxNum = "- ";
                }
                else
                {
                    showMaxNum = maxNum + "";
                }

                MakeSystem ms = MakeSystem.instance;
                // gen is tested first, so numTexts[0] is never read before PasteText has added any
                // label.
                if (gen && numTexts[0] != null)
                {
                    showTotalCost(ms);
                    numTexts[0].text = string.Format("数量×{0}({1}{2})", itemNum, DateFile.instance.massageDate[7013][1], showMaxNum);
                    numTexts[1].text = string.Format("数量×{0}({1}{2})", itemNum, DateFile.instance.massageDate[7013][1], showMaxNum);
                }
            }
        }

        /// <summary>
        /// Mod-manager settings, saved through UnityModManager's generic Save.
        /// </summary>
        public class Settings : UnityModManagerNet.UnityModManager.ModSettings
        {
            public override void Save(UnityModManagerNet.UnityModManager.ModEntry modEntry)
            {
                UnityModManagerNet.UnityModManager.ModSettings.Save<Settings>(this, modEntry);
            }
            /// <summary>
            /// When true, the stock held by -999 counts toward the cap and is used up after the
            /// main actor's own stock.
            /// </summary>
            public bool skip = true;
        }

        /// <summary>
        /// Mod-manager entry point. It loads settings, applies every HarmonyPatch class in this
        /// assembly under the mod's id, and registers the toggle, GUI and save callbacks.
        /// </summary>
        public static bool Load(UnityModManagerNet.UnityModManager.ModEntry modEntry)
        {
            Logger = modEntry.Logger;
            Logger.Log("make more mod start");
            settings = Settings.Load<Settings>(modEntry);
            var harmony = HarmonyInstance.Create(modEntry.Info.Id);
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            modEntry.OnToggle = OnToggle;
            modEntry.OnGUI = OnGUI;
            modEntry.OnSaveGUI = OnSaveGUI;
            return true;
        }

        private static void OnSaveGUI(UnityModManagerNet.UnityModManager.ModEntry modEntry)
        {
            settings.Save(modEntry);
        }

        /// <summary>
        /// Only an enable request changes enabled. A disable request returns false before enabled
        /// is touched.
        /// </summary>
        public static bool OnToggle(UnityModManagerNet.UnityModManager.ModEntry modEntry, bool value)
        {
            if (!value) return false;
            enabled = value;
            return true;
        }

        /// <summary>
        /// Draws a read-only info box in the mod manager panel. Nothing here changes settings.
        /// </summary>
        private static void OnGUI(UnityModManagerNet.UnityModManager.ModEntry modEntry)
        {
            GUILayout.BeginVertical("Box", new GUILayoutOption[0]);
            GUILayout.Label("提示: 对于需要消耗时节才能完成的高级装备，暂不支持批量制作，其制作数将锁定为1", new GUILayoutOption[0]);
            GUILayout.Label("time: 2018-10-19", new GUILayoutOption[0]);
            GUILayout.Label("author: 无名氏", new GUILayoutOption[0]);
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Clones each button in the array under the same parent, 12 units lower. type 0 makes add
        /// controls, and any other value makes remove controls.
        /// </summary>
        public static void Paste(MakeSystem __instance, Button[] addbutton, int type)
        {
            foreach (var temp in addbutton)
            {
                Button button = Object.Instantiate(temp, new Vector3(temp.transform.position.x, temp.transform.position.y, temp.transform.position.z), Quaternion.identity, temp.transform.parent);
                button.transform.parent = temp.transform.parent;
                button.gameObject.name = temp.gameObject.name;
                // Forced on because the clone copies the source's state, which may be
                // non-interactable.
                button.interactable = true;
                var curpos = temp.transform.position;
                button.transform.position = new Vector3(curpos.x, curpos.y - 12, 0);
                // Turns off persistent listener 0 so that a click on the clone does not run the
                // game's original handler, only the attached click action.
                button.onClick.SetPersistentListenerState(0, UnityEventCallState.Off);
                if (type == 0)
                {
                    button.gameObject.AddComponent<AddClickAction>();
                    addNumButton.Add(button);
                }
                else
                {
                    button.gameObject.AddComponent<RemoveClickAction>();
                    removeNumButton.Add(button);
                }
            }
        }

        /// <summary>
        /// Clones each resource-level label 4 units lower as a count label. Each call also enlarges
        /// the original's font by 4 and makes the clone one point larger: 14 becomes 18 for the
        /// original and 19 for the clone.
        /// </summary>
        public static void PasteText(MakeSystem __instance)
        {
            foreach (var temp in __instance.useResourceLevelText)
            {
                var orign = temp;
                Text text = Object.Instantiate(orign, new Vector3(orign.transform.position.x, orign.transform.position.y, orign.transform.position.z), Quaternion.identity, temp.transform.parent);
                text.transform.parent = orign.transform.parent;
                text.gameObject.name = orign.gameObject.name;
                var curpos = orign.transform.position;
                text.transform.position = new Vector3(curpos.x, curpos.y - 4, 0);
                orign.fontSize += 4;
                text.fontSize = orign.fontSize + 1;
                text.text = string.Format("数量×{0}({1}{2})", itemNum, DateFile.instance.massageDate[7013][1], 20);
                numTexts.Add(text);
            }
        }

        public static void contac()
        {
            var secondItemId = MakeSystem.instance.secondItemId;
            var mainActorId = DateFile.instance.MianActorID();
            if (settings.skip)
            {
                var itemMapping = ActorMenu.instance.GetActorItems(-999, 0);
                var itemMapping2 = ActorMenu.instance.GetActorItems(mainActorId, 0);
                foreach (var i in itemMapping2)
                {
                    if (itemMapping.ContainsKey(i.Key))
                    {
                        itemMapping[i.Key] += i.Value;
                    }
                    else
                    {
                        itemMapping.Add(i.Key, i.Value);
                    }
                }
            }
            else
            {
                var itemMapping2 = ActorMenu.instance.GetActorItems(mainActorId, 0);
            }
        }

        /// <summary>
        /// Rolls one extra made item and queues it, with any side items, in storeMakeItems under
        /// the current building index. It also returns the three ids, with 0 for a side item that
        /// was not produced.
        /// </summary>
        private static int[] getMakeItemId()
        {
            var ms = MakeSystem.instance;
            var mapPartId = HomeSystem.instance.homeMapPartId;
            var mapPlaceId = HomeSystem.instance.homeMapPlaceId;
            var buildId = HomeSystem.instance.homeMapbuildingIndex;
            var mainActorId = DateFile.instance.MianActorID();
            // Writes the make item type into value slot 9 of the current building before rolling.
            DateFile.instance.SetHomeBuildingValue(mapPartId, mapPlaceId, buildId, 9, ms.makeItemTyp);
            bool hasMatchingNeighbour = false;
            // Sets the flag if any neighbouring building's base entry field 79 equals baseMakeTyp.
            // The flag gates the second grade bonus.
            foreach (int index in HomeSystem.instance.GetBuildingNeighbor(mapPartId, mapPlaceId, buildId, 1))
            {
                if (DateFile.instance.homeBuildingsDate[mapPartId][mapPlaceId].ContainsKey(index))
                {
                    int neighbourBaseId = DateFile.instance.homeBuildingsDate[mapPartId][mapPlaceId][index][0];
                    if (neighbourBaseId > 0 && int.Parse(DateFile.instance.basehomePlaceDate[neighbourBaseId][79]) == ms.baseMakeTyp)
                    {
                        hasMatchingNeighbour = true;
                        break;
                    }
                }
            }
            int skillLevel = ms.GetSkillLevel(ms.baseMakeTyp, mainActorId, true);
            // Skill level plus field 42 of the main item. This is compared against the thresholds
            // below.
            int skillValue = skillLevel + int.Parse(DateFile.instance.GetItemDate(ms.mianItemId, 42, true));
            int resourceLevelStep = int.Parse(DateFile.instance.baseSkillDate[ms.baseMakeTyp - 1][14]);
            var grade = int.Parse(DateFile.instance.GetItemDate(ms.secondItemId, 8, true));
            // Two skill thresholds from the material's need value and its field 8 grade. For need
            // 100 and grade 3, they are 160 and 240.
            var baseSkill1 = ms.GetItemNeedSkillValue(ms.secondItemId, ms.baseMakeTyp, mapPartId, mapPlaceId, buildId, false) + grade * 20;
            var baseSkill2 = baseSkill1 + (grade + 1) * 20;
            if (ms.makeItemTyp == 1501 || ms.makeItemTyp == 1502)
            {
                // For types 1501 and 1502, the grade comes from skill: min(skillLevel /
                // maxFoodLevel, 7) minus the material grade, floored at 0. For example, 50 / 10
                // with material grade 2 gives 3, and the thresholds are recomputed from the item
                // secondItemId+3.
                grade = Mathf.Max(Mathf.Min(skillLevel / ms.maxFoodLevel, 7) - grade, 0);
                int NeedItemId = ms.secondItemId + grade;
                var starNeed = int.Parse(DateFile.instance.GetItemDate(NeedItemId, 8, true));
                baseSkill1 = ms.GetItemNeedSkillValue(NeedItemId, ms.baseMakeTyp, mapPartId, mapPlaceId, buildId, false) + starNeed * 20;
                baseSkill2 = baseSkill1 + (starNeed + 1) * 20;
            }
            else if (ms.makeItemTyp == 901)
            {
                // Type 901 halves the grade: grade 5 gives 1, clamped to 0..3. Other types
                // subtract 2 and clamp to 0..6.
                grade = Mathf.Clamp(grade / 2 - 1, 0, 3);
            }
            else
            {
                grade = Mathf.Clamp(grade - 2, 0, 6);
            }
            // First bonus step: the resource level must reach 10 steps and skill must meet the
            // first threshold. With a step of 5, that needs a level of at least 50.
            if (ms.useResourceLevel >= resourceLevelStep * 10 && skillValue >= baseSkill1)
            {
                grade++;
            }
            // Second step: it also needs the matching neighbour, a level of 20 steps, 100 for a
            // step of 5, and the higher threshold.
            if (hasMatchingNeighbour && ms.useResourceLevel >= resourceLevelStep * 20 && skillValue >= baseSkill2)
            {
                grade++;
            }
            // This one material and type pair gives grade 0 and no side items.
            bool noBonus = ms.secondItemId == 5003 && ms.makeItemTyp == 801;
            if (noBonus)
            {
                grade = 0;
            }
            int makeItemIndex = int.Parse(DateFile.instance.GetItemDate(ms.secondItemId, 48, true));
            // Material field 48 picks the makeItemDate entry. Its '|'-separated ids are chosen
            // uniformly, since the int Random.Range excludes its upper bound.
            string[] baseItemIds = DateFile.instance.makeItemDate[ms.makeItemTyp][makeItemIndex].Split(new char[]
            {
                '|'
            });
            int baseItemId = int.Parse(baseItemIds[Random.Range(0, baseItemIds.Length)]);
            // The final id is the picked base plus the grade offset. The two trailing arguments
            // depend on DateFile.makePower.
            int madeItemId = DateFile.instance.MakeNewItem(baseItemId + grade, 0, 0, (!DateFile.instance.makePower) ? 50 : 999, (!DateFile.instance.makePower) ? 20 : 100);
            int sideItemId = 0;
            int skillSideItemId = 0;
            if (!noBonus)
            {
                int materialSideItemId = int.Parse(DateFile.instance.GetItemDate(ms.secondItemId, 52, true));
                // The material side item always drops under makePower. Otherwise it drops with (10
                // - its field 8) * 10 percent chance, so field 8 = 3 gives 70%.
                if (materialSideItemId != 0 && (DateFile.instance.makePower || Random.Range(0, 100) < (10 - int.Parse(DateFile.instance.GetItemDate(materialSideItemId, 8, true))) * 10))
                {
                    sideItemId = materialSideItemId;
                }
                // The skill row is the made item's field 41 minus 1. Row value 16 is the chance,
                // raised to 100 under makePower when positive.
                int skillIndex = int.Parse(DateFile.instance.GetItemDate(madeItemId, 41, true)) - 1;
                int skillSideItemChance = int.Parse(DateFile.instance.baseSkillDate[skillIndex][16]);
                if (skillSideItemChance > 0 && DateFile.instance.makePower)
                {
                    skillSideItemChance = 100;
                }
                if (Random.Range(0, 100) < skillSideItemChance)
                {
                    // The base comes from row value 15, plus the made item's field 8 minus 1 minus
                    // a random 0..2, clamped to 0..8. Field 8 = 5 with a roll of 1 adds 3.
                    skillSideItemId = DateFile.instance.MakeNewItem(int.Parse(DateFile.instance.baseSkillDate[skillIndex][15]) + Mathf.Clamp(int.Parse(DateFile.instance.GetItemDate(madeItemId, 8, true)) - 1 - Random.Range(0, 3), 0, 8), 0, 0, 50, 20);
                }
            }
            // Adds one to the queued count of each of the three ids, creating the building's map
            // on first use.
            foreach (var itemId in new int[] { madeItemId, sideItemId, skillSideItemId })
            {
                if (!Main.storeMakeItems.ContainsKey(buildId))
                {
                    Main.storeMakeItems.Add(buildId, new Dictionary<int, int>());
                }
                if (Main.storeMakeItems[buildId].ContainsKey(itemId))
                {
                    Main.storeMakeItems[buildId][itemId] += 1;
                }
                else
                {
                    Main.storeMakeItems[buildId].Add(itemId, 1);
                }
            }
            return new[] { madeItemId, sideItemId, skillSideItemId };
        }

        /// <summary>
        /// For each active resource slot it writes "stock / cost × itemNum", colouring the stock by
        /// whether it covers the total. It then re-evaluates the make-window state so that the
        /// start button follows the batch cost. It returns whether every resource is covered.
        /// </summary>
        public static bool showTotalCost(MakeSystem ms)
        {
            bool enough = true;
            int[] actorResources = ActorMenu.instance.ActorResource(DateFile.instance.MianActorID());
            for (int i = 0; i < ms.useResource.Length; i++)
            {
                if (ms.useResource[i].activeSelf)
                {
                    // Slot 5 is priced with the cached money, and every other slot with the
                    // resource size.
                    int cost = i != 5 ? MakeSystem_UpdateUseResource_Patch.useResourceSize : MakeSystem_UpdateUseResource_Patch.useMoney;
                    // Only labels whose text has exactly two '/' characters are rewritten. For
                    // example, a cost of 10 with itemNum 3 against 25 held exceeds the stock, uses
                    // the first colour and clears enough.
                    if (ms.useResourceText[i].text.Split(new char[] { '/' }).Length == 3)
                    {
                        if (cost * itemNum > actorResources[i])
                        {
                            enough = false;
                            ms.useResourceText[i].text = string.Format("{0} / {1}", DateFile.instance.SetColoer(10004, actorResources[i].ToString(), false), cost * itemNum);
                        }
                        else
                        {
                            ms.useResourceText[i].text = string.Format("{0} / {1}", DateFile.instance.SetColoer(20004, actorResources[i].ToString(), false), cost * itemNum);
                        }
                    }
                }
            }
            // Reads MakeSystem's private itemWindowFix by reflection. When it is true, the
            // material's need value is treated as 0.
            var itemWindowFixField = ms.GetType().GetField("itemWindowFix", BindingFlags.Instance | BindingFlags.NonPublic);
            bool itemWindowFix = (bool)itemWindowFixField.GetValue(ms);
            //点击开始制作
            bool canStart = false;
            int skillValue = ms.GetSkillLevel(ms.baseMakeTyp, DateFile.instance.MianActorID(), true) + int.Parse(DateFile.instance.GetItemDate(ms.mianItemId, 42, true));
            int itemNeedSkillValue = itemWindowFix ? 0 : ms.GetItemNeedSkillValue(ms.secondItemId, ms.baseMakeTyp, HomeSystem.instance.homeMapPartId, HomeSystem.instance.homeMapPlaceId, HomeSystem.instance.homeMapbuildingIndex, true);
            // Skill required is material field 43 minus the need value, floored at 0, and it is 0
            // when no material is set.
            int needSkill = (ms.secondItemId <= 0) ? 0 : Mathf.Max(int.Parse(DateFile.instance.GetItemDate(ms.secondItemId, 43, true)) - itemNeedSkillValue, 0);
            // The first failing check wins, in this order: no main item, main item field 901 at 0
            // or below, no material, skill too low, resources short, and make type not set. Each
            // shows its own state panel and message, and only the final branch can enable
            // starting.
            if (ms.mianItemId <= 0)
            {
                ms.makeStateBack[1].gameObject.SetActive(true);
                ms.makeStateBack[1].color = new Color(1f, 0.78431374f, 0f, ms.makeStateBack[1].color.a);
                ms.makeStateText[1].text = DateFile.instance.SetColoer(20008, DateFile.instance.massageDate[7012][0].Split(new char[] { '|' })[0], false);
                ms.buttonMassage = DateFile.instance.massageDate[658][2].Split(new char[] { '|' })[0] + "\n";
            }
            else if (int.Parse(DateFile.instance.GetItemDate(ms.mianItemId, 901, true)) <= 0)
            {
                ms.makeStateBack[1].gameObject.SetActive(true);
                ms.makeStateBack[1].color = new Color(1f, 0f, 0f, ms.makeStateBack[1].color.a);
                ms.makeStateText[1].text = DateFile.instance.SetColoer(20010, DateFile.instance.massageDate[7012][2].Split(new char[] { '|' })[2], false);
                ms.buttonMassage = DateFile.instance.massageDate[658][2].Split(new char[] { '|' })[2] + "\n";
            }
            else if (ms.secondItemId <= 0)
            {
                ms.makeStateBack[2].gameObject.SetActive(true);
                ms.makeStateBack[2].color = new Color(1f, 0.78431374f, 0f, ms.makeStateBack[2].color.a);
                ms.makeStateText[2].text = DateFile.instance.SetColoer(20008, DateFile.instance.massageDate[7012][1].Split(new char[] { '|' })[0], false);
                ms.buttonMassage = DateFile.instance.massageDate[658][2].Split(new char[] { '|' })[1] + "\n";
            }
            else if (skillValue < needSkill)
            {
                ms.makeStateBack[2].gameObject.SetActive(true);
                ms.makeStateBack[2].color = new Color(1f, 0f, 0f, ms.makeStateBack[2].color.a);
                ms.makeStateText[2].text = DateFile.instance.SetColoer(20010, DateFile.instance.massageDate[7012][2].Split(new char[] { '|' })[1], false);
                ms.buttonMassage = DateFile.instance.massageDate[658][2].Split(new char[] { '|' })[3] + "\n";
            }
            else if (!enough)
            {
                ms.makeStateBack[3].gameObject.SetActive(true);
                ms.makeStateBack[3].color = new Color(1f, 0f, 0f, ms.makeStateBack[3].color.a);
                ms.makeStateText[3].text = DateFile.instance.SetColoer(20010, DateFile.instance.massageDate[7012][2].Split(new char[] { '|' })[0], false);
                ms.buttonMassage = DateFile.instance.massageDate[658][2].Split(new char[] { '|' })[4] + "\n";
                ms.makeStateBack[0].gameObject.SetActive(false);
            }
            else if (ms.makeItemTyp <= 0)
            {
                ms.makeStateBack[3].gameObject.SetActive(true);
                ms.makeStateBack[3].color = new Color(1f, 0.78431374f, 0f, ms.makeStateBack[3].color.a);
                ms.makeStateText[3].text = DateFile.instance.SetColoer(20008, DateFile.instance.massageDate[7012][3], false);
                ms.buttonMassage = DateFile.instance.massageDate[658][2].Split(new char[] { '|' })[5] + "\n";
                ms.makeStateBack[0].gameObject.SetActive(false);
            }
            else
            {
                ms.makeStateBack[3].gameObject.SetActive(false);
                ms.makeStateBack[0].gameObject.SetActive(true);
                ms.makeStateBack[0].color = new Color(0.49019608f, 0.7254902f, 1f, ms.makeStateBack[0].color.a);
                ms.makeStateText[0].text = DateFile.instance.SetColoer(20005, DateFile.instance.massageDate[7012][4], false);
                if (ms.mianItemId != 0)
                {
                    canStart = true;
                }
            }
            // Interactable only in the final branch, and only with a nonzero main item.
            ms.startWorkButton[0].interactable = canStart;
            return enough;
        }

        /// <summary>
        /// Clears every child under each resource-level holder, then sets the level to 0 through
        /// the game's setter. Unity's Destroy is deferred to the end of the frame, so childCount
        /// stays stable during the loop.
        /// </summary>
        public static void RemoveAllUseResourceLevel(MakeSystem ms)
        {
            for (int i = 0; i < ms.useResourceLevelHolder.Length; i++)
            {
                for (int j = 0; j < ms.useResourceLevelHolder[i].childCount; j++)
                {
                    GameObject.Destroy(ms.useResourceLevelHolder[i].GetChild(j).gameObject);
                }
            }
            ms.useResourceLevel = 0;
            ms.SetUseResourceLevel(0);
        }
    }
}
