// Stand-in for the product's 3D content manager (Autodesk.ZenlaTro.PnP3dContentMgd): joining the parametric geometry of a
// valve body and of its actuator into the geometry of the combined valve; the actuator's height and width are the
// parameters AH and AW of the combined script.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public class ParameterMerger
    {
        private static readonly ParameterMerger s_instance = new ParameterMerger();

        public static ParameterMerger GetInstance()
        {
            return s_instance;
        }

        /// <summary>The actuator height and width parameters of a valve-with-actuator script.</summary>
        public const string ActuatorHeightParam = "AH";
        public const string ActuatorWidthParam = "AW";

        /// <summary>
        /// Shows the actuator height and width parameters of the list (AH, AW) under the editor's labels (the label, then
        /// the actuator kind in brackets when one is given).
        /// </summary>
        public void RetrieveActuatorParamsForSCEditor(List<string> parameterNames, string actuatorKind, string heightLabel, string widthLabel)
        {
            string suffix = string.IsNullOrEmpty(actuatorKind) ? string.Empty : " (" + actuatorKind + ")";
            for (int i = 0; i < parameterNames.Count; i++)
            {
                if (string.Equals(parameterNames[i], ActuatorHeightParam, System.StringComparison.OrdinalIgnoreCase))
                    parameterNames[i] = heightLabel + suffix;
                else if (string.Equals(parameterNames[i], ActuatorWidthParam, System.StringComparison.OrdinalIgnoreCase))
                    parameterNames[i] = widthLabel + suffix;
            }
        }

        /// <summary>
        /// The parameters ("L=100,AH=300,...") with the actuator height and width set (added when missing); an empty
        /// height or width leaves that parameter as it is.
        /// </summary>
        public string ChangeHeightWidth(string template, string parameters, string height, string width)
        {
            List<string> result = new List<string>();
            bool hasHeight = false, hasWidth = false;
            foreach (string param in (parameters ?? string.Empty).Split(','))
            {
                if (param.Trim().Length == 0)
                    continue;
                string name = param.Split('=')[0].Trim();
                if (string.Equals(name, ActuatorHeightParam, System.StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(height))
                {
                    result.Add(name + "=" + height);
                    hasHeight = true;
                }
                else if (string.Equals(name, ActuatorWidthParam, System.StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(width))
                {
                    result.Add(name + "=" + width);
                    hasWidth = true;
                }
                else
                    result.Add(param.Trim());
            }
            if (!hasHeight && !string.IsNullOrEmpty(height))
                result.Add(ActuatorHeightParam + "=" + height);
            if (!hasWidth && !string.IsNullOrEmpty(width))
                result.Add(ActuatorWidthParam + "=" + width);
            return string.Join(",", result.ToArray());
        }

        /// <summary>
        /// The combined script is BODY_ACTUATOR; its parameters are the body's ("L=100,D=50") followed by the actuator's
        /// whose names the body does not use.
        /// </summary>
        public void ChangeParams(string bodyTemplate, string bodyParams, string actuatorTemplate, string actuatorParams, ref string template, ref string parameters)
        {
            template = string.IsNullOrEmpty(actuatorTemplate) ? bodyTemplate : bodyTemplate + "_" + actuatorTemplate;
            List<string> merged = new List<string>();
            HashSet<string> names = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (string list in new[] { bodyParams, actuatorParams })
            {
                foreach (string param in (list ?? string.Empty).Split(','))
                {
                    string name = param.Split('=')[0].Trim();
                    if (name.Length > 0 && names.Add(name))
                        merged.Add(param.Trim());
                }
            }
            parameters = string.Join(",", merged.ToArray());
        }
    }
}
