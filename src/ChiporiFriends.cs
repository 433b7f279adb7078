using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using R2API.Utils;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace R2API.Utils
{
    // This is replacing Enigmatic.Thunder dependancy because it was breaking my mods up a bit
    // Now shoved it in so it shouldn't be a problem.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ManualNetworkRegistrationAttribute : Attribute
    {
    }
}

namespace EnigmaticThunder.Util
{
    // This is replacing Enigmatic.Thunder dependancy because it was breaking my mods up a bit
    // Now shoved it in so it shouldn't be a problem.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ManualNetworkRegistrationAttribute : Attribute
    {
    }
}
namespace ChiporiFriends
{
    /// <summary>
    /// The plugin GUID should stay the same across releases so BepInEx and other mods see one
    /// plugin.
    /// </summary>
    [BepInPlugin("com.Belveto.ChiporiFriends", "ChiporiFriends", "1.0.1")]
    public class ChiporiFriendsPlugin : BaseUnityPlugin
    {
        //
        // Shaders are hard to export straight from Unity, so they are linked in code.
        //
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        /// <summary>
        /// The bundle stays loaded for the whole session, because the skins load their icons,
        /// meshes and materials from it later, once the body catalog is ready.
        /// </summary>
        private static AssetBundle assetBundle;

        internal static ChiporiFriendsPlugin Instance { get; private set; }
        /// <summary>
        /// This is null until Start runs.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        private void Start()
        {
            // This is set before any hook or callback is registered, so InstanceLogger can use it
            // inside them.
            Instance = this;

            //
            // All body mod bundles have a very similar "AssetBundle" variable, you can copy/paste the names and stuff yada yada
            //
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ChiporiFriends.lunitachiporifriends"))
            {
                // lunitachiporifriends is the name of the unity asset bundle itself. So copy that and rename it to whatever your assetbundle is called.

                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            //
            // The skins are added once the body catalog is available.
            //
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            //
            // Hooks Language.LoadStrings so the skin name tokens get their display names.
            //
            var loadStringsMethodInfo = typeof(Language).GetMethod("LoadStrings");
            // HookEndpointManager.Add sets a detour on the method, and the handler receives the
            // original as orig.
            HookEndpointManager.Add(loadStringsMethodInfo, (Action<Action<Language>, Language>)LanguageLoadStrings);

            //
            // Calling the method to replace shaders. So money, so easy.
            //
            ReplaceShaders();
        }

        //
        // Shaders must be called like this - UnityEngine.Shader shaderVariable = UnityEngine.Shader.Find("Hopoo Games/Deferred/Standard");
        // The above line finds the MAIN shader used by RoR.
        //
        private static void ReplaceShaders()
        {
            //
            // Each material is loaded from the bundle, given the game's shader and kept in the list.
            //
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Artificer/Chipori Friends/Textures/Typix/TypieBodyTexture.mat", "Hopoo Games/Deferred/Standard"));
            // The body and robe materials are loaded in pairs for each character. The list keeps a
            // reference to all six.
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Artificer/Chipori Friends/Textures/Typix/TypieRobeTexture.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Artificer/Chipori Friends/Textures/Luni/LuniBodyTexture.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Artificer/Chipori Friends/Textures/Luni/LuniRobeTexture.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Artificer/Chipori Friends/Textures/Druly/DrulyBodyTexture.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Artificer/Chipori Friends/Textures/Druly/DrulyRobeTexture.mat", "Hopoo Games/Deferred/Standard"));
        }

        /// <summary>
        /// The material is changed in place, so any later LoadAsset call for the same path gets the
        /// same material with the game's shader already set.
        /// </summary>
        private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            // LoadAsset returns null for a wrong path, and the next line then throws, which stops
            // the remaining ReplaceShaders calls and the rest of Start.
            var mat = assetBundle.LoadAsset<Material>(materialPath);
            // If Shader.Find does not find the name it returns null, and the material is left with
            // no shader.
            mat.shader = Shader.Find(shaderName);
            return mat;
        }

        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original runs first, so these tokens are set after the game's own strings load
            // and cannot be overwritten by them.
            orig(self);

            //
            // Could have been automated for multiple languages, but almost noone makes mods for others and even then Google Translate works. Simply copy and put in the skin name.
            //

            self.SetStringByToken("BELVETO_SKIN_SKINCONFIG_TYPIE_NAME", "Typix");
            // These tokens must match the nameToken strings given to the skins exactly, or the
            // skins show the raw token.
            self.SetStringByToken("BELVETO_SKIN_SKINCONFIG_LUNI_NAME", "Luni");
            self.SetStringByToken("BELVETO_SKIN_SKINCONFIG_DRULY_NAME", "Druly");
        }

