// Stand-in for the product's 3D content manager (Autodesk.ZenlaTro.PnP3dContentMgd): joining the parametric geometry of a
// valve body and of its actuator into the geometry of the combined valve.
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

        /// <summary>
        /// Gives the actuator's size parameters of a valve whose script combines an actuator (actuatorScene) the names
        /// the editor shows: the actuator's height parameter H and width parameter L are renamed in the list, in place.
        /// </summary>
        public void RetrieveActuatorParamsForSCEditor(List<string> parameterNames, string actuatorScene, string heightName, string widthName)
        {
            if (parameterNames == null || string.IsNullOrEmpty(actuatorScene))
                return;
            for (int i = 0; i < parameterNames.Count; i++)
            {
                if (parameterNames[i] == "H")
                    parameterNames[i] = heightName;
                else if (parameterNames[i] == "L")
                    parameterNames[i] = widthName;
            }
        }
    }
}
