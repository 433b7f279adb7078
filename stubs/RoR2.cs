// Stand-in for the game's own code, which can't run here: the body catalog that the game fills with its
// body prefabs and then makes available, the skin and model types the plug-in builds on, and the game's
// language strings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        // Runs the callback at once when the resource is available, and otherwise when it becomes so.
        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        public void MakeAvailable()
        {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        // Indexed by body index: each body's skins.
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

        // The game fills the catalog with its body prefabs, each body's skins taken from its model, and
        // then makes the catalog available.
        public static void SetBodyPrefabs(GameObject[] prefabs)
        {
            bodyPrefabs = prefabs;
            skins = prefabs.Select(prefab => prefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins).ToArray();
            availability.MakeAvailable();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

        public static int FindBodyIndex(GameObject bodyPrefab) => Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        // The renderers of rootObject that the skin changes, worked out when the skin is made.
        internal Renderer[] renderers;

        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }

        // Works from the skin's fields, so it throws on a skin whose fields are not set yet.
        private void Awake()
        {
            renderers = rendererInfos.Select(info => info.renderer).Concat(meshReplacements.Select(replacement => replacement.renderer)).Distinct().ToArray();
        }
    }

    public class Language
    {
        private readonly IReadOnlyDictionary<string, string> ownStrings;
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        // The game gives each language its own strings.
        public Language(IReadOnlyDictionary<string, string> ownStrings)
        {
            this.ownStrings = ownStrings;
        }

        // Not inlined, so that a hook on it reaches every caller.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            strings.Clear();
            foreach (var pair in ownStrings)
            {
                strings[pair.Key] = pair.Value;
            }
        }

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public string GetString(string token) => strings.TryGetValue(token, out var localizedString) ? localizedString : token;
    }
}