        //
        // Empty hook body: SkinDef.Awake is skipped while the skins are being built.
        //
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }

        /// <summary>
        /// BodyCatalog calls this once it is available, so FindBodyPrefab and BodyCatalog.skins are
        /// already filled.
        /// </summary>
        private static void BodyCatalogInit()
        {
            var methodInfo = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            // The hook is added before any SkinDef is created, because
            // ScriptableObject.CreateInstance runs Awake at once, before the fields below are
            // filled in.
            HookEndpointManager.Add(methodInfo, (Action<Action<SkinDef>, SkinDef>)Nothing);
            AddMageBodySkinConfigTypieSkin();
            AddMageBodySkinConfigLuniSkin();
            AddMageBodySkinConfigDrulySkin();
            // Removing the hook right after the three skins are built keeps SkinDef.Awake running
            // for every skin created later, including the game's own.
            HookEndpointManager.Remove(methodInfo, (Action<Action<SkinDef>, SkinDef>)Nothing);
        }

        //
        // Outermost skin-adding function.
        //
        private static void AddMageBodySkinConfigTypieSkin()
        {
            //
            // This whole section changes. You need to link the body, model, skin, and whatever else. It really isn't that bad and I tried making it as easy as possible.
            //
            string bodyName = "MageBody";
            // This string becomes the SkinDef's object name and also appears in the failure log.
            string skinName = "SkinConfig Typie";

            try
            {
                // Every failure in this block is caught below, so one skin failing to load does
                // not stop the other two.
                var body = BodyCatalog.FindBodyPrefab(bodyName);

                var modelLocator = body.GetComponent<ModelLocator>();

                var gameObject = modelLocator.modelTransform.gameObject;

                var modelSkinController = gameObject.GetComponent<ModelSkinController>();
                // Passing true includes inactive children, so renderers[6] and renderers[7] count
                // hidden renderers too. This order must match the model, or the wrong parts get
                // the body and robe.
                var renderers = gameObject.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\ChiporiFriends\Icons\SkinConfig TypieIcon.png");
                skin.name = skinName;
                // This token is given its display text in LanguageLoadStrings.
                skin.nameToken = $"BELVETO_SKIN_SKINCONFIG_TYPIE_NAME";
                skin.rootObject = gameObject;
                // Index 0 must exist, or this throws and the catch below skips this skin.
                skin.baseSkins = new SkinDef[] { modelSkinController.skins[0] };
                // Leaving this null means the skin needs no unlock.
                skin.unlockableDef = null; //Or Any unlockableDef
                skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                skin.rendererInfos = new CharacterModel.RendererInfo[]
                {

                    //
                    // In this method, you can link the renderers to your material. Adjust the numbers based on what the game does.
                    //
                    	new CharacterModel.RendererInfo()
                        {
	                        // This loads the same material asset that ReplaceShaders already gave
	                        // the game's shader. The bundle hands back that loaded object, so the
	                        // shader set there carries over.
	                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Artificer/Chipori Friends/Textures/Typix/TypieBodyTexture.mat"),
	                        defaultShadowCastingMode = ShadowCastingMode.On,
	                        ignoreOverlays = false,
	                        renderer = renderers[7]
                        },

                        new CharacterModel.RendererInfo()
                        {
	                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Artificer/Chipori Friends/Textures/Typix/TypieRobeTexture.mat"),
	                        defaultShadowCastingMode = ShadowCastingMode.On,
	                        ignoreOverlays = false,
	                        renderer = renderers[6]
                        }
                };

                //
                // This line swaps the meshes on the same renderers.
                //
                skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
	                new SkinDef.MeshReplacement()
	                {
		                // The Typix, Luni and Druly skins all use the same two meshes and differ
		                // only in their materials.
		                mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\ChiporiFriends\Meshes\Body.mesh"),
		                renderer = renderers[7],
	                },
	                new SkinDef.MeshReplacement()
	                {
		                mesh =   assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\ChiporiFriends\Meshes\Bird Clothes.mesh"),
		                renderer = renderers[6],
	                }
                };

                //
                // Empty/extra skin ops.
                //
                skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                // These get empty arrays instead of null, so the game has nothing to iterate over
                // rather than a null reference.
                skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                //
                // This part is pretty important. The skins array is resized to be 1 skin longer and the new skin goes into the last slot.
                //
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                // After the resize the last index is the old length, so a controller with 2 skins
                // gets this skin at index 2.
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;

                // The catalog entry is replaced with the resized array, because Array.Resize makes
                // a new array and the catalog would otherwise keep the old, shorter one.
                BodyCatalog.skins[BodyCatalog.FindBodyIndex(body)] = modelSkinController.skins;
                //
                // This is what actually adds the skin to the game's body skin list.
                //
            }
            //
            // Logs a warning and the exception if the skin could not be added.
            //
            catch (Exception e)
            {
                // InstanceLogger is null if Start has not set Instance, and then this line throws.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// This does the same thing as the Typie skin method, but with the Luni icon, token and
        /// materials.
        /// </summary>
        private static void AddMageBodySkinConfigLuniSkin()
        {
            string bodyName = "MageBody";
            string skinName = "SkinConfig Luni";

            try
            {
                var body = BodyCatalog.FindBodyPrefab(bodyName);

                var modelLocator = body.GetComponent<ModelLocator>();

                var gameObject = modelLocator.modelTransform.gameObject;

                var modelSkinController = gameObject.GetComponent<ModelSkinController>();
                // This uses the same renderer indexes as Typie.
                var renderers = gameObject.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\ChiporiFriends\Icons\SkinConfig LuniIcon.png");
                skin.name = skinName;
                skin.nameToken = $"BELVETO_SKIN_SKINCONFIG_LUNI_NAME";
                skin.rootObject = gameObject;
                skin.baseSkins = new SkinDef[] { modelSkinController.skins[0] };
                skin.unlockableDef = null; //Or Any unlockableDef
                skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                skin.rendererInfos = new CharacterModel.RendererInfo[]
                {

                    //
                    // In this method, you can link the renderers to your material. Adjust the numbers based on what the game does.
                    //
                    new CharacterModel.RendererInfo()
                    {
	                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Artificer/Chipori Friends/Textures/Luni/LuniBodyTexture.mat"),
	                    defaultShadowCastingMode = ShadowCastingMode.On,
	                    ignoreOverlays = false,
	                    renderer = renderers[7]
					},

                    new CharacterModel.RendererInfo()
                    {
	                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Artificer/Chipori Friends/Textures/Luni/LuniRobeTexture.mat"),
	                    defaultShadowCastingMode = ShadowCastingMode.On,
	                    ignoreOverlays = false,
	                    renderer = renderers[6]
                    }
                };

                //
                // This line swaps the meshes on the same renderers.
                //
                skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
	                new SkinDef.MeshReplacement()
	                {
		                mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\ChiporiFriends\Meshes\Body.mesh"),
		                renderer = renderers[7],
	                },
	                new SkinDef.MeshReplacement()
	                {
		                mesh =   assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\ChiporiFriends\Meshes\Bird Clothes.mesh"),
		                renderer = renderers[6],
	                }
                };

                //
                // Empty/extra skin ops.
                //
                skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                //
                // This part is pretty important. The skins array is resized to be 1 skin longer and the new skin goes into the last slot.
                //
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;

                // Each skin adds one slot here, so after all three run the base skins are followed
                // by Typie, Luni, and then Druly.
                BodyCatalog.skins[BodyCatalog.FindBodyIndex(body)] = modelSkinController.skins;
                //
                // This is what actually adds the skin to the game's body skin list.
                //
            }
            //
            // Logs a warning and the exception if the skin could not be added.
            //
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// This does the same thing as the Typie skin method, but with the Druly icon, token and
        /// materials.
        /// </summary>
        private static void AddMageBodySkinConfigDrulySkin()
        {
            string bodyName = "MageBody";
            string skinName = "SkinConfig Druly";

            try
            {
                var body = BodyCatalog.FindBodyPrefab(bodyName);

                var modelLocator = body.GetComponent<ModelLocator>();

                var gameObject = modelLocator.modelTransform.gameObject;

                var modelSkinController = gameObject.GetComponent<ModelSkinController>();
                var renderers = gameObject.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\ChiporiFriends\Icons\SkinConfig DrulyIcon.png");
                skin.name = skinName;
                skin.nameToken = $"BELVETO_SKIN_SKINCONFIG_DRULY_NAME";
                skin.rootObject = gameObject;
                skin.baseSkins = new SkinDef[] { modelSkinController.skins[0] };
                skin.unlockableDef = null; //Or Any unlockableDef
                skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    //
                    // In this method, you can link the renderers to your material. Adjust the numbers based on what the game does.
                    //
                    new CharacterModel.RendererInfo()
                    {
	                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Artificer/Chipori Friends/Textures/Druly/DrulyBodyTexture.mat"),
	                    defaultShadowCastingMode = ShadowCastingMode.On,
	                    ignoreOverlays = false,
	                    renderer = renderers[7]
                    },

                    new CharacterModel.RendererInfo()
                    {
	                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Artificer/Chipori Friends/Textures/Druly/DrulyRobeTexture.mat"),
	                    defaultShadowCastingMode = ShadowCastingMode.On,
	                    ignoreOverlays = false,
	                    renderer = renderers[6]
                    }
                };

                //
                // This line swaps the meshes on the same renderers.
                //
                skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
	                new SkinDef.MeshReplacement()
	                {
		                mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\ChiporiFriends\Meshes\Body.mesh"),
		                renderer = renderers[7],
	                },
	                new SkinDef.MeshReplacement()
	                {
		                mesh =   assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\ChiporiFriends\Meshes\Bird Clothes.mesh"),
		                renderer = renderers[6],
	                }
                };

                //
                // Empty/extra skin ops.
                //
                skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

                //
                // This part is pretty important. The skins array is resized to be 1 skin longer and the new skin goes into the last slot.
                //
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;

                // This is the last of the three additions, so the catalog entry ends up with the
                // full array.
                BodyCatalog.skins[BodyCatalog.FindBodyIndex(body)] = modelSkinController.skins;
                //
                // This is what actually adds the skin to the game's body skin list.
                //
            }
            //
            // Logs a warning and the exception if the skin could not be added.
            //
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
    }
}
