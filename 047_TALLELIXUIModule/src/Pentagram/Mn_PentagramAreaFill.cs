/*
 * Keeps the obsolete Pentagram area-fill name working as an empty subclass of
 * Mn_LineChartAreaFill.
 */
using System;
using UnityEngine;

namespace TALLELIX.UIModule.Pentagram
{
    [Obsolete("Use TALLELIX.UIModule.LineChart.Mn_LineChartAreaFill", false)]
    public class Mn_PentagramAreaFill : TALLELIX.UIModule.LineChart.Mn_LineChartAreaFill
    {
    }
}
