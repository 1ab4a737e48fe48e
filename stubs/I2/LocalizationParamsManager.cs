// Stand-in for the I2 localization library's parameter holder: named values substituted into the Localize on its object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public class LocalizationParamsManager : MonoBehaviour
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        public List<ParamValue> parameters = new List<ParamValue>();

        /// <summary>Sets the value of a parameter and, unless told not to, re-localizes the Localize on this object.</summary>
        public void SetParameterValue(string paramName, string paramValue, bool localize = true)
        {
            int index = parameters.FindIndex(p => p.Name == paramName);
            var param = new ParamValue { Name = paramName, Value = paramValue };
            if (index >= 0)
            {
                parameters[index] = param;
            }
            else
            {
                parameters.Add(param);
            }

            Localize target = localize ? GetComponent<Localize>() : null;
            if (target)
            {
                target.OnLocalize();
            }
        }

        internal string ApplyParameters(string translation)
        {
            foreach (ParamValue param in parameters)
            {
                translation = translation.Replace("{[" + param.Name + "]}", param.Value ?? string.Empty);
            }
            return translation;
        }
    }
}
