// Does the host's part on the stand-ins in stubs/: the loader adds the plug-in, then the game fills its
// body catalog with a MageBody and loads its strings. Prints MageBody's skins as the plug-in left them.
using ChiporiFriends;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

new GameObject("ChiporiFriends").AddComponent<ChiporiFriendsPlugin>();

var rendererCount = args.Length > 0 ? int.Parse(args[0]) : 8;
var model = new GameObject("mdlMage");
for (var i = 0; i < rendererCount; i++)
{
    var part = new GameObject($"Renderer {i}");
    part.transform.parent = model.transform;
    part.AddComponent<Renderer>();
}
model.AddComponent<ModelSkinController>().skins = new[]
{
    new SkinDef
    {
        name = "skinMageDefault",
        nameToken = "SKIN_MAGE_DEFAULT",
        rendererInfos = Array.Empty<CharacterModel.RendererInfo>(),
        meshReplacements = Array.Empty<SkinDef.MeshReplacement>()
    }
};
var body = new GameObject("MageBody");
body.AddComponent<ModelLocator>().modelTransform = model.transform;
BodyCatalog.SetBodyPrefabs(new[] { body });

var language = new Language(new Dictionary<string, string> { ["SKIN_MAGE_DEFAULT"] = "Default" });
language.LoadStrings();

foreach (var skin in BodyCatalog.skins[BodyCatalog.FindBodyIndex(body)])
{
    Console.WriteLine($"{skin.name}: {language.GetString(skin.nameToken)}, icon {skin.icon?.name ?? "none"}");
    foreach (var info in skin.rendererInfos)
    {
        Console.WriteLine($"  {info.renderer.gameObject.name}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
    }
    foreach (var replacement in skin.meshReplacements)
    {
        Console.WriteLine($"  {replacement.renderer.gameObject.name}: mesh {replacement.mesh.name}");
    }
}
Console.WriteLine($"The game's own string SKIN_MAGE_DEFAULT: {language.GetString("SKIN_MAGE_DEFAULT")}");
