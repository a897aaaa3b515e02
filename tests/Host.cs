using System;
using System.IO;
using System.Linq;
using HeianMod.Example;
using UnityEngine;
using Xunit;

// The tests share the mod's static state: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeianMod.Tests
{
    /// <summary>
    /// The plug-in loaded once, as the start loads it, into the start's game, with Heian saved as the
    /// choice by an earlier run and no campaign remembered; the mod's log is captured.
    /// </summary>
    static class Host
    {
        public static readonly StringWriter Log = new StringWriter();
        public static readonly HeianPlugin Plugin;
        public static readonly Civ StartCiv;
        public static readonly HeianUI StartUI;
        public static readonly World World;
        public static readonly Color32 Heian = new Color32(200, 40, 50, 255);

        static Host()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Directory.CreateDirectory("BepInEx/config");
            File.WriteAllText("BepInEx/config/heianmod.cfg", "[Civilisation]\nChoix = 1\n");
            File.Delete("campagnes.txt");
            Console.SetOut(Log);
            Plugin = Loader.Load();
            StartCiv = HeianPlugin.CurrentCiv;
            StartUI = Plugin.GetComponent<HeianUI>();
            World = World.Build();
        }

        /// <summary>The saved choice and the current civ, as a switch sets them.</summary>
        public static void Switch(Civ civ)
        {
            HeianPlugin.SelectedCiv.Value = (int)civ;
            HeianPlugin.SetCiv(civ);
        }

        /// <summary>A fresh HeianUI (its once-a-session picker anew) with the menus open as given.</summary>
        public static void Menus(bool title = false, bool mainMenu = false)
        {
            World.title.isOpen = title;
            World.mainMenu.isOpen = mainMenu;
            World.popup.isOpen = false;
            UnityEngine.Object.Destroy(Plugin.GetComponent<HeianUI>());
            Plugin.gameObject.AddComponent<HeianUI>();
        }

        /// <summary>Runs frames of 0.1 s; returns what the last one drew.</summary>
        public static FrameDriver.Drawn[] Frames(int n = 1)
        {
            for (int i = 0; i < n; i++) FrameDriver.Frame();
            return FrameDriver.LastFrame;
        }

        /// <summary>The draws of textures that wide: 8 the picker's, 48 a petal, 400 the title badge.</summary>
        public static FrameDriver.Drawn[] Drawn(this FrameDriver.Drawn[] drawn, int textureWidth)
        {
            return drawn.Where(d => d.texture != null && d.texture.width == textureWidth).ToArray();
        }

        public static int Count(string text)
        {
            return Log.ToString().Split('\n').Count(l => l.Contains(text));
        }
    }
}
