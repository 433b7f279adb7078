using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace ChiporiFriends.Tests
{
    // The plug-in's bundle and hooks are static, so it is started once for the whole run, the way the
    // loader and the game start it.
    public class StartedPlugin
    {
        public readonly GameObject mageModel;
        /// <summary>
        /// Made with new rather than CreateInstance, so SkinDef.Awake never runs on its unset
        /// fields and cannot throw.
        /// </summary>
        public readonly SkinDef defaultSkin = new SkinDef { name = "skinMageDefault" };
        public readonly SkinDef[] catalogSkins;

        public StartedPlugin()
        {
            new GameObject("ChiporiFriends").AddComponent<ChiporiFriendsPlugin>();
            mageModel = FillCatalogWithMageBody(8, defaultSkin);
            // Index 0, since the catalog holds only MageBody; this array is kept even after a
            // later test refills the catalog.
            catalogSkins = BodyCatalog.skins[0];
        }

        /// <summary>
        /// The model's children are named "Renderer 0" up to one below rendererCount, so
        /// GetComponentsInChildren returns their renderers in that order, the model itself having
        /// none.
        /// </summary>
        public static GameObject FillCatalogWithMageBody(int rendererCount, SkinDef defaultSkin)
        {
            var model = new GameObject("mdlMage");
            for (var i = 0; i < rendererCount; i++)
            {
                var part = new GameObject($"Renderer {i}");
                part.transform.parent = model.transform;
                part.AddComponent<Renderer>();
            }
            model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
            var body = new GameObject("MageBody");
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            BodyCatalog.SetBodyPrefabs(new[] { body });
            return model;
        }
    }

    public class PluginTests : IClassFixture<StartedPlugin>
    {
        private readonly StartedPlugin plugin;

        public PluginTests(StartedPlugin plugin)
        {
            this.plugin = plugin;
        }

        [Fact]
        public void StartGivesTheSixMaterialsTheGameShader()
        {
            // Skip(1) leaves out the default skin: three skins with two renderer infos each give
            // six materials.
            var materials = plugin.catalogSkins.Skip(1).SelectMany(skin => skin.rendererInfos).Select(info => info.defaultMaterial).ToArray();

            Assert.Equal(6, materials.Distinct().Count());
            // Shader.Find keeps one Shader a name, so Same holds only for the material's shader
            // under that name.
            Assert.All(materials, material => Assert.Same(Shader.Find("Hopoo Games/Deferred/Standard"), material.shader));
        }

        [Fact]
        public void LoadStringsGivesTheSkinTokensTheirNamesOverTheGameStrings()
        {
            var language = new Language(new Dictionary<string, string>
            {
                ["MAGE_BODY_NAME"] = "Mage",
                ["BELVETO_SKIN_SKINCONFIG_LUNI_NAME"] = "the game's",
            });

            // The game's "the game's" for the Luni token is expected to be replaced, and
            // MAGE_BODY_NAME to be kept.
            language.LoadStrings();

            Assert.Equal("Typix", language.GetString("BELVETO_SKIN_SKINCONFIG_TYPIE_NAME"));
            Assert.Equal("Luni", language.GetString("BELVETO_SKIN_SKINCONFIG_LUNI_NAME"));
            Assert.Equal("Druly", language.GetString("BELVETO_SKIN_SKINCONFIG_DRULY_NAME"));
            Assert.Equal("Mage", language.GetString("MAGE_BODY_NAME"));
        }

        [Fact]
        public void MageBodyGetsTheThreeSkinsAfterItsDefault()
        {
            var skins = plugin.mageModel.GetComponent<ModelSkinController>().skins;
            var renderers = plugin.mageModel.GetComponentsInChildren<Renderer>(true);

            // Same, not Equal: the model's controller and the catalog must hold one array.
            Assert.Same(skins, plugin.catalogSkins);
            Assert.Equal(new[] { "skinMageDefault", "SkinConfig Typie", "SkinConfig Luni", "SkinConfig Druly" }, skins.Select(skin => skin.name));
            foreach (var (skin, character) in skins.Skip(1).Zip(new[] { "Typie", "Luni", "Druly" }))
            {
                Assert.Equal($"SkinConfig {character}Icon", skin.icon.name);
                Assert.Equal(new[] { plugin.defaultSkin }, skin.baseSkins);
                // Index 7 is "Renderer 7", the last child, and 6 the one before it; a model with
                // fewer than eight renderers has no index 7.
                Assert.Equal(new[] { (renderers[7], $"{character}BodyTexture"), (renderers[6], $"{character}RobeTexture") },
                    skin.rendererInfos.Select(info => (info.renderer, info.defaultMaterial.name)));
                Assert.Equal(new[] { (renderers[7], "Body"), (renderers[6], "Bird Clothes") },
                    skin.meshReplacements.Select(replacement => (replacement.renderer, replacement.mesh.name)));
            }
        }

        [Fact]
        public void AModelWithFewerThanEightRenderersKeepsOnlyItsDefaultSkin()
        {
            var defaultSkin = new SkinDef { name = "skinMageDefault" };
            var model = StartedPlugin.FillCatalogWithMageBody(7, defaultSkin);
            // The plug-in's log writes to the console, so output goes to log and is put back in
            // finally, even if the callback throws.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // The catalog calls the plug-in back once only, so this test calls it the way the catalog does.
                typeof(ChiporiFriendsPlugin).GetMethod("BodyCatalogInit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                Console.SetOut(console);
            }

            var lines = log.ToString().Split('\n');
            foreach (var character in new[] { "Typie", "Luni", "Druly" })
            {
                Assert.Contains($"[Warning:ChiporiFriends] Failed to add \"SkinConfig {character}\" skin to \"MageBody\"", lines);
            }
            // Each of the three skins gives one warning and one IndexOutOfRangeException logged as
            // an error, from reaching a renderer at index 7.
            Assert.Equal(3, lines.Count(line => line.StartsWith("[Error:ChiporiFriends] System.IndexOutOfRangeException")));
            Assert.Equal(new[] { defaultSkin }, model.GetComponent<ModelSkinController>().skins);
            Assert.Equal(new[] { defaultSkin }, BodyCatalog.skins[0]);
        }

        [Fact]
        public void SkinDefAwakeRunsAgainOnceThePluginSkinsAreIn()
        {
            // CreateInstance runs Awake before any field can be set, so Select on the null
            // rendererInfos throws.
            Assert.Throws<ArgumentNullException>(() => ScriptableObject.CreateInstance<SkinDef>());
        }
    }
}
