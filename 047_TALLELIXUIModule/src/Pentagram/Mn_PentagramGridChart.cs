/*
 * Keeps the obsolete Pentagram grid name working by inheriting Mn_LineChartGrid unchanged.
 */
using UnityEngine;

namespace TALLELIX.UIModule.Pentagram
{
    [System.Obsolete("Use TALLELIX.UIModule.LineChart.Mn_LineChartGrid", false)]
    public class Mn_PentagramGridChart : TALLELIX.UIModule.LineChart.Mn_LineChartGrid
    {
    }
}
