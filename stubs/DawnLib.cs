// Replacement for DawnLib (its Dawn and Dusk parts), written from this mod's calls: the moon registry that is
// frozen once the game's moons are known, the moons' names and tags, and the loading of a mod's asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using UnityEngine;

namespace Dawn
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "DawnLib";
    }

    public struct NamespacedKey
    {
        public string Namespace { get; }
        public string Key { get; }

        public NamespacedKey(string @namespace, string key)
        {
            Namespace = @namespace;
            Key = key;
        }
    }

    public class Registry<T> : Dictionary<NamespacedKey, T>
    {
        public event Action OnFreeze;
        public void Freeze() => OnFreeze?.Invoke();
    }

    public static class LethalContent
    {
        public static Registry<DawnMoonInfo> Moons { get; } = new();
    }

    public class DawnMoonInfo
    {
        private readonly NamespacedKey[] tags;

        public DawnMoonInfo(SelectableLevel level, params NamespacedKey[] tags)
        {
            Level = level;
            this.tags = tags;
        }

        public SelectableLevel Level { get; }
        public IEnumerable<NamespacedKey> AllTags() => tags;
        public string GetNumberlessPlanetName() => Regex.Replace(Level.PlanetName, @"^\d+\s*", "");
    }

    public static class SelectableLevelExtensions
    {
        public static DawnMoonInfo GetDawnInfo(this SelectableLevel level) => LethalContent.Moons.Values.First(moon => moon.Level == level);
    }
}

namespace Dawn.Utils
{
    public static class AssetBundleUtils
    {
        public static AssetBundle LoadBundle(Assembly assembly, string name) =>
            AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(assembly.Location), name));
    }
}

namespace Dusk
{
    public class DuskMod
    {
        private readonly Assembly assembly;

        private DuskMod(Assembly assembly) => this.assembly = assembly;

        public List<DefaultBundle> Content { get; } = new();

        // The main bundle holds no content definitions here: only the content handlers' bundles are loaded.
        public static DuskMod RegisterMod(BaseUnityPlugin plugin, AssetBundle mainBundle) => new(plugin.GetType().Assembly);

        public void RegisterContentHandlers()
        {
            foreach (var type in assembly.GetTypes().Where(t => t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(ContentHandler<>)))
            {
                Activator.CreateInstance(type, this);
            }
        }

        internal DefaultBundle Load(string bundleName)
        {
            var bundle = new DefaultBundle(Dawn.Utils.AssetBundleUtils.LoadBundle(assembly, bundleName));
            Content.Add(bundle);
            return bundle;
        }
    }

    public class DefaultBundle
    {
        public DefaultBundle(AssetBundle bundle) => Bundle = bundle;
        public AssetBundle Bundle { get; }
    }

    public abstract class ContentHandler<T> where T : ContentHandler<T>
    {
        private readonly DuskMod mod;
        protected ContentHandler(DuskMod mod) => this.mod = mod;
        protected void RegisterContent(string bundleName, out DefaultBundle bundle) => bundle = mod.Load(bundleName);
    }
}
