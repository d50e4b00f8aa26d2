// Stand-in for ScriptHookVDotNet v3 (GTA V's script host): Script, Game and Player, with the few host-side
// calls (Game.Reset, Game.RunFrame, Game.PressKey, Game.PressControls, Script.Abort) that stubs/Host and the
// tests use to play the game's part. Time is simulated: frames and Script.Wait advance Game.GameTime; nothing sleeps.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        internal static readonly List<Script> Running = new List<Script>();

        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        protected Script()
        {
            Running.Add(this);
        }

        public static void Wait(int ms)
        {
            Game.GameTime += ms;
        }

        public void Abort()
        {
            Running.Remove(this);
            Aborted?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
    }

    public static class Game
    {
        private const int FrameMs = 16;
        internal static readonly HashSet<Control> ControlsThisFrame = new HashSet<Control>();

        public static Player Player { get; private set; } = new Player();
        public static int GameTime { get; internal set; }

        /// <summary>Host side: a new, empty world with a new player and no scripts.</summary>
        public static void Reset()
        {
            foreach (var script in Script.Running.ToArray()) script.Abort();
            World.Entities.Clear();
            World.Blips.Clear();
            Model.Loaded.Clear();
            ControlsThisFrame.Clear();
            GTA.UI.Screen.LastHelpText = null;
            GameTime = 0;
            Player = new Player();
        }

        /// <summary>Host side: one frame: every running script ticks, then the frame's controls are released.</summary>
        public static void RunFrame()
        {
            GameTime += FrameMs;
            GTA.UI.Screen.HelpTextShown = false;
            foreach (var script in Script.Running.ToArray()) script.RaiseTick();
            if (!GTA.UI.Screen.HelpTextShown) GTA.UI.Screen.LastHelpText = null;
            ControlsThisFrame.Clear();
        }

        /// <summary>Host side: a key press (key code with its Control/Shift/Alt modifiers) reaches every script.</summary>
        public static void PressKey(Keys keyData)
        {
            foreach (var script in Script.Running.ToArray()) script.RaiseKeyDown(new KeyEventArgs(keyData));
        }

        /// <summary>Host side: controls held down during the next frame.</summary>
        public static void PressControls(params Control[] controls)
        {
            ControlsThisFrame.UnionWith(controls);
        }
    }

    public sealed class Player
    {
        public Ped Character { get; } = new Ped(new Model("player_zero"));

        public bool ChangeModel(Model model)
        {
            if (!model.IsInCdImage) return false;
            Character.Model = model;
            return true;
        }
    }
}
