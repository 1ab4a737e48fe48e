// A small replacement of the input library written for this project: controller maps, their action element maps, XML form and keyboard layout rule sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// The bindings of one controller in one category and layout. As XML (the configuration's form too):
    /// &lt;Map controllerType="Keyboard" category="Menu" layout="Default"&gt;
    ///   &lt;Element action="MenuHorizontal" key="A" contribution="Negative"/&gt;
    ///   &lt;Element action="MenuHorizontal" element="0" type="Axis" range="Full"/&gt; (mouse, joystick)
    /// &lt;/Map&gt;
    /// </summary>
    public class ControllerMap
    {
        public ControllerType controllerType { get; }
        public Controller controller { get; internal set; }
        public int categoryId { get; }
        public int layoutId { get; }
        public bool enabled { get; set; } = true;

        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        internal ControllerMap(ControllerType controllerType, int categoryId, int layoutId)
        {
            this.controllerType = controllerType;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
        }

        /// <summary>Element maps cannot be disabled here, so the flag changes nothing.</summary>
        public IEnumerable<ActionElementMap> GetElementMapsWithAction(int actionId, bool skipDisabledMaps = true)
        {
            return elementMaps.Where(e => e.actionId == actionId).ToList();
        }

        public ActionElementMap GetFirstButtonMapWithAction(int actionId)
        {
            return elementMaps.FirstOrDefault(e => e.actionId == actionId && e.elementType == ControllerElementType.Button);
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return elementMaps.RemoveAll(e => e.id == elementMapId) > 0;
        }

        internal ActionElementMap Add(int actionId, int elementIdentifierId, ControllerElementType elementType, Pole axisContribution, AxisRange axisRange)
        {
            ActionElementMap element = new ActionElementMap(this, actionId, elementIdentifierId, elementType, axisContribution, axisRange);
            elementMaps.Add(element);
            return element;
        }

        internal ControllerMap Copy(Controller controller)
        {
            ControllerMap copy = new ControllerMap(controllerType, categoryId, layoutId) { controller = controller, enabled = enabled };
            foreach (ActionElementMap e in elementMaps)
            {
                copy.Add(e.actionId, e.elementIdentifierId, e.elementType, e.axisContribution, e.axisRange);
            }
            return copy;
        }

        public string ToXmlString()
        {
            InputConfiguration config = ReInput.configuration;
            XElement map = new XElement("Map",
                new XAttribute("controllerType", controllerType),
                new XAttribute("category", config.categories[categoryId]),
                new XAttribute("layout", config.layouts[layoutId]));
            foreach (ActionElementMap e in elementMaps)
            {
                XElement element = new XElement("Element", new XAttribute("action", ReInput.mapping.GetAction(e.actionId).name));
                element.Add(controllerType == ControllerType.Keyboard ? new XAttribute("key", e.keyboardKeyCode) : new XAttribute("element", e.elementIdentifierId));
                element.Add(new XAttribute("type", e.elementType), new XAttribute("contribution", e.axisContribution), new XAttribute("range", e.axisRange));
                map.Add(element);
            }
            return map.ToString();
        }

        internal static ControllerMap FromXml(XElement xml, InputConfiguration config)
        {
            ControllerType type = Enum.Parse<ControllerType>((string)xml.Attribute("controllerType"));
            ControllerMap map = new ControllerMap(type, config.categories.IndexOf((string)xml.Attribute("category") ?? "Default"),
                config.layouts.IndexOf((string)xml.Attribute("layout") ?? "Default"));
            map.enabled = (bool?)xml.Attribute("enabled") ?? true;
            foreach (XElement e in xml.Elements("Element"))
            {
                InputAction action = config.actions.Find(a => a.name == (string)e.Attribute("action"));
                int elementId = type == ControllerType.Keyboard ? (int)Enum.Parse<KeyCode>((string)e.Attribute("key")) : (int)e.Attribute("element");
                bool axis = type == ControllerType.Mouse && elementId < Mouse.FirstButton;
                map.Add(action.id, elementId, Parse<ControllerElementType>(e, "type", axis ? ControllerElementType.Axis : ControllerElementType.Button),
                    Parse<Pole>(e, "contribution", Pole.Positive), Parse<AxisRange>(e, "range", AxisRange.Full));
            }
            return map;
        }

        static T Parse<T>(XElement xml, string attribute, T fallback) where T : struct
        {
            string text = (string)xml.Attribute(attribute);
            return text == null ? fallback : Enum.Parse<T>(text);
        }
    }

    /// <summary>One binding: an element of the map's controller to an action.</summary>
    public class ActionElementMap
    {
        static int nextId;

        public int id { get; } = nextId++;
        public ControllerMap controllerMap { get; }
        public int actionId { get; }
        public int elementIdentifierId { get; }
        public ControllerElementType elementType { get; }
        public Pole axisContribution { get; }
        public AxisRange axisRange { get; }
        public KeyCode keyboardKeyCode => controllerMap.controllerType == ControllerType.Keyboard ? (KeyCode)elementIdentifierId : KeyCode.None;

        internal ActionElementMap(ControllerMap controllerMap, int actionId, int elementIdentifierId, ControllerElementType elementType, Pole axisContribution, AxisRange axisRange)
        {
            this.controllerMap = controllerMap;
            this.actionId = actionId;
            this.elementIdentifierId = elementIdentifierId;
            this.elementType = elementType;
            this.axisContribution = axisContribution;
            this.axisRange = axisRange;
        }

        /// <summary>
        /// What this binding gives the action now: a button gives 1, a half axis range gives its
        /// magnitude on that side, a full range the axis value; a negative contribution flips it.
        /// </summary>
        internal float Value()
        {
            float raw = controllerMap.controller.GetElementValue(elementIdentifierId);
            if (elementType == ControllerElementType.Axis && axisRange != AxisRange.Full)
            {
                raw = Math.Max(axisRange == AxisRange.Positive ? raw : -raw, 0f);
            }
            return axisContribution == Pole.Negative ? -raw : raw;
        }
    }

    /// <summary>
    /// Chooses a player's keyboard layout: Apply() keeps the keyboard maps of the layouts that the
    /// enabled rule sets name (the Default layout when none is enabled) and adds their missing
    /// default maps, so user changes to the kept maps stay.
    /// </summary>
    public class ControllerMapLayoutManager
    {
        public class RuleSet
        {
            public string tag;
            public bool enabled;
            public int layoutId;
        }

        readonly Player.MapHelper maps;

        public List<RuleSet> ruleSets { get; } = new List<RuleSet>();

        internal ControllerMapLayoutManager(Player.MapHelper maps)
        {
            this.maps = maps;
        }

        public void Apply()
        {
            List<int> layouts = ruleSets.Where(r => r.enabled).Select(r => r.layoutId).Distinct().ToList();
            if (layouts.Count == 0)
            {
                layouts.Add(0);
            }
            maps.maps.RemoveAll(m => m.controllerType == ControllerType.Keyboard && !layouts.Contains(m.layoutId));
            foreach (int layoutId in layouts)
            {
                maps.AddDefaultMaps(ReInput.controllers.Keyboard, layoutId);
            }
        }
    }
}
