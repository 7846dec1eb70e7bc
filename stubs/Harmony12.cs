// Stand-in for the mod manager's Harmony12 library: it hands on to the NuGet package Lib.Harmony 2.4.3.
using System;
using System.Reflection;

namespace Harmony12
{
    public class HarmonyInstance
    {
        private readonly HarmonyLib.Harmony harmony;

        private HarmonyInstance(string id)
        {
            harmony = new HarmonyLib.Harmony(id);
        }

        public static HarmonyInstance Create(string id)
        {
            return new HarmonyInstance(id);
        }

        public void PatchAll(Assembly assembly)
        {
            harmony.PatchAll(assembly);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class HarmonyPatch : HarmonyLib.HarmonyPatch
    {
        public HarmonyPatch(Type declaringType, string methodName) : base(declaringType, methodName)
        {
        }
    }
}
