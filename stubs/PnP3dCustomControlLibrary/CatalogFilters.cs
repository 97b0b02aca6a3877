// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the kinds of filter
// the editors' filter panels set, and the filter values an event carries. The callers name one filter by several names
// (the catalog panel's, the spec panel's and the part-group panel's), so those names share one value.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public enum FilterType
    {
        PartCategoryFilter,
        FilterPartCategory = PartCategoryFilter,
        PartCategory = PartCategoryFilter,
        Category = PartCategoryFilter,
        EndConnectionFilter,
        FilterEndConnection = EndConnectionFilter,
        EndType = EndConnectionFilter,
        UnitsFilter,
        FilterUnit = UnitsFilter,
        PnPNominalUnit = UnitsFilter,
        NominalUnits = UnitsFilter,
        PressureClzFilter,
        PressureClass = PressureClzFilter,
        CompTypeFilter,
        PnPClassName = CompTypeFilter,
        SubCategory = CompTypeFilter,
        ValveTypeFilter,
        ValveBody = ValveTypeFilter,
        ActuatorTypeFilter,
        Actuator = ActuatorTypeFilter,
        ValveDriver = ActuatorTypeFilter,
        FlangeTypeFilter,
        Facing = FlangeTypeFilter,
        FilterMinValue,
        MinSize = FilterMinValue,
        FilterMaxValue,
        MaxSize = FilterMaxValue,
        FilterSecondaryMinValue,
        FilterSecondaryMaxValue,
        FilterAvailability,
        FilterReference,
        FilterSchedule,
        FilterSectionType,
        FilterStandard,
        NominalDiameter,
        Size,
        PartFamilyId
    }

    /// <summary>The filter values chosen in a filter panel.</summary>
    public class FilterData : RootEventArgsData
    {
        public FilterData(Dictionary<FilterType, string> filterDict)
        {
            FilterDict = filterDict;
        }

        public Dictionary<FilterType, string> FilterDict { get; private set; }
    }
}
