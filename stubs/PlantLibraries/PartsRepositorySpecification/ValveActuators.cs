// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository.Specification): giving a valve of a spec
// its actuator - the actuator's size and type, and the valve's geometry joined from its body's and the actuator's.
using Autodesk.ZenlaTro.PnP3dContentMgd;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    public partial class PipePartSpecification
    {
        private const string ActuatorPartSizeIdProperty = "ActuatorPartSizeId";
        private const string ActuatorTypeProperty = "ActuatorType";
        private const string TemplateProperty = "ContentGeometryTemplate";
        private const string ParamsProperty = "ContentGeometryParamDefinition";

        /// <summary>
        /// Gives the valve the actuator: its size id and type, and the geometry of the valve body (the given body size,
        /// else the valve itself) joined with the actuator's.
        /// </summary>
        public static void SetActuatorProperties(Part valve, Part actuator, Part valveBody)
        {
            if (valve == null || actuator == null)
                return;
            valve[ActuatorPartSizeIdProperty] = actuator.PartGuid;
            if (valve.PropertyNames.Contains(ActuatorTypeProperty))
                valve[ActuatorTypeProperty] = actuator[ActuatorTypeProperty];
            Part body = valveBody ?? valve;
            string template = null;
            string parameters = null;
            ParameterMerger.GetInstance().ChangeParams(System.Convert.ToString(body[TemplateProperty]), System.Convert.ToString(body[ParamsProperty]),
                System.Convert.ToString(actuator[TemplateProperty]), System.Convert.ToString(actuator[ParamsProperty]), ref template, ref parameters);
            valve[TemplateProperty] = template;
            valve[ParamsProperty] = parameters;
        }
    }
}
