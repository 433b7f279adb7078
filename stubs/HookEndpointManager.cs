// Replacement for MonoMod.RuntimeDetour.HookGen's HookEndpointManager, which can't be had here: it
// hands each detour to Harmony. While a hook is on a method, every call of that method runs the hook in
// its place, with orig (the hook's first parameter) running the original method and self the instance.
// It takes one hook a method, on instance methods that return nothing, as the plug-in's hooks are.
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen.HookEndpointManager");
        private static readonly Dictionary<MethodBase, (Delegate hook, Delegate orig)> hooks = new Dictionary<MethodBase, (Delegate, Delegate)>();

        // Set while orig calls the original, so that the prefix lets that one call through.
        [ThreadStatic]
        private static MethodBase runningOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.ContainsKey(method))
            {
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            hooks[method] = (hook, Original(method, hook.Method.GetParameters()[0].ParameterType));
        }

        // Takes off the hook if it equals the one given; the method then runs as before.
        public static void Remove(MethodBase method, Delegate hook)
        {
            if (hooks.TryGetValue(method, out var added) && added.hook.Equals(hook))
            {
                hooks.Remove(method);
                harmony.Unpatch(method, HarmonyPatchType.Prefix, harmony.Id);
            }
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            if (runningOriginal == __originalMethod)
            {
                runningOriginal = null;
                return true;
            }
            var (hook, orig) = hooks[__originalMethod];
            hook.Method.Invoke(hook.Target, BindingFlags.DoNotWrapExceptions, null, new[] { orig, __instance }.Concat(__args).ToArray(), null);
            return false;
        }

        // Builds orig, of the hook's delegate type: it calls the original method on its first argument.
        private static Delegate Original(MethodBase method, Type origType)
        {
            Action<object[]> run = arguments =>
            {
                runningOriginal = method;
                method.Invoke(arguments[0], BindingFlags.DoNotWrapExceptions, null, arguments.Skip(1).ToArray(), null);
            };
            var parameters = origType.GetMethod("Invoke").GetParameters().Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
            var arguments = Expression.NewArrayInit(typeof(object), parameters.Select(parameter => Expression.Convert(parameter, typeof(object))));
            return Expression.Lambda(origType, Expression.Invoke(Expression.Constant(run), arguments), parameters).Compile();
        }
    }
}
