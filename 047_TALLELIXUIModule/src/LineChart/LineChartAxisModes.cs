/*
 * Enums that choose how chart axes are labelled and how date labels step. The MovedFrom attributes
 * let Unity resolve serialized data that names these types under the Pentagram namespace.
 */
using UnityEngine.Scripting.APIUpdating;

namespace TALLELIX.UIModule.LineChart
{
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "AxisLabelMode")]
    public enum AxisLabelMode
    {
        CategoryList = 0,
        DateRange = 1,
        Pattern = 2
    }

    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "DateStep")]
    public enum DateStep
    {
        Day = 0,
        Week = 1,
        Month = 2
    }

    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "YAxisMode")]
    public enum YAxisMode
    {
        LabelList = 0,
        NumericRange = 1
    }
}
