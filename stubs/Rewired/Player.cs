// A small replacement of the input library written for this project: a player, its controllers and its maps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Rewired
{
    public class Player
    {
        public int id { get; }
        public ControllerHelper controllers { get; }

        Dictionary<int, float> values = new Dictionary<int, float>();
        HashSet<int> pressed = new HashSet<int>();
        HashSet<int> wasPressed = new HashSet<int>();

        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper(this);
        }

        public float GetAxis(int actionId) { return values.TryGetValue(actionId, out float value) ? value : 0f; }
        public float GetAxis(string actionName) { return GetAxis(ActionId(actionName)); }
        public bool GetButton(int actionId) { return pressed.Contains(actionId); }
        public bool GetButton(string actionName) { return GetButton(ActionId(actionName)); }
        public bool GetButtonDown(int actionId) { return pressed.Contains(actionId) && !wasPressed.Contains(actionId); }
        public bool GetButtonDown(string actionName) { return GetButtonDown(ActionId(actionName)); }

        static int ActionId(string actionName)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            return action != null ? action.id : -1;
        }

        /// <summary>
        /// Each action takes the strongest value among the enabled maps of the controllers the player
        /// holds; a button is pressed while that value is past half.
        /// </summary>
        internal void UpdateActions()
        {
            (wasPressed, pressed) = (pressed, wasPressed);
            pressed.Clear();
            values.Clear();
            foreach (ControllerMap map in controllers.maps.maps)
            {
                if (!map.enabled || !controllers.Reads(map.controller))
                {
                    continue;
                }
                foreach (ActionElementMap element in map.elementMaps)
                {
                    float value = element.Value();
                    if (Math.Abs(value) > Math.Abs(GetAxis(element.actionId)))
                    {
                        values[element.actionId] = value;
                    }
                }
            }
            foreach (KeyValuePair<int, float> action in values)
            {
                if (Math.Abs(action.Value) > 0.5f)
                {
                    pressed.Add(action.Key);
                }
            }
        }

        public class ControllerHelper
        {
            readonly Player player;
            readonly List<Joystick> joysticks = new List<Joystick>();

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public MapHelper maps { get; }
            public bool hasKeyboard { get; set; }
            public bool hasMouse { get; set; }
            public Keyboard Keyboard => hasKeyboard ? ReInput.controllers.Keyboard : null;
            public Mouse Mouse => hasMouse ? ReInput.controllers.Mouse : null;
            public IList<Joystick> Joysticks => joysticks;
            public int joystickCount => joysticks.Count;

            /// <summary>The keyboard and mouse when the player has them, then its joysticks.</summary>
            public IEnumerable<Controller> Controllers
            {
                get
                {
                    List<Controller> list = new List<Controller>();
                    if (Keyboard != null) list.Add(Keyboard);
                    if (Mouse != null) list.Add(Mouse);
                    list.AddRange(joysticks);
                    return list;
                }
            }

            internal bool Reads(Controller controller)
            {
                return controller != null && (controller == Keyboard || controller == Mouse || joysticks.Contains(controller));
            }

            public bool ContainsController(Controller controller)
            {
                return Reads(controller);
            }

            /// <summary>Gives the controller to this player (a joystick comes with its default maps).</summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null)
                {
                    return;
                }
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.players.AllPlayers)
                    {
                        if (other != player)
                        {
                            other.controllers.RemoveController(controller);
                        }
                    }
                }
                switch (controller)
                {
                    case Keyboard _: hasKeyboard = true; break;
                    case Mouse _: hasMouse = true; break;
                    case Joystick joystick when !joysticks.Contains(joystick):
                        joysticks.Add(joystick);
                        maps.AddDefaultMaps(joystick);
                        break;
                }
            }

            public bool RemoveController(Controller controller)
            {
                switch (controller)
                {
                    case Keyboard _ when hasKeyboard: hasKeyboard = false; return true;
                    case Mouse _ when hasMouse: hasMouse = false; return true;
                    case Joystick joystick when joysticks.Remove(joystick):
                        maps.maps.RemoveAll(m => m.controller == joystick);
                        return true;
                }
                return false;
            }

            public void ClearAllControllers()
            {
                foreach (Controller controller in Controllers)
                {
                    RemoveController(controller);
                }
            }

            /// <summary>The controller of this player that last had input, or null if none had.</summary>
            public Controller GetLastActiveController()
            {
                Controller last = null;
                foreach (Controller controller in Controllers)
                {
                    if (controller.lastActiveFrame >= 0 && (last == null || controller.lastActiveFrame > last.lastActiveFrame))
                    {
                        last = controller;
                    }
                }
                return last;
            }
        }

        /// <summary>
        /// The player's maps: keyboard and mouse maps always (read only while the player has the
        /// device), joystick maps for each joystick it holds.
        /// </summary>
        public class MapHelper
        {
            readonly Player player;
            internal readonly List<ControllerMap> maps = new List<ControllerMap>();

            internal MapHelper(Player player)
            {
                this.player = player;
                layoutManager = new ControllerMapLayoutManager(this);
            }

            public ControllerMapLayoutManager layoutManager { get; }

            public IEnumerable<ControllerMap> GetAllMaps()
            {
                return maps.ToList();
            }

            public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId, ControllerType controllerType)
            {
                return maps.Where(m => m.categoryId == categoryId && m.controllerType == controllerType).ToList();
            }

            IEnumerable<ActionElementMap> Elements(Func<ControllerMap, bool> which, int actionId, bool skipDisabledMaps)
            {
                return maps.Where(m => which(m) && (m.enabled || !skipDisabledMaps)).SelectMany(m => m.elementMaps).Where(e => e.actionId == actionId).ToList();
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps = true)
            {
                return Elements(m => m.controllerType == controllerType, actionId, skipDisabledMaps);
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps = true)
            {
                return Elements(m => m.controller == controller, actionId, skipDisabledMaps);
            }

            public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps = true)
            {
                return Elements(m => true, actionId, skipDisabledMaps).FirstOrDefault();
            }

            public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps = true)
            {
                return ElementMapsWithAction(controllerType, actionId, skipDisabledMaps).FirstOrDefault();
            }

            public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps = true)
            {
                return ElementMapsWithAction(controller, actionId, skipDisabledMaps).FirstOrDefault();
            }

            /// <summary>Adds to results the element maps of that action bound to an axis; returns how many.</summary>
            public int GetAxisMapsWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
            {
                List<ActionElementMap> found = ElementMapsWithAction(controllerType, actionId, skipDisabledMaps).Where(e => e.elementType == ControllerElementType.Axis).ToList();
                results.AddRange(found);
                return found.Count;
            }

            /// <summary>
            /// Puts back the configuration's default maps of that controller type (keyboard: those of
            /// the layouts the enabled rule sets name).
            /// </summary>
            public void LoadDefaultMaps(ControllerType controllerType)
            {
                maps.RemoveAll(m => m.controllerType == controllerType);
                switch (controllerType)
                {
                    case ControllerType.Keyboard: layoutManager.Apply(); break;
                    case ControllerType.Mouse: AddDefaultMaps(ReInput.controllers.Mouse); break;
                    case ControllerType.Joystick:
                        foreach (Joystick joystick in player.controllers.Joysticks)
                        {
                            AddDefaultMaps(joystick);
                        }
                        break;
                }
            }

            /// <summary>
            /// Reads a map written by ControllerMap.ToXmlString into this player's maps for that
            /// controller, replacing the map of the same category and layout.
            /// </summary>
            public void AddMapFromXml(ControllerType controllerType, int controllerId, string xml)
            {
                ControllerMap map = ControllerMap.FromXml(XElement.Parse(xml), ReInput.configuration);
                if (map.controllerType != controllerType)
                {
                    throw new ArgumentException("The map is a " + map.controllerType + " map, not a " + controllerType + " map.");
                }
                map.controller = ReInput.controllers.GetController(controllerType, controllerId)
                    ?? throw new ArgumentException("No " + controllerType + " controller with id " + controllerId + ".");
                int index = maps.FindIndex(m => m.controller == map.controller && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
                if (index >= 0)
                {
                    maps[index] = map;
                }
                else
                {
                    maps.Add(map);
                }
            }

            internal void AddDefaultMaps(Controller controller, int layoutId = 0)
            {
                foreach (ControllerMap template in ReInput.configuration.defaultMaps)
                {
                    bool present = maps.Exists(m => m.controller == controller && m.categoryId == template.categoryId && m.layoutId == template.layoutId);
                    if (template.controllerType == controller.type && template.layoutId == layoutId && !present)
                    {
                        maps.Add(template.Copy(controller));
                    }
                }
            }
        }
    }
}
