// A small replacement of the input library written for this project: the hardware description of a joystick model (its name and element names).
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class ElementIdentifier
    {
        public int id;
        public string name;

        public ElementIdentifier(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }
}

namespace Rewired.Data.Mapping
{
    /// <summary>An asset naming a joystick model (matched against Joystick.name) and its elements by id.</summary>
    public class HardwareJoystickMap : ScriptableObject
    {
        public string ControllerName { get; set; }
        public List<ElementIdentifier> elementIdentifiers = new List<ElementIdentifier>();

        public ElementIdentifier GetElementIdentifier(int elementIdentifierId)
        {
            return elementIdentifiers.Find(e => e.id == elementIdentifierId);
        }
    }
}
