// A small replacement of the input library written for this project: ReInput (players, controllers, actions) and the shared enums.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    // Joystick is 1: KeyBindingsUI switches on 1 for the joystick beside (int)ControllerType.Keyboard.
    public enum ControllerType { Keyboard = 0, Joystick = 1, Mouse = 2, Custom = 3 }

    public enum Pole { Positive, Negative }

    public enum AxisRange { Full, Positive, Negative }

    public enum InputActionType { Axis, Button }

    public enum ControllerElementType { Axis, Button }

    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
    }

    /// <summary>
    /// The entry point. An InputManager in the scene fills it on Awake and updates it every frame;
    /// Host.OnReset and the manager's destruction clear it.
    /// </summary>
    public static class ReInput
    {
        public static bool isReady { get; private set; }
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();

        internal static InputConfiguration configuration;
        internal static int frame;

        static ReInput()
        {
            Host.OnReset += Clear;
        }

        internal static void Initialize(InputConfiguration config)
        {
            Clear(false);
            configuration = config;
            mapping.actions.AddRange(config.actions);
            controllers.Keyboard = new Keyboard();
            controllers.Mouse = new Mouse();
            foreach (InputConfiguration.PlayerInfo info in config.players)
            {
                Player player = new Player(info.id);
                player.controllers.hasKeyboard = info.keyboard;
                player.controllers.hasMouse = info.mouse;
                foreach (ControllerMapLayoutManager.RuleSet rule in config.ruleSets)
                {
                    player.controllers.maps.layoutManager.ruleSets.Add(new ControllerMapLayoutManager.RuleSet { tag = rule.tag, layoutId = rule.layoutId, enabled = rule.enabled });
                }
                player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
                players.all.Add(player);
                if (info.isSystem)
                {
                    players.SystemPlayer = player;
                }
                else
                {
                    players.players.Add(player);
                }
            }
            isReady = true;
            foreach (Joystick joystick in controllers.joysticks)
            {
                AutoAssign(joystick);
            }
        }

        /// <summary>One input frame: read the devices, then each player's actions, then the running mappers.</summary>
        internal static void Tick()
        {
            frame++;
            controllers.Poll();
            foreach (Player player in players.all)
            {
                player.UpdateActions();
            }
            InputMapper.TickAll();
        }

        /// <summary>As a game's auto-assign does: a joystick goes to the first player (system player aside) that has none.</summary>
        internal static void AutoAssign(Joystick joystick)
        {
            if (!isReady || !configuration.autoAssignJoysticks || controllers.IsJoystickAssigned(joystick))
            {
                return;
            }
            // Only the configuration's on switch is read here, and the joystick goes to the first
            // non-system player holding none; Rewired's own joystick auto-assignment also has
            // settings such as the maximum joysticks per player and even distribution, which this
            // stub does not have.
            Player player = players.players.Find(p => p.controllers.joystickCount == 0);
            if (player != null)
            {
                player.controllers.AddController(joystick, false);
            }
        }

        internal static void Clear()
        {
            Clear(true);
        }

        static void Clear(bool unplugJoysticks)
        {
            isReady = false;
            configuration = null;
            players.all.Clear();
            players.players.Clear();
            players.SystemPlayer = null;
            mapping.actions.Clear();
            controllers.Keyboard = null;
            controllers.Mouse = null;
            if (unplugJoysticks)
            {
                controllers.joysticks.Clear();
            }
            InputMapper.Clear();
        }

        public class PlayerHelper
        {
            internal readonly List<Player> all = new List<Player>();
            internal readonly List<Player> players = new List<Player>();

            /// <summary>The players, without the system player.</summary>
            public IList<Player> Players => players;
            /// <summary>The players and the system player.</summary>
            public IList<Player> AllPlayers => all;
            public Player SystemPlayer { get; internal set; }

            public Player GetPlayer(int playerId)
            {
                return all.Find(p => p.id == playerId);
            }
        }

        public class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            int nextJoystickId;

            public IList<Joystick> Joysticks => joysticks;
            public int joystickCount => joysticks.Count;
            public Keyboard Keyboard { get; internal set; }
            public Mouse Mouse { get; internal set; }

            public bool IsJoystickAssigned(Joystick joystick)
            {
                return IsControllerAssigned(ControllerType.Joystick, joystick);
            }

            public bool IsControllerAssigned(ControllerType controllerType, Controller controller)
            {
                return controller != null && controller.type == controllerType && players.all.Exists(p => p.controllers.ContainsController(controller));
            }

            public bool IsControllerAssignedToPlayer(ControllerType controllerType, int controllerId, int playerId)
            {
                Player player = players.GetPlayer(playerId);
                Controller controller = GetController(controllerType, controllerId);
                return player != null && controller != null && player.controllers.ContainsController(controller);
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return Keyboard != null && Keyboard.id == controllerId ? Keyboard : null;
                    case ControllerType.Mouse: return Mouse != null && Mouse.id == controllerId ? Mouse : null;
                    case ControllerType.Joystick: return joysticks.Find(j => j.id == controllerId);
                }
                return null;
            }

            /// <summary>
            /// Host: plugs a virtual joystick (hardwareName defaults to name) and hands it to a player
            /// when the configuration auto-assigns joysticks. Its elements are set with SetButton / SetAxis.
            /// </summary>
            public Joystick PlugJoystick(string name, string hardwareName = null)
            {
                Joystick joystick = new Joystick(nextJoystickId++, name, hardwareName ?? name);
                joysticks.Add(joystick);
                AutoAssign(joystick);
                return joystick;
            }

            /// <summary>Host: unplugs a joystick; the players that held it lose it and its maps.</summary>
            public void Unplug(Joystick joystick)
            {
                foreach (Player player in players.all)
                {
                    player.controllers.RemoveController(joystick);
                }
                joysticks.Remove(joystick);
            }

            internal void Poll()
            {
                Keyboard?.Poll();
                Mouse?.Poll();
                foreach (Joystick joystick in joysticks)
                {
                    joystick.Poll();
                }
            }
        }

        public class MappingHelper
        {
            internal readonly List<InputAction> actions = new List<InputAction>();

            public InputAction GetAction(int actionId)
            {
                return actions.Find(a => a.id == actionId);
            }

            public InputAction GetAction(string name)
            {
                return actions.Find(a => a.name == name);
            }
        }
    }
}
