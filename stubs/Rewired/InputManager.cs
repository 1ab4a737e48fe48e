// A small replacement of the input library written for this project: the scene's input manager and the input configuration it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// The component a scene holds. Awake reads the input configuration (configurationPath, relative
    /// to the program's folder) and makes the players; each Update, before other scripts, reads the
    /// devices and updates the players' actions and the running InputMappers.
    /// </summary>
    [DefaultExecutionOrder(-10000)]
    public class InputManager : MonoBehaviour
    {
        public string configurationPath = "Input/InputConfiguration.xml";

        void Awake()
        {
            string path = Path.Combine(AppContext.BaseDirectory, configurationPath);
            ReInput.Initialize(InputConfiguration.Read(XDocument.Load(path).Root));
        }

        void Update()
        {
            ReInput.Tick();
        }

        void OnDestroy()
        {
            ReInput.Clear();
        }
    }

    /// <summary>The project's input data: actions, map categories, keyboard layouts, players, default maps.</summary>
    internal class InputConfiguration
    {
        internal class PlayerInfo
        {
            public int id;
            public bool isSystem, keyboard, mouse;
        }

        internal readonly List<string> categories = new List<string>();
        internal readonly List<string> layouts = new List<string>();
        internal readonly List<InputAction> actions = new List<InputAction>();
        internal readonly List<PlayerInfo> players = new List<PlayerInfo>();
        internal readonly List<ControllerMapLayoutManager.RuleSet> ruleSets = new List<ControllerMapLayoutManager.RuleSet>();
        internal readonly List<ControllerMap> defaultMaps = new List<ControllerMap>();
        internal bool autoAssignJoysticks;

        internal static InputConfiguration Read(XElement root)
        {
            InputConfiguration config = new InputConfiguration();
            config.autoAssignJoysticks = (bool?)root.Attribute("autoAssignJoysticks") ?? false;
            config.categories.AddRange(root.Elements("Category").Select(e => (string)e.Attribute("name")));
            config.layouts.AddRange(root.Elements("Layout").Select(e => (string)e.Attribute("name")));
            foreach (XElement e in root.Elements("Action"))
            {
                config.actions.Add(new InputAction
                {
                    id = (int)e.Attribute("id"),
                    name = (string)e.Attribute("name"),
                    type = Enum.Parse<InputActionType>((string)e.Attribute("type"))
                });
            }
            foreach (XElement e in root.Elements("Player"))
            {
                config.players.Add(new PlayerInfo
                {
                    id = (int)e.Attribute("id"),
                    isSystem = (bool?)e.Attribute("system") ?? false,
                    keyboard = (bool?)e.Attribute("keyboard") ?? false,
                    mouse = (bool?)e.Attribute("mouse") ?? false
                });
            }
            foreach (XElement e in root.Elements("LayoutRuleSet"))
            {
                config.ruleSets.Add(new ControllerMapLayoutManager.RuleSet
                {
                    tag = (string)e.Attribute("tag"),
                    layoutId = config.layouts.IndexOf((string)e.Attribute("layout")),
                    enabled = (bool?)e.Attribute("enabled") ?? false
                });
            }
            config.defaultMaps.AddRange(root.Elements("Map").Select(e => ControllerMap.FromXml(e, config)));
            return config;
        }
    }
}
